/*
 * Draws today's date in the current culture's short date format as outline text. The string
 * changes only once per day, so the cached path is rebuilt only then.
 */
using PeripherieBus.Contract;
using VideoContract;
using System.Drawing;
using System;

namespace Osd
{
    /// <summary>
    /// Zeigt das aktuelle Systemdatum an.
    /// </summary>
    public class OsdDateNow : OsdBaseOutlineText
    {
        /// <summary>
        /// Zeigt das aktuelle Systemdatum an.
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>
        public OsdDateNow(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD) { }


        public override void Zeichne(Graphics g, bool force)
        {
            // The counter is checked but never decremented here, so only the SetDownCounter
            // methods hide the date.
            if (base.FrameDownCounterShow <= 0)
                return;

            ZeichneOutLineText(g, DateTime.Now.ToString("d"), force);
        }

    }
}
