/*
 * Keeps a video panel filling the whole control and a button pinned to its lower-right corner, and
 * redoes that layout and the panel's clipping on every resize. MonitorHanlde hands callers the
 * panel's window handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace VideoRecord
{
    public partial class WFUCLive : UserControl
    {
        public IntPtr MonitorHanlde { get { return pMonitor.Handle; } }

        public WFUCLive()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clips the panel to a six-point outline that cuts a 75-pixel-wide, 50-pixel-tall notch
        /// out of its lower-right corner. For a 400×300 control, the notch spans x 325–400 and y
        /// 250–300, where SizeChanged places the button. Each call builds and assigns a new Region.
        /// </summary>
        private void SetVideoPath(int breite, int höhe)
        {
            GraphicsPath polygon = new GraphicsPath();
            Point[] points = new Point[6];

            points[0] = new Point(0, 0);
            points[1] = new Point(breite, 0);
            points[2] = new Point(breite, höhe - 50);
            points[3] = new Point(breite - 75, höhe-50);
            points[4] = new Point(breite - 75, höhe);
            points[5] = new Point(0, höhe);

            polygon.AddPolygon(points);
            pMonitor.Region = new Region(polygon);
            polygon.Dispose();
        }

        private void WFUCLive_SizeChanged(object sender, EventArgs e)
        {
            pMonitor.Width = this.Width;
            pMonitor.Height = this.Height;

            bRecord.Left = this.Width - bRecord.Width;
            bRecord.Top= this.Height - bRecord.Height;

            SetVideoPath(this.Width, this.Height);
        }
    }
}
