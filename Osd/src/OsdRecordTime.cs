/*
 * Turns a frame count into elapsed time using FramesPerSecond and draws it as minutes, seconds and
 * a frame-based fraction.
 */
using PeripherieBus.Contract;
using System;
using VideoContract;
using System.Drawing;

namespace Osd
{
    /// <summary>
    /// Wird im OSD-Bild als Aufnahmezeit angezeigt.
    /// </summary>
    public class OsdRecordTime : OsdBaseOutlineText
    {

        /// <summary>
        /// Zur Anzeige der Frames
        /// </summary>
        public long Frame { get; set; }

        /// <summary>
        /// Die FPS des Files, Achtung muss vorher gesetzt werden, weil sonst falsch umgerechnet wird.
        /// </summary>
        public double FramesPerSecond { get; set; } = 25;


        /// <summary>
        /// Zeigt im OSD-Bild die Zeit seit aktuellem Frame an.
        /// </summary>
        /// <param name="osdItem">Das Item, welches in der Konfigurationsklasse enthalten ist</param>
        public OsdRecordTime(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
            this.Frame = 0;
        }

     

        /// <summary>
        /// Zeichnet den angeforderten Wert im OSD-Bild
        /// </summary>
        /// <param name="g">Grafik-Object</param>
        public override void Zeichne(Graphics g, bool force)
        {
            // Frame 0 or a counter that has run out shows nothing.
            if (this.FrameDownCounterShow <= 0 || this.Frame <= 0)
                return;

            // Example at 25 fps: Frame 30 is 1.2 s, and Milliseconds 200 divided by 40 ms per
            // frame, plus 1, gives 6, so "00:01.06" is drawn. Minutes is the 0–59 component, so
            // whole hours are not shown.
            TimeSpan ts = TimeSpan.FromSeconds(this.Frame / this.FramesPerSecond);
            double frameInSecond = (ts.Milliseconds / (1000.0 / this.FramesPerSecond) + 1);

            ZeichneOutLineText(g, string.Format("{0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, frameInSecond), force);

        }
    }
}
