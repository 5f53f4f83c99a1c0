/*
 * Draws LeitungBezeichnung as outline text until the down-counter reaches zero.
 */
using PeripherieBus.Contract;
using System;
using VideoContract;
using System.Drawing;

namespace Osd
{
    public class OsdLeitungBezeichnung : OsdBaseOutlineText
    {
        /// <summary>
        /// Die anzuzeigende Leitungsbezeichnung
        /// </summary>
        public string LeitungBezeichnung { get; set; }

        /// <summary>
        /// Zeigt die angegebene Leitungsbezeichnung im OSD-Bild an
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>
        public OsdLeitungBezeichnung(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {

        }


        /// <summary>
        /// Zeichnet die angeforderte LeitungsBezeichnung im OSD-Bild
        /// </summary>
        /// <param name="g">Grafik-Object</param>
        public override void Zeichne(Graphics g, bool force = false)
        {
            if (this.FrameDownCounterShow <= 0)
                return;

            // A null designation draws nothing but still counts the frame.
            ZeichneOutLineText(g, this.LeitungBezeichnung, force);

            // One frame is counted per draw. With SetDownCounterInSeconds(10) at 25 fps, the text
            // disappears after 250 draws.
            this.FrameDownCounterShow--;

        }

    }
}
