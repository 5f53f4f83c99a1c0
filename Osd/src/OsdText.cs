/*
 * Draws the item's Text as outlined text on every call, with no other processing.
 */
using System.Drawing;
using System.Drawing.Text;
using VideoContract;

namespace Osd
{
    public class OsdText : OsdBaseOutlineText
    {
        public OsdText(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
        }

        public override void Zeichne(Graphics g, bool force=false)
        {
            ZeichneOutLineText(g, Text, force);
        }
    }
}
