/*
 * Draws the current frame number as outline text. The caller sets FrameNr before each draw, and
 * since the number changes every frame, the cached path is rebuilt on each call.
 */
using PeripherieBus.Contract;
using System;
using VideoContract;
using System.Drawing;

namespace Osd
{
    /// <summary>
    /// Zeigt die Aktuelle Framenummer im OSD an.
    /// </summary>
    public class OsdFrameNr : OsdBaseOutlineText, IDisposable
    {
        /// <summary>
        /// Zeigt die Aktuelle Framenummer im OSD an.
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>
        public OsdFrameNr(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD) { }

        /// <summary>
        /// Framenummer, welche im OSD-Format angezeigt wird.
        /// </summary>
        public long FrameNr { get; set; }

        /// <summary>
        /// Zeichnet die angeforderte Framenummer im OSD-Bild
        /// </summary>
        /// <param name="g">Grafik-Object</param>
        /// <param name="force">Ignorieren</param>
        public override void Zeichne(Graphics g, bool force = false)
        {
            // Also stored in Text, so the last shown value can be read back. No down-counter check
            // applies.
            Text = this.FrameNr.ToString();

            ZeichneOutLineText(g, Text, force);

        }
    }
}
