/*
 * Example: how a launcher uses kshellLib. The kiosk shell (kshell.exe) is not in the repository;
 * like it, this program shows the start screen UCStart as the content of its main window.
 * UCStart finds the installed programs, offers their start buttons and the autostart, and opens
 * the PIN-protected service menu (UCMain) after five clicks into its top left corner.
 * Windows only (WPF); it is built, not run, on Linux.
 */
using System;
using System.Windows;
using kshellLib;

namespace KShellLauncherExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();
            var window = new Window
            {
                Title = "kshell",
                WindowStyle = WindowStyle.None,
                Content = new UCStart()
            };
            // Run makes the window Application.Current.MainWindow, which UCStart sizes when it loads.
            app.Run(window);
        }
    }
}
