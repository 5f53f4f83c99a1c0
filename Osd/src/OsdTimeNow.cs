/*
 * Draws the current local time as outlined text, but only while FrameDownCounterShow is positive,
 * lowering it by one per draw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using VideoContract;

namespace Osd
{
    public class OsdTimeNow : OsdBaseOutlineText
    {
        public OsdTimeNow(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
        }

        public override void Zeichne(Graphics g, bool force)
        {
            if (FrameDownCounterShow <= 0)
                return;

            ZeichneOutLineText(g, DateTime.Now.ToShortTimeString(), force);

            // Each drawn frame uses up one of the remaining frames.
            FrameDownCounterShow -= 1;
        }
    }
}
