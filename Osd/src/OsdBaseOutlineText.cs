/*
 * Draws one line or a block of lines of text onto a video frame as a filled GraphicsPath on a
 * padded, semi-transparent background box. When an info text is present, the box is also framed by
 * a hatched border. The path and its box are cached in fields and rebuilt only when the text, the
 * scale factors or the force flag call for it, so unchanged values cost just a fill per frame. The
 * measured box size is written back to the configuration item through Breite and Höhe. Derived
 * elements call ZeichneOutLineText or ZeichneOutLineTextBlock from their Zeichne override and use
 * the down-counter setters to hide themselves after a number of frames.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using VideoContract;
using System.Drawing.Text;

namespace Osd
{
    /// <summary>
    /// Grundelement Gelbrand-Schriftzug im OSD
    /// </summary>
    public abstract class OsdBaseOutlineText : OsdBase
    {
        protected bool isLiveOnly;

        /// <summary>
        /// ISt der Text lediglich im Live-Modus zu sehen(true) sonst auch bei der Acrhivaufnahme.
        /// </summary>
        public bool IsLiveOnly
        {
            get { return isLiveOnly; }
            set { isLiveOnly = value; }
        }

        /// <summary>
        /// Cached text outline. It is reset and refilled whenever the shown text is rebuilt, and
        /// reused as is otherwise.
        /// </summary>
        private readonly GraphicsPath _pth;
        private readonly Pen _p;
        private RectangleF _rec;
        /// <summary>
        /// Padding in pixels added on every side of the path bounds to form the background box.
        /// </summary>
        private const float RAND = 3;
        /// <summary>
        /// Top-left corner of the background box; width and height are kept through Breite/Höhe.
        /// </summary>
        private float _x, _y, _b, _h;

        /// <summary>
        /// The last text block drawn, compared by reference and not by content.
        /// </summary>
        private string[] _aktTexte;
        private string _text;
        /// <summary>
        /// Scale factors used for the cached path. A change forces a rebuild on the
        /// next draw.
        /// </summary>
        private double _lastScaleX;
        private double _lastScaleY;


        /// <summary>
        /// Der FillBrush Pinsel, wird zusammen mit der Infotextdarstellung verwendet.
        /// </summary>
        public Brush FillBrush
        {
            get { return aFillBrush; }
            // Null is ignored, so the current brush is kept.
            set { if (value != null) { aFillBrush = value; } }
        }


        /// <summary>
        /// Der Text-Brush Pinsel wird zusammen mit der Infotextdarstellung verwendet.
        /// </summary>
        public Brush TextBrush
        {
            get { return aTextBrush; }
            set { if (value != null) { aTextBrush = value; } }
        }


        /// <summary>
        /// Breite in Pixel
        /// </summary>
        public float Breite
        {
            get { return _b; }
            set
            {
                // The measured size is stored on the configuration item as well.
                _b = value;
                if (OsdItem != null)
                    OsdItem.Breite = value;
            }
        }

        /// <summary>
        /// Höhe in Pixel
        /// </summary>
        public float Höhe
        {
            get { return _h; }
            set
            {
                _h = value;
                if (OsdItem != null)
                    OsdItem.Höhe = value;
            }
        }

        /// <summary>
        /// Anzuzeigender Text
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
            }
        }

        /// <summary>
        /// Der InfoText, der als zusätzliche Info unter dem normlen Infotext angezeigt wird.
        /// </summary>
        public string InfoText { get; set; }

        #region Anzeige Felder

        protected FontFamily aFontFamily = new FontFamily("Arial");
        protected FontStyle aFontStyle = FontStyle.Bold;
        protected int aFontSize = 18;
        protected float aOutlineWith = 1.5F;
        protected Color aOutlineColor = Color.Black;
        /// <summary>
        /// Default background is a partially transparent fill with alpha 120.
        /// </summary>
        protected Brush aFillBrush = new SolidBrush(Color.FromArgb(120, 183, 133, 175));        
        protected Brush aTextBrush = Brushes.White;
        #endregion


        private string _aktText = "";

        /// <summary>
        /// Wandelt Sekunden in Frames anhand der unten angegbenen framePerSecund um.
        /// </summary>
        protected int framesPerSecond = 25;


        /// <summary>
        /// Outlinetext
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>    
        /// <param name="scaleX_OSD">Der ScaleFaktor (X) der Live-Bildgröße bezogen auf die 720 Pixel des OSD-Devices</param>  
        /// <param name="scaleY_OSD">Der ScaleFaktor (Y) der Live-Bildgröße bezogen auf die 720 Pixel des OSD-Devices</param>
        public OsdBaseOutlineText(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
            _pth = new GraphicsPath();
            if (_p == null)
                _p = new Pen(aOutlineColor, aOutlineWith);

        }

        /// <summary>
        /// Zeichnet den angeforderten Outline-Text.
        /// </summary>
        /// <param name="g">Das Grafikobject</param>
        /// <param name="value">Der anzuzeigende Text</param>
        /// <param name="forceUpdateOsd">Wenn TRUE, wird der Text umgehend aktualisiert. (Normalerweise wird der Text nur bei Änderung oder Resolution-Änderung neu gezeichnet)</param>
        protected void ZeichneOutLineText(Graphics g, string value, bool forceUpdateOsd = false)
        {
            // Single-line case: uses the InfoText property and no vertical offset.
            ZeichneOutLineText(g, value, InfoText, 0, forceUpdateOsd);

        }


        /// <summary>
        /// Zeichnet den angeforderten Block von Outline-Text Zeilen.
        /// Hinweiß: InfoText wird nicht angezeigt.
        /// </summary>
        /// <param name="g">Das Grafikobject</param>
        /// <param name="texte">String-Array</param>
        protected void ZeichneOutLineTextBlock(Graphics g, string[] texte)
        {
            ZeichneOutLineTextBlock(g, texte, null);
        }

        /// <summary>
        /// Zeichnet den angeforderten Block von Outline-Text Zeilen.
        /// </summary>
        /// <param name="g">Das Grafikobject</param>
        /// <param name="texte">String-Array</param>  
        /// <param name="infoText">Der InfoText</param>
        protected void ZeichneOutLineTextBlock(Graphics g, string[] texte, string infoText)
        {
            // A null array draws nothing, not even the background.
            if (texte == null)
                return;

            // Reference comparison: the path is rebuilt when a different array instance is passed
            // or the scale factors change, so a caller must hand over a new array to show new text.
            if (texte != _aktTexte || this._lastScaleX != this.ScaleX_OSD || this._lastScaleY != this.ScaleY_OSD)
            {
                this._lastScaleX = this.ScaleX_OSD;
                this._lastScaleY = this.ScaleY_OSD;
                _aktTexte = texte;
                _pth.Reset();
                for (int i = 0; i < texte.Length; i++)
                {
                    // Each line starts 30 pixels below the previous one at the scaled position.
                    // For example, three lines at PosTop 100 with ScaleY 1 start at y 100, 130 and
                    // 160; the 30-pixel step itself is not scaled.
                    _pth.AddString(texte[i], this.aFontFamily, (int)this.aFontStyle, this.aFontSize, new Point((int)(PosLeft * ScaleX_OSD), (int)(PosTop * ScaleY_OSD) + (i * 30)), StringFormat.GenericTypographic);
                }


                // The box is the path bounds padded by RAND: bounds (100, 50, 80, 20) give a box
                // at (97, 47) sized 86 by 26.
                _rec = _pth.GetBounds();

                _x = _rec.X - RAND;
                _y = _rec.Y - RAND;
                this.Breite = _rec.Width + (RAND * 2);
                this.Höhe = _rec.Height + (RAND * 2);


                // The background is drawn first so that the text path, filled last, lies on top.
                g.FillRectangle(this.aFillBrush, _x, _y, this.Breite, this.Höhe);
                // Wenn InfoText, dann als letztes, dieses auch umranden
                if (string.IsNullOrEmpty(infoText) == false)
                {
                    SolidBrush f = this.FillBrush as SolidBrush;
                    SolidBrush t = this.TextBrush as SolidBrush;

                    HatchBrush br = null;
                    // The hatch uses the fill and text colors only when both brushes are
                    // SolidBrush. Any other brush type falls back to white and the default fill
                    // color.
                    if (f != null && t != null)
                    {
                        br = new HatchBrush(HatchStyle.WideDownwardDiagonal, f.Color, t.Color);
                    }
                    else
                    {
                        br = new HatchBrush(HatchStyle.WideDownwardDiagonal, Color.White, Color.FromArgb(120, 183, 133, 175));
                    }
                    Pen pen1 = new Pen(br, 5);
                    // The border starts 2 pixels outside the box and is 5 pixels wide, so it
                    // overlaps the box edge.
                    g.DrawRectangle(pen1, _x - 2, _y - 2, this.Breite + 2 * 2, this.Höhe + 2 * 2);
                    // The brush and pen are created per draw and released right after use.
                    br.Dispose();
                    pen1.Dispose();
                }

                g.FillPath(this.aTextBrush, _pth);
                return;
            }
            else
            {
                // Cached path: only the background, the optional border and the text fill are
                // repeated.
                if (string.IsNullOrEmpty(infoText) == false)
                {
                    g.FillRectangle(this.aFillBrush, _x, _y, this.Breite, this.Höhe);
                    // Wenn InfoText, dann als letztes, dieses auch umranden

                    HatchBrush br = null;

                    SolidBrush f = this.FillBrush as SolidBrush;
                    SolidBrush t = this.TextBrush as SolidBrush;

                    if (f != null && t != null)
                    {
                        br = new HatchBrush(HatchStyle.WideDownwardDiagonal, f.Color, t.Color);
                    }
                    else
                    {
                        br = new HatchBrush(HatchStyle.WideDownwardDiagonal, Color.White, Color.FromArgb(120, 183, 133, 175));
                    }
                    Pen pen1 = new Pen(br, 5);
                    g.DrawRectangle(pen1, _x - 2, _y - 2, this.Breite + 2 * 2, this.Höhe + 2 * 2);
                    br.Dispose();
                    pen1.Dispose();
                }

                else
                {
                    g.FillRectangle(this.aFillBrush, _x, _y, this.Breite, this.Höhe);
                }
                g.FillPath(this.aTextBrush, _pth);

            }
        }

        /// <summary>
        /// Zeichnet den angeforderten Outline-Text.
        /// </summary>
        /// <param name="g">Das Grafikobject</param>
        /// <param name="text">Der anzuzeigende Text</param>
        /// <param name="infoText">Der Infotext</param>
        /// <param name="yVersatz">Ein zusätzlicher Y-Versatz(wenn mehrere Texte untereinander geschrieben werden sollen und in einem Durchgang geschrieben wurden</param>
        /// <param name="forceUpdateOsd">Wenn TRUE, wird der Text umgehend aktualisiert. (Normalerweise wird der Text nur bei Änderung oder Resolution-Änderung neu gezeichnet)</param>
        private void ZeichneOutLineText(Graphics g, string text, string infoText, float yVersatz = 0, bool forceUpdateOsd = false)
        {
            // A null text draws nothing, so an element whose value is unset stays blank.
            if (text == null)
                return;

            // String != compares content, so the same text in a new string does not trigger a
            // rebuild. A scale change does, because the path holds scaled coordinates.
            if ((text != _aktText) || forceUpdateOsd || this._lastScaleX != this.ScaleX_OSD || this._lastScaleY != this.ScaleY_OSD)
            {
                this._lastScaleX = this.ScaleX_OSD;
                this._lastScaleY = this.ScaleY_OSD;
                _aktText = text;
                _pth.Reset();
                // yVersatz shifts the text start downward, and the box corner gets the same offset
                // below.
                _pth.AddString(text, this.aFontFamily, (int)this.aFontStyle, this.aFontSize, new Point((int)(PosLeft * ScaleX_OSD), (int)(PosTop * ScaleY_OSD) + (int)yVersatz), StringFormat.GenericTypographic);

                _rec = _pth.GetBounds();

                _x = _rec.X - RAND;
                _y = (_rec.Y - RAND) + yVersatz;
                this.Breite = _rec.Width + (RAND * 2);
                this.Höhe = _rec.Height + (RAND * 2);

            }

            // With an info text the box gets the hatched border; otherwise only the plain box is
            // drawn.
            if (string.IsNullOrEmpty(infoText) == false)
            {
                g.FillRectangle(this.FillBrush, _x, _y, this.Breite, this.Höhe);

                HatchBrush br = null;

                SolidBrush f = this.FillBrush as SolidBrush;
                SolidBrush t = this.TextBrush as SolidBrush;

                if (f != null && t != null)
                {
                    br = new HatchBrush(HatchStyle.WideDownwardDiagonal, f.Color, t.Color);
                }
                else
                {
                    br = new HatchBrush(HatchStyle.WideDownwardDiagonal, Color.White, Color.FromArgb(120, 183, 133, 175));
                }
                Pen pen1 = new Pen(br, 5);
                g.DrawRectangle(pen1, _x - 2, _y - 2, this.Breite + 2 * 2, this.Höhe + 2 * 2);
                br.Dispose();
                pen1.Dispose();
                // Wenn InfoText, dann als letztes, dieses auch umranden

            }
            else
            {
                g.FillRectangle(this.FillBrush, _x, _y + yVersatz, this.Breite, this.Höhe);
            }
            g.FillPath(this.aTextBrush, _pth);
        }

        /// <summary>
        /// Ermittelt anhand des angegeben Textes die Größe des Schriftzuges im OSD-Kontext.
        /// </summary>
        /// <param name="text">Der Schriftzug</param>
        /// <returns>Die Länge in Pixel(abhängig von aktuellen OSD_ScaleFactor, welcher gesetzt wurde)</returns>
        protected float GetTextBreite(string text)
        {
            // Measures the text at the unscaled position. The width depends only on the font and
            // the text, not on PosLeft.
            using (GraphicsPath pth2 = new GraphicsPath())
            {
                pth2.AddString(text, this.aFontFamily, (int)this.aFontStyle, this.aFontSize, new Point(this.PosLeft, this.PosTop), StringFormat.GenericTypographic);

                return pth2.GetBounds().Width;
            }
        }


        /// <summary>
        /// Setzt den OSD-Bild-DownCounter auf die angegebenen Frames.
        /// Wird er mit 0 angegeben, dann wird das OSD sofort ausgeblendet.
        /// </summary>
        /// <param name="startCountFrames">Die Anzahl der Frames</param>
        public void SetDownCounterInFrames(long startCountFrames)
        {
            // Zero or a negative value hides elements that check the counter, from their next draw
            // on.
            this.FrameDownCounterShow = startCountFrames;
        }


        /// <summary>
        /// Converts seconds with framesPerSecond (25) and truncates the result: 2.5 s gives 62
        /// frames.
        /// </summary>
        public void SetDownCounterInSeconds(double startCountSecond)
        {
            // 1. Sekunde x FPS = Frame-Anzahl für 'startCountSeconds'
            this.FrameDownCounterShow = (int)((startCountSecond) * this.framesPerSecond);
        }
    }

}
