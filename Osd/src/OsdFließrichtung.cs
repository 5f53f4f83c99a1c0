/*
 * Shows a 50 by 50 pixel arrow for the flow direction. The arrow bitmap is chosen from embedded
 * resources by the color id and the direction, resized once and cached. Setting the direction, or
 * new colors through SetColors, triggers that selection, while Zeichne only draws the cached
 * bitmap. Nothing is drawn while the direction is unset or no bitmap has been chosen yet.
 */
using PeripherieBus.Contract;
using System;
using VideoContract;
using System.Drawing;
using System.Diagnostics;

namespace Osd
{
    /// <summary>
    /// Zeigt eine farblich identifizierbare Fließrichtung im Osd an.
    /// </summary>
    public class OsdFließrichtung : OsdBase, IDisposable
    {

        private bool? _fließrichtung = null;

        /// <summary>
        /// In Materialfließrichtung(Gelb) (Nach links im OSD, false) / Gegen die Materialfließrichtung(Rot) (nach rechts im OSD, true)
        /// </summary>
        public bool? Fließrichtung
        {
            get { return _fließrichtung; }
            set
            {
                // Re-selects the image on the first assignment and on every change; assigning the
                // same value again does nothing.
                if (this._fließrichtung == null || this._fließrichtung.Value != value)
                {
                    this._fließrichtung = value;
                    this.UpdateImage();
                }
            }
        }

        /// <summary>
        /// Farbe des Pfeiles
        /// </summary> 
        public Color FillColor
        {
            get { return _fillColor; }
            set
            {
                _fillColor = value;
            }
        }

        /// <summary>
        /// Farbe des Randes
        /// </summary> 
        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        private Image _iPfeil;
        private Image _iIn;
        private Image _iGegen;

        private Color _fillColor = Color.Black;
        private Color _borderColor;
        private int _osdFarbenid;
        private int _lastFarbenId;

        private Stopwatch _stopwatchOsdFließrichtung = new Stopwatch();

        /// <summary>
        /// OSD zur Anzeige der Materialfließrichtung.
        /// </summary>
        /// <param name="osdItem">Item mit OSD-Position</param>
        public OsdFließrichtung(VideoContract.OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {

        }

        /// <summary>
        /// A new bitmap is picked only when _osdFarbenid differs from _lastFarbenId. Ids 2 to 6
        /// pick their own resource pair and any other id picks pair 1. A direction of true picks
        /// the In_ image; anything else picks Gegen_.
        /// </summary>
        private void UpdateImage()
        {
            this._stopwatchOsdFließrichtung.Restart();

            if (this._lastFarbenId != this._osdFarbenid)
            {
                Image vorher = this._iPfeil;
                if (this._osdFarbenid == 2)
                {
                    this._iPfeil = this._fließrichtung == true ? Resource1.In_2 : Resource1.Gegen_2;
                }
                else if (this._osdFarbenid == 3)
                {
                    this._iPfeil = this._fließrichtung == true ? Resource1.In_3 : Resource1.Gegen_3;
                }
                else if (this._osdFarbenid == 4)
                {
                    this._iPfeil = this._fließrichtung == true ? Resource1.In_4 : Resource1.Gegen_4;
                }
                else if (this._osdFarbenid == 5)
                {
                    this._iPfeil = this._fließrichtung == true ? Resource1.In_5 : Resource1.Gegen_5;
                }
                else if (this._osdFarbenid == 6)
                {
                    this._iPfeil = this._fließrichtung == true ? Resource1.In_6 : Resource1.Gegen_6;
                }
                else
                {
                    this._iPfeil = this._fließrichtung == true ? Resource1.In_1 : Resource1.Gegen_1;
                }

                // The resource is copied into a new 50x50 bitmap, which is the size Zeichne draws
                // and the bitmap that Dispose releases.
                using (Image quelle = this._iPfeil)
                    this._iPfeil = new Bitmap(quelle, new Size(50, 50));
                if (vorher != null)
                {
                    vorher.Dispose();
                }
            }

        }




        /// <summary>
        /// Declared with new, so it hides the base Dispose and runs only when called through this
        /// type. It frees the cached arrow and then removes the position subscription.
        /// </summary>
        public new void Dispose()
        {
            if (this._iPfeil != null)
            {
                this._iPfeil.Dispose();
                this._iPfeil = null;
            }
            base.Dispose();
        }

        public override void Zeichne(Graphics g, bool force = false)
        {
            if (this._fließrichtung.HasValue && this._iPfeil != null)
            {
                // The position is scaled, but the arrow size stays fixed at 50 pixels at any frame
                // size.
                g.DrawImageUnscaled(this._iPfeil, (int)(this.PosLeft * this.ScaleX_OSD), (int)(this.PosTop * this.ScaleY_OSD), 50, 50);
            }
        }

        /// <summary>
        /// OSD-Dateilogo kalkuliert die Farben
        /// </summary>
        /// <param name="foregroundSolid"></param>
        /// <param name="backgroundSolid"></param>
        /// <param name="osdFarbenid"></param>
        internal void SetColors(SolidBrush foregroundSolid, SolidBrush backgroundSolid, int osdFarbenid)
        {
            // Stores the colors and the id, and re-selects the image, only when either color
            // differs from the stored one. A new id with unchanged colors is not picked up.
            if (foregroundSolid.Color != this.FillColor || backgroundSolid.Color != this.BorderColor)
            {
                this.FillColor = foregroundSolid.Color;
                this.BorderColor = backgroundSolid.Color;
                this._osdFarbenid = osdFarbenid;

                this.UpdateImage();
            }
        }
    }
}
