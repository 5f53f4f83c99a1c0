/*
 * Draws a logo image at the item's position. The logo is shrunk by the item's image scale when
 * that scale is below 1, and shifted further right and down as the frame grows beyond the 720 OSD
 * space. The scale is read from an OsdItemImage; other items draw the logo unscaled.
 */
using System;
using System.Drawing;
using VideoContract;

namespace Osd
{
    /// <summary>
    /// Zeigt ein Firmenlogo im OSD-Bild an.
    /// </summary>
    public class OsdFirmenLogo : OsdBase, IDisposable
    {
        private readonly VideoContract.OsdItemImage _osdItemImage;
        public Image FirmenLogo { get; set; }

        /// <summary>
        /// Zeigt ein Firmenlogo im OSD-Bild an.
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>
        public OsdFirmenLogo(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
            this.FirmenLogo = null;
            if (this.OsdItem is VideoContract.OsdItemImage)
            {
                _osdItemImage = (VideoContract.OsdItemImage)osdItem;
            }

        }

        /// <summary>
        /// Zeichnet den angeforderten Wert im OSD-Bild
        /// </summary>
        /// <param name="g">Grafik-Object</param>
        public override void Zeichne(Graphics g, bool force = false)
        {
            if (this.FirmenLogo != null)
            {
                // Scales above 1 are clamped, so the logo is never enlarged.
                double actScale = _osdItemImage != null ? _osdItemImage.Scale : 1;

                if (actScale > 1)
                    actScale = 1;

                double versatzX = 0;
                double versatzY = 0;

                if (this.ScaleX_OSD != 1)
                {
                    // The extra offset grows with the position. PosLeft 360, logo width 200 and
                    // ScaleX 2 give f = (360 + 100) / 720 ≈ 0.639 and versatzX = (400 - 200) ×
                    // 0.639 ≈ 128, so the logo is drawn at x 847.
                    double f = (this.PosLeft + this.FirmenLogo.Width * this.PosLeft / 720.0) / 720.0;
                    versatzX = (this.FirmenLogo.Width * this.ScaleX_OSD - this.FirmenLogo.Width) * f;
                }

                if (this.ScaleY_OSD != 1)
                {
                    double f = (this.PosTop + this.FirmenLogo.Height * this.PosTop / 720.0) / 720.0;
                    versatzY = (this.FirmenLogo.Height * this.ScaleY_OSD - this.FirmenLogo.Height) * f;
                }

                // Reached only for a scale below 1; for example, 0.5 draws a 200-pixel logo 100
                // pixels wide. Otherwise the image is drawn at its own size.
                if ((_osdItemImage != null) && (Math.Abs(actScale - 1.0) > double.Epsilon))
                {
                    int xVal = (int)((this.PosLeft * this.ScaleX_OSD) + versatzX);

                    g.DrawImage(this.FirmenLogo,
                         xVal,
                         (int)((this.PosTop * this.ScaleY_OSD) + versatzY),
                         (float)(this.FirmenLogo.Width * _osdItemImage.Scale),
                         (float)(this.FirmenLogo.Height * _osdItemImage.Scale));
                }
                else
                {
                    int xVal = (int)((this.PosLeft * this.ScaleX_OSD) + versatzX);
                    g.DrawImageUnscaled(this.FirmenLogo,
                    new Point(xVal,
                    (int)((this.PosTop * this.ScaleY_OSD) + versatzY)));
                }
            }
        }

    }
}
