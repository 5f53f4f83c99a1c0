/*
 * Draws the internal pressure in bar as outline text. It is drawn only while Visibility is set and
 * the source has reported its first value.
 */
using PeripherieBus.Contract;
using System;
using VideoContract;
using System.Drawing;

namespace Osd
{
    /// <summary>
    /// Osd-Element zeigt den angeforderten Innendruck Wert im OSD Bild an.
    /// </summary>
    internal class OsdInnendruck : OsdBaseOutlineText
    {
        /// <summary>
        /// Der anzuzeigende Innendruck-Wert
        /// </summary>
        public IInnendruck Innendruck { get; set; }

        /// <summary>
        /// Wird der Innendruck angezeigt?
        /// </summary>
        public bool Visibility { get; set; }

        /// <summary>
        /// Zeigt den angeforderten Innendruck im OSD an.
        /// </summary>
        /// <param name="osdItem">Das Item mit den Positionsdaten</param>
        public OsdInnendruck(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD) { }

      
        /// <summary>
        /// Zeichnet den angeforderten Wert im OSD-Bild
        /// </summary>
        /// <param name="g">Grafik-Object</param>
        public override void Zeichne(Graphics g, bool force)
        {
            if (this.Visibility == false)
                return;

            // Until an initial value arrives nothing is drawn, not even an empty box.
            if (this.Innendruck != null && this.Innendruck.InnendruckInitialValueReceived == true)
            {
                // The source value is in mbar and is shown with one decimal: 1240 gives "1.2bar",
                // with the current culture's separator.
                this.Text = (this.Innendruck.InnendruckMBarAkt / 1000.0).ToString("#0.0") + "bar";

                ZeichneOutLineText(g, this.Text, force);
            }
        }
    }
}
