/*
 * Draws the incline value as a percentage with one decimal while Visibility is set.
 */
using PeripherieBus.Contract;
using System;
using VideoContract;
using System.Drawing;

namespace Osd
{
    /// <summary>
    /// Wird im OSD-Bild als Neigung angezeigt.
    /// </summary>
    public class OsdNeigung : OsdBaseOutlineText
    {

        private decimal _neigung;

        public decimal Neigung
        {
            get { return _neigung; }
            set { _neigung = value; }
        }

        /// <summary>
        /// Wird die Neigung angezeigt?
        /// </summary>
        public bool Visibility { get; set; }

        /// <summary>
        /// Zeigt im OSD-Bild die Neigung an.
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>
        public OsdNeigung(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD) { }


        /// <summary>
        /// Zeichnet den angeforderten Wert im OSD-Bild
        /// </summary>
        /// <param name="g">Grafik-Object</param>
        public override void Zeichne(Graphics g, bool force)
        {
            if (this.Visibility == false)
                return;

            // The decimal is rounded to one place and "%" is appended: 2.34 gives "2.3%", with the
            // current culture's decimal separator. The text changes only with the value, so the
            // path is rebuilt only then.
            ZeichneOutLineText(g, this.Neigung.ToString("#0.0") + "%", force);

        }
    }
}
