/*
 * Renders a centred, semi-transparent label/value panel with opaque bars above and below it.
 * Setting Liste rebuilds a second, wrapped row list, and that wrapped list is what Zeichne draws.
 * Over-wide values are broken at spaces into at most two rows. UpdateLeftStarts switches the
 * column positions and frame height between two output scales. When PushBuddyNummer is set, a
 * numbered badge box and a logo image are added beneath the rows, and preview mode outlines each
 * bar with a hatched pen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using VideoContract;

namespace Osd
{
    public class OsdÜbersicht : OsdBase
    {
        /// <summary>
        /// _pth is reused for every string Zeichne draws, while the second path only measures text
        /// during wrapping, so rewrapping never touches the drawing path.
        /// </summary>
        readonly GraphicsPath _pth, _pthUpdateListeWrapping;
        /// <summary>
        /// _liste holds the rows as given, and _listeWrapping holds the rows actually drawn after
        /// wrapping.
        /// </summary>
        List<DictionaryEntry> _liste;
        List<DictionaryEntry> _listeWrapping;
        bool _isPreview;
        Brush _foregroundBrush;

        const float GESAMTBREITE = 700;
        const float ZEILENHÖHE = 25;

        /// <summary>
        /// These defaults are overwritten by the constructor arguments or by UpdateLeftStarts.
        /// </summary>
        float _leftStart = 25;
        float _leftStartWertText = 325;
        float _gesamtHöhe = 576;

        Font font = new Font("Arial", 18);

        public Brush FillBrush { get; set; }
        /// <summary>
        /// Valid only while FillBrush is a SolidBrush, since the cast otherwise yields null.
        /// </summary>
        public Color FillBrushColor { get { return (FillBrush as SolidBrush).Color; } }
        public Brush ForegroundBrush
        {
            get { return _foregroundBrush; }
            set { _foregroundBrush = value; }
        }
        public Color ForegroundBrushColor { get { return (ForegroundBrush as SolidBrush).Color; } }
        public List<DictionaryEntry> Liste
        {
            get { return _liste; }
            set
            {
                _liste = value;
                // Rewrapping happens only here, so later changes to _leftStartWertText take effect
                // only after Liste is assigned again.
                UpdateListeWrapping();
            }
        }
        public bool IsPreview
        {
            get { return _isPreview; }
            set { _isPreview = value; }
        }
        public string PushBuddyNummer { get; internal set; }

        public OsdÜbersicht(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD, float gesamtHöhe, float leftStart, float leftStartWertText) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
            _pth = new GraphicsPath();
            _pthUpdateListeWrapping = new GraphicsPath();

            Liste = new List<DictionaryEntry>(3)
            {
                new DictionaryEntry("Firma0:", "Beispiel1"), new DictionaryEntry("Firma1:", "Beispiel2"), new DictionaryEntry("Firma2:", "Beispiel3")
            };

            _gesamtHöhe = gesamtHöhe;
            _leftStart = leftStart;
            _leftStartWertText = leftStartWertText;

            // The logo is scaled to 120 by 180 once, and Zeichne reuses it.
            _pushBuddy = new Bitmap(Resource1.PushBuddy180, new Size(120, 180));
        }

        internal void UpdateLeftStarts()
        {
            // A tolerance is used because ScaleX_OSD is a double; a scale of about 1.5 selects the
            // 1080-high layout, and any other scale selects the 720-high one.
            if (System.Math.Abs(ScaleX_OSD - 1.5) < 0.01)
            {
                _leftStart = 190;
                _leftStartWertText = 445;
                _gesamtHöhe = 1080;
            }
            else
            {
                _leftStart = 10;
                _leftStartWertText = 265;
                _gesamtHöhe = 720;
            }
        }

        private void UpdateListeWrapping()
        {
            _listeWrapping = new List<DictionaryEntry>();

            int leftSpace = 5;
            // Example: with a value column at 265, values may be 435 units wide before they wrap.
            float maxWidth = GESAMTBREITE - _leftStartWertText;

            // Entries whose value is null are never copied, so they produce no row.
            foreach (DictionaryEntry entry in _liste.ToArray())
            {
                if (entry.Value != null)
                {
                    _pthUpdateListeWrapping.Reset();
                    string s = entry.Value.ToString();
                    // Only the width of the bounds is compared, so the starting point does not
                    // affect the test.
                    _pthUpdateListeWrapping.AddString(s, font.FontFamily, (int)font.Style, font.Size, new PointF(_leftStartWertText + leftSpace, 0), StringFormat.GenericTypographic);

                    if (_pthUpdateListeWrapping.GetBounds().Width > maxWidth)
                    {
                        // hier Wrapping
                        if (!string.IsNullOrEmpty(s))
                        {
                            string[] multiWrap = s.Split(' ');
                            if (multiWrap.Length > 0)
                            {
                                string firstString = multiWrap[0];
                                string firstRow = "";
                                string secondRow = "";
                                bool wrapped = false;

                                // Words are added greedily; for "Alpha Beta Gamma", if "Alpha
                                // Beta" fits but adding "Gamma" does not, the first row gets
                                // "Alpha Beta" and the second row gets "Gamma" plus all remaining
                                // words, without any further width check.
                                for (int i = 1; i < multiWrap.Length; i++)
                                {
                                    string candidate = firstString + " " + multiWrap[i];

                                    _pthUpdateListeWrapping.Reset();
                                    _pthUpdateListeWrapping.AddString(candidate, font.FontFamily, (int)font.Style, font.Size, new PointF(_leftStartWertText + leftSpace, 0), StringFormat.GenericTypographic);

                                    if (_pthUpdateListeWrapping.GetBounds().Width > maxWidth)
                                    {
                                        firstRow = firstString;
                                        secondRow = multiWrap[i];
                                        for (int j = i + 1; j < multiWrap.Length; j++)
                                        {
                                            secondRow += " " + multiWrap[j];
                                        }
                                        wrapped = true;
                                        break;
                                    }

                                    firstString = candidate;
                                }

                                if (wrapped)
                                {
                                    _listeWrapping.Add(new DictionaryEntry(entry.Key, firstRow));
                                    // An empty key makes Zeichne skip the label on this
                                    // continuation row.
                                    _listeWrapping.Add(new DictionaryEntry("", secondRow));
                                }
                                else
                                {
                                    // A single over-wide word cannot be split, so its entry is
                                    // kept unchanged.
                                    _listeWrapping.Add(entry);
                                }
                            }
                        }
                    }
                    else
                    {
                        _listeWrapping.Add(entry);
                    }
                }
            }
        }

        public void Dispose()
        {
            // The base cleanup runs first, and then both row lists are emptied.
            base.Dispose();

            if (Liste != null)
            {
                Liste.Clear();
            }

            if (_listeWrapping != null)
            {
                _listeWrapping.Clear();
            }

            _pth.Dispose();
            _pthUpdateListeWrapping.Dispose();
            _pushBuddy.Dispose();
            font.Dispose();
        }

        Image _pushBuddy;

        public override void Zeichne(Graphics g, bool force)
        {
            SolidBrush sbWeiß = new SolidBrush(Color.FromArgb(255, Color.White));
            SolidBrush sbTransparent;
            // The rows are centred vertically; for example, 3 rows in a 720 frame start at (720 -
            // 75) / 2 = 322.5.
            float y = (_gesamtHöhe - _listeWrapping.Count * ZEILENHÖHE) / 2.0f;

            Color tempC = (FillBrush as SolidBrush).Color;

            Color transparentFillColor = Color.FromArgb((int)tempC.A, (int)tempC.R, (int)tempC.G, (int)tempC.B);
            // The backdrop reuses the fill colour at alpha 128, so the video stays visible behind
            // the rows.
            sbTransparent = new SolidBrush(Color.FromArgb(128, transparentFillColor));

            float right = _leftStart + GESAMTBREITE;
            float width = GESAMTBREITE;
            // If the panel would pass the clip's right edge, it is shrunk by twice the left
            // margin; for example, a margin of 10 gives a width of 680.
            if (right > g.VisibleClipBounds.Width)
            {
                width = GESAMTBREITE - 2.0f * _leftStart;
            }

            // This is the 10-unit opaque bar directly above the first row.
            g.FillRectangle(FillBrush, _leftStart, y - 10, width, 10);
            g.FillRectangle(sbTransparent, _leftStart, y, width, _listeWrapping.Count * ZEILENHÖHE);

            if (IsPreview)
            {
                HatchBrush hb = new HatchBrush(HatchStyle.WideDownwardDiagonal, ForegroundBrushColor, FillBrushColor);
                Pen p = new Pen(hb, 5);
                g.DrawRectangle(p, _leftStart, y - 10, width, 10);
                hb.Dispose();
                p.Dispose();
            }

            int leftSpaceValueText = 4;
            DictionaryEntry[] de = _listeWrapping.ToArray();
            foreach (DictionaryEntry item in de)
            {
                _pth.Reset();
                string s = item.Key.ToString();

                if (!string.IsNullOrEmpty(s))
                {
                    // The key is measured alone and shifted left by its width, so the label ends
                    // near the value column.
                    Font measureFont = new Font(font.FontFamily, font.Size, GraphicsUnit.Pixel);
                    SizeF sizeKey = g.MeasureString(s, measureFont);
                    measureFont.Dispose();
                    _pth.AddString(s + ":", font.FontFamily, (int)font.Style, font.Size, new PointF(_leftStartWertText - sizeKey.Width, y), StringFormat.GenericTypographic);
                }

                // For continuation rows the path is empty, so nothing is filled.
                g.FillPath(ForegroundBrush, _pth);

                // This is the distance from the value column to the panel's right edge; for
                // example, 700 - (265 - 10) = 445.
                float width2 = width - _leftStartWertText + _leftStart;
                // The white strip is 23 high within a 25-unit row, which leaves a 2-unit band of
                // backdrop between rows.
                g.FillRectangle(sbWeiß, _leftStartWertText - 1, y, width2, 23);

                if (item.Value != null)
                {
                    _pth.Reset();
                    string valueText = item.Value.ToString();
                    _pth.AddString(valueText, font.FontFamily, (int)font.Style, font.Size, new PointF(_leftStartWertText + leftSpaceValueText, y), StringFormat.GenericTypographic);
                    g.FillPath(Brushes.Black, _pth);
                }

                y += ZEILENHÖHE;
            }

            // The badge starts 10 units below the last row, leaving room for the bottom bar that
            // is drawn afterwards.
            y += 10;
            if (!string.IsNullOrEmpty(PushBuddyNummer))
            {
                // The badge fills the right half of the panel.
                float left = _leftStart + width / 2.0f;

                g.FillRectangle(sbWeiß, left, y, width / 2, 75);
                g.FillRectangle(FillBrush, left, y + 75, width / 2, 10);

                if (IsPreview)
                {
                    HatchBrush hb = new HatchBrush(HatchStyle.WideDownwardDiagonal, ForegroundBrushColor, FillBrushColor);
                    Pen p = new Pen(hb, 5);
                    g.DrawRectangle(p, left, y + 75, width / 2, 10);
                    hb.Dispose();
                    p.Dispose();
                }

                _pth.Reset();
                string s = "Powered by PushBuddy";
                _pth.AddString(s, font.FontFamily, (int)font.Style, 12, new PointF(left + leftSpaceValueText + 10, y + 12), StringFormat.GenericTypographic);
                g.FillPath(Brushes.Black, _pth);

                _pth.Reset();
                s = "#" + PushBuddyNummer;
                // Style 1 is bold, and the number is drawn at size 30 below the size-12 caption.
                _pth.AddString(s, font.FontFamily, 1, 30, new PointF(left + leftSpaceValueText + 20, y + 30), StringFormat.GenericTypographic);
                g.FillPath(Brushes.Black, _pth);
            }

            // The bottom bar goes directly under the last row, above the badge.
            y -= 10;
            g.FillRectangle(FillBrush, _leftStart, y, width, 10);

            if (IsPreview)
            {
                HatchBrush hb = new HatchBrush(HatchStyle.WideDownwardDiagonal, ForegroundBrushColor, FillBrushColor);
                Pen p = new Pen(hb, 5);
                g.DrawRectangle(p, _leftStart, y, width, 10);
                hb.Dispose();
                p.Dispose();
            }

            if (!string.IsNullOrEmpty(PushBuddyNummer))
            {
                float left = _leftStart + width / 2.0f;
                // The logo is drawn last, 90 units above the bottom bar, so it overlaps the final
                // rows and the badge and stays on top of both.
                g.DrawImage(_pushBuddy, left + 200, y - 90);
            }

            sbWeiß.Dispose();
            sbTransparent.Dispose();
        }
    }
}
