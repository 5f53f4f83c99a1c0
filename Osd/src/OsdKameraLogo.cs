/*
 * Draws a logo image at the scaled item position, shrunk by the item's image scale when that scale
 * is below 1. The logo size itself does not follow the frame scale factors.
 */
using System;
using System.Drawing;
using VideoContract;

namespace Osd
{
    /// <summary>
    /// Enthält das Kamera-Logo bzw. den Firmennamen
    /// Oben links
    /// </summary>
    public class OsdKameraLogo : OsdBase, IDisposable
    {
        private readonly VideoContract.OsdItemImage _osdItemImage;

        private Image _kameraLogo;

        public Image KameraLogo
        {
            get { return _kameraLogo; }
            set { this._kameraLogo = value; }
        }

        public OsdKameraLogo(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
            this.KameraLogo = null;
            if (osdItem is VideoContract.OsdItemImage)
            {
                _osdItemImage = (VideoContract.OsdItemImage)osdItem;
            }

        }


        public override void Zeichne(Graphics g, bool force = false)
        {
            if (KameraLogo != null)
            {
                // The Scale is read from an OsdItemImage; other items draw the logo unscaled.
                double actScale = _osdItemImage != null ? _osdItemImage.Scale : 1;

                if (actScale > 1)
                    actScale = 1;

                // The scale is clamped to 1: width 200 with Scale 0.5 gives 100 pixels, and with
                // Scale 2 it stays 200.
                Rectangle rect = new Rectangle((int)(this.PosLeft * this.ScaleX_OSD),
                (int)(this.PosTop * this.ScaleY_OSD),
                (int)(KameraLogo.Width * (actScale)),
                (int)(KameraLogo.Height * (actScale)));

                try
                {
                    // Errors while drawing are ignored, and the frame goes out without the logo.
                    g.DrawImage(KameraLogo, rect, 0, 0, KameraLogo.Width, KameraLogo.Height, GraphicsUnit.Pixel);
                }
                catch (Exception)
                {
                }
            }
        }

    }
}
