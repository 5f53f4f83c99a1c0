/*
 * Replaces the startup program's file with a launcher embedded in this library, but only when the
 * embedded copy carries a higher assembly version. EnsureKShellLauncherUpToDate finds the entry
 * assembly's file, gets the resource bytes from GetEmbeddedLauncher, loads them only to read their
 * version, writes them to a temp file and asks Windows to move that file over the program file at
 * the next reboot. Failures while reading, loading or writing the bytes end the attempt silently.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace kshellLib.Helpers
{
    public static class UpdateHelper
    {
        #region Konstanten
        /// <summary>
        /// Bit values for the MoveFileEx dwFlags parameter; [Flags] lets them be combined, e.g.
        /// DELAY_UNTIL_REBOOT | REPLACE_EXISTING gives 0x5, the only combination used here.
        /// </summary>
        [Flags]
        private enum MoveFileFlags
        {
            NONE = 0x0,
            REPLACE_EXISTING = 0x1,
            COPY_ALLOWED = 0x2,
            DELAY_UNTIL_REBOOT = 0x4,
            WRITE_THROUGH = 0x8,
            CREATE_HARDLINK = 0x10,
            FAIL_IF_NOT_TRACKABLE = 0x20,
        }
        #endregion
        #region Methoden

        /// <summary>
        /// CharSet.Unicode binds the wide-character entry point, so .NET strings pass as UTF-16
        /// paths.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// Kopiert die eingebettete Version des KShell-Launchers beim Start in den Programm-Ordner
        /// Der Ersetzungsvorgang wird bis zum nächsten Reboot verzögert
        /// </summary>
        public static void EnsureKShellLauncherUpToDate()
        {
            // The entry assembly is the process's startup executable, not this library, and can be
            // null when no managed entry point exists; the null check skips the whole update in
            // that case.
            var currentAssembly = Assembly.GetEntryAssembly();
            if (currentAssembly != null)
            {
                // CodeBase is a file URI; taking its Path and unescaping it gives a local path, so
                // an encoded %20 becomes a space again.
                var uri = new UriBuilder(currentAssembly.CodeBase);
                var file = new FileInfo(Uri.UnescapeDataString(uri.Path));
                var currentVersion = currentAssembly.GetName().Version;

                var embeddedBytes = GetEmbeddedLauncher();
                if (embeddedBytes != null && embeddedBytes.Length > 0)
                {
                    // Stays null if Assembly.Load throws on the bytes, which then blocks the
                    // update below.
                    Version embeddedVersion = null;
                    try
                    {
                        var embeddedAssembly = Assembly.Load(embeddedBytes);
                        embeddedVersion = embeddedAssembly?.GetName().Version;
                    }
                    catch (Exception) { }

                    //Neue Version eingebettet?
                    if (embeddedVersion != null && embeddedVersion > currentVersion)
                    {
                        //Temp-Datei anlegen; Startup-Delay-Flag setzen; bei Reboot kopiert MoveFIle die Temp-Datei als neue Datei nach PRogrammverzeichnis/KShellLAuncher.exe
                        string tempFileName = Path.GetTempFileName();

                        //Eingebettete Kopie als Temp-Datei ablegen
                        try
                        {
                            File.WriteAllBytes(tempFileName, embeddedBytes);
                        }
                        catch(Exception)
                        {
                            // Path.GetTempFileName already created an empty file, so it is removed
                            // before giving up.
                            try { File.Delete(tempFileName); } catch (Exception) { }
                            return;
                            
                        }

                        // The running executable cannot be overwritten now, so the move is
                        // deferred to boot, when REPLACE_EXISTING lets it replace the old file.
                        if (File.Exists(tempFileName))
                        {
                            //und beimnächsten Booten via WIndows alte Version überschreiben
                            MoveFileEx(tempFileName, file.FullName, MoveFileFlags.DELAY_UNTIL_REBOOT | MoveFileFlags.REPLACE_EXISTING);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Liest den eingebetteten Launcher aus und gibt ihn als Byte-Array zurück
        /// </summary>
        /// <returns></returns>
        private static byte[] GetEmbeddedLauncher()
        {
            // The resource lives in this library, which is why the executing assembly is used here
            // rather than the entry assembly.
            var assembly = Assembly.GetExecutingAssembly();

            try
            {
                using (var resource = assembly.GetManifestResourceStream("kshellLib.Launcher.kshell.exe"))
                {
                    if (resource != null)
                    {
                        var launcherBytes = new byte[resource.Length];
                        // The buffer is sized from the stream length; a read returning zero bytes
                        // falls through to null instead of giving an empty array.
                        if (resource.Read(launcherBytes, 0, (int)resource.Length) > 0)
                        {
                            return launcherBytes;
                        }
                    }
                }
            }
            catch (Exception ) { }
            // Reached when the resource is missing, nothing was read or any exception occurred;
            // the caller treats null and empty alike.
            return null;
        }
        #endregion
    }
}
