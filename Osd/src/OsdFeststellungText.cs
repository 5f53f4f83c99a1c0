/*
 * Shows a free text that wraps into several lines and disappears after a set number of seconds.
 * Setting FeststellungText trims it and restarts the down-counter at Sec times framesPerSecond.
 * Each draw then re-wraps only when the text changed, draws the line block and counts one frame
 * down. The public Zeichne also shows the text while ShowTextAllways is set; the internal overload
 * ignores that flag and passes an info text for the hatched border.
 */
using System;
using System.Collections;
using System.Drawing;
using VideoContract;

namespace Osd
{
    public class OsdFeststellungText : OsdBaseOutlineText
    {
        #region OsdFeststellungText

        private string _feststellungText = "";
        
        /// <summary>
        /// Ein Textanzeige der im Osd erscheint
        /// </summary>
        public string FeststellungText 
        { 
            get { return _feststellungText; }
            set 
            { 
                // Trim is called on the value, so null must not be assigned. Example: Sec 5 at 25
                // fps restarts the counter at 125 frames.
                _feststellungText = value.Trim();
                this.FrameDownCounterShow = Sec * this.framesPerSecond;
            }
        }

        /// <summary>
        /// Wie viele Sekunden wird diese Nachricht angezeigt?
        /// </summary>
        public int Sec { get; private set; }
        /// <summary>
        /// Der Zeitpunkt in Sec oder Frames wann die Anzeige beginnen soll
        /// </summary>
        public long AnzeigeStart {get;  set;}
        #endregion

        private string _aktFeststellungText = "";
        private string[] _textListe;

        /// <summary>
        /// Anzeige eines Infotextes im OSD
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>
        /// <param name="sec">Die Anzeigezeit des Textes</param>
        public OsdFeststellungText(OsdItem osdItem, int sec, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD) 
        {
            this.AnzeigeStart = -1;            
            this.Sec = sec;
            // Counting starts right away; assigning a text later restarts it at the full period.
            this.FrameDownCounterShow = sec * this.framesPerSecond;
        }

        /// <summary>
        /// Zeigt sofort den Text an, unabhängig von der Sec oder Framezeit.
        /// </summary>
        public bool ShowTextAllways { get; set; }


        /// <summary>
        /// Zeichnet den angeforderten Text, welcher im Objekt vorhanden ist.
        /// </summary>
        /// <param name="g"></param>
        public override void Zeichne(Graphics g, bool force = false)
        {
            try
            {
                // ShowTextAllways bypasses the counter check, but the counter still goes down,
                // below zero if need be.
                if (this.FrameDownCounterShow > 0 || ShowTextAllways == true)
                {
                    if ((this._feststellungText != null && this._feststellungText.Length > 0))
                    {
                        // Wrapping is redone only for new text; otherwise the cached _textListe
                        // array is reused. Because the same array instance comes back,
                        // ZeichneOutLineTextBlock also reuses its cached path.
                        if (this._feststellungText != this._aktFeststellungText)
                        {
                            this._aktFeststellungText = this._feststellungText;
                            // Splitting on spaces and CRLF yields empty tokens for separators that
                            // follow each other. An empty token fails the t != "" test and so
                            // forces a line break, which is how a CRLF in the text starts a new
                            // line.
                            string[] txte = this._feststellungText.Replace(" \r\n", "\r\n").Replace("\r\n ", "\r\n").Replace("\r\n", " \r\n").Replace("\r\n ", "\r\n").Split(new string[] { " ", "\r\n" }, StringSplitOptions.None);
                            ArrayList zeilen = new ArrayList();
                            // The available width runs from the scaled left position to the scaled
                            // right edge: PosLeft 100 with ScaleX 1 gives 620 pixels.
                            double osdBreite = 720.0 * this.ScaleX_OSD - this.PosLeft * this.ScaleX_OSD;

                            string zeile = "";
                            foreach (string t in txte)
                            {
                                // Words are added while the line, including a trailing space,
                                // stays narrower than that width. Otherwise the current line is
                                // closed and the word opens the next one.
                                if ((this.GetTextBreite(zeile + t + " ") < osdBreite) && t != "")
                                {
                                    zeile += t + " ";

                                }
                                else
                                {
                                    zeilen.Add(string.Copy(zeile));
                                    zeile = t + " ";
                                }
                            }
                            // The last, still open line is always added, so the list has at least
                            // one entry.
                            zeilen.Add(zeile);

                            this._textListe = new string[zeilen.Count];
                            for (int z = 0; z < zeilen.Count; z++)
                            {
                                this._textListe[z] = zeilen[z].ToString();
                            }
                        }

                        this.ZeichneOutLineTextBlock(g, this._textListe);
                        // One frame is counted per draw, so after Sec*fps draws the text is
                        // hidden.
                        this.FrameDownCounterShow--;
                    }
                 }
            }
            catch (Exception ex)
            {
                // Any exception is written to the console, and the frame is drawn without this
                // text.
                Console.WriteLine(ex.ToString());
            }
        }

       /// <summary>
       /// Zeichnet den angegeben Text inkl. InfoText
       /// </summary>
       /// <param name="g"></param>
       /// <param name="infoText"></param>
        internal void Zeichne(Graphics g, string infoText)
        {
            try
            {
                // Unlike the public overload, only the counter decides here.
                if (this.FrameDownCounterShow > 0)
                {
                    if ((this._feststellungText != null && this._feststellungText.Length > 0))
                    {
                        if (this._feststellungText != this._aktFeststellungText)
                        {
                            this._aktFeststellungText = this._feststellungText;
                            string[] txte = this._feststellungText.Replace(" \r\n", "\r\n").Replace("\r\n ", "\r\n").Replace("\r\n", " \r\n").Replace("\r\n ", "\r\n").Split(new string[] { " ", "\r\n" }, StringSplitOptions.None);
                            ArrayList zeilen = new ArrayList();
                            double osdBreite = 720.0 * this.ScaleX_OSD - this.PosLeft * this.ScaleX_OSD;

                            string zeile = "";
                            foreach (string t in txte)
                            {
                                if ((this.GetTextBreite(zeile + t + " ") < osdBreite) && t != "")
                                {
                                    zeile += t + " ";

                                }
                                else
                                {
                                    zeilen.Add(string.Copy(zeile));
                                    zeile = t + " ";
                                }
                            }
                            zeilen.Add(zeile);

                            this._textListe = new string[zeilen.Count];
                            for (int z = 0; z < zeilen.Count; z++)
                            {
                                this._textListe[z] = zeilen[z].ToString();
                            }
                        }

                        this.ZeichneOutLineTextBlock(g, this._textListe, infoText);

                        this.FrameDownCounterShow--;

                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


    }
}
