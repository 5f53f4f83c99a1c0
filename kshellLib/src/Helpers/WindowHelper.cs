using System;
using System.Runtime.InteropServices;

namespace kshellLib.Helpers
{
    /// <summary>
    /// Hilfsklasse zum Auffinden von Fenstern
    /// </summary>
    public static class WindowHelper
    {
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern IntPtr FindWindowByCaption(Int32 zeroOnly, string lpWindowName);

        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_CLOSE = 0xF060;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SendMessage(IntPtr hWnd, UInt32 msg, Int32 wParam, Int32 lParam);

        /// <summary>
        /// Sucht das Handle eines Fensters anhand seiner Bezeichnung
        /// </summary>
        /// <param name="windowCaption">Bezeichnung des Fensters</param>
        /// <returns></returns>
        public static IntPtr GetWindowHandleFromCaption(string windowCaption)
        {
            return FindWindowByCaption(0, windowCaption);
        }

        /// <summary>
        /// Gibt an, ob ein Fenster derzeit geöffnet ist
        /// </summary>
        /// <param name="windowCaption">Name des Fensters, nach dem gesucht werden soll</param>
        /// <returns></returns>
        public static bool DoesWindowExist(string windowCaption)
        {
            return (GetWindowHandleFromCaption(windowCaption) != IntPtr.Zero);
        }

        public static void KillWindow(IntPtr windowHandle)
        {
            //Window close
            SendMessage(windowHandle, WM_SYSCOMMAND, SC_CLOSE, 0);
        }
    }
}
