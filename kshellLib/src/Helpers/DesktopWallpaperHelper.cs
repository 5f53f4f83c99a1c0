/*
 * Changes the desktop wallpaper to a fixed image in the Windows folder without blocking the
 * caller. The public method builds the image path into a static field and returns at once if the
 * file is missing. Otherwise it starts a BackgroundWorker whose DoWork handler reads that field
 * and passes it to SystemParametersInfo. The field is the only state shared between the caller's
 * thread and the worker, so it is set before RunWorkerAsync.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace kshellLib.Helpers
{
    public class DesktopWallpaperHelper
    {
        #region Windows API

        /// <summary>
        /// API Import: Retrieves or sets a system-wide parameter, used here to change the desktop wallpaper.
        /// </summary>
        /// <param name="uAction"> General action to be performed </param>
        /// <param name="uParam"> Specific parameter of an action, mostly unused </param>
        /// <param name="lpvParam"> Contains data for an action </param>
        /// <param name="fuWinIni"> Flags to update the user profile and broadcast the change </param>
        /// <returns> Nonzero on success, zero on failure </returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SystemParametersInfo(uint uAction, uint uParam, string lpvParam, uint fuWinIni);

        #endregion Windows API

        #region Constants

        private const String RENVENO_WALLPAPER_FILENAME = "backgroundDefault.jpg";

        private const uint SPI_SETDESKWALLPAPER = 0x0014;
        /// <summary>
        /// These two flags are combined at the call: together they save the new wallpaper to the
        /// user profile and broadcast the change so running windows pick it up.
        /// </summary>
        private const uint SPIF_UPDATEINIFILE = 0x0001;
        private const uint SPIF_SENDWININICHANGE = 0x0002;

        #endregion Constants

        #region Attributes

        private static string _renvenoWallPaperPath;

        #endregion Attributes

        #region Methods

        /// <summary>
        /// Sets the desktop wallpaper to the default Renveno wallpaper.
        /// </summary>
        public static void SetRenvenoWallpaperAsync()
        {
            // WinDir comes from the WINDIR variable, so C:\Windows gives
            // C:\Windows\backgroundDefault.jpg; the path is rebuilt on every call.
            _renvenoWallPaperPath = EnvironmentVariableHelper.WinDir + @"\" + RENVENO_WALLPAPER_FILENAME;
            if (!File.Exists(_renvenoWallPaperPath))
                return; // Early exit

            var bgw = new BackgroundWorker();
            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Method called when background worker starts.
        /// </summary>
        private static void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, _renvenoWallPaperPath, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
        }

        #endregion Methods
    }
}
