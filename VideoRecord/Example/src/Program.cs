/*
 * Example for 031's WinForms control VideoRecord.WFUCLive: shows it in a form (video panel with the
 * record button in the cut-out lower-right corner). Runs on Windows and under Mono with an X display,
 * e.g. `xvfb-run -a mono WFUCLiveExample.exe`. With `--screenshot <file.png>` the control is copied from
 * the screen into the PNG once it is shown and the program ends (used to check the control without a screen).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using VideoRecord;

namespace WFUCLiveExample
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string screenshot = args.Length == 2 && args[0] == "--screenshot" ? args[1] : null;

            Application.EnableVisualStyles();
            var form = new Form { Text = "WFUCLive", ClientSize = new Size(400, 300) };
            var live = new WFUCLive { Dock = DockStyle.Fill };
            form.Controls.Add(live);

            if (screenshot != null)
            {
                form.Shown += (s, e) =>
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(300);
                    Application.DoEvents();
                    using (var bitmap = new Bitmap(live.Width, live.Height))
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(live.PointToScreen(Point.Empty), Point.Empty, live.Size);
                        bitmap.Save(screenshot, ImageFormat.Png);
                    }
                    Console.WriteLine("WFUCLive {0}x{1}, monitor handle {2}", live.Width, live.Height, live.MonitorHanlde);
                    form.Close();
                };
            }

            Application.Run(form);
            return 0;
        }
    }
}
