/*
 * Downloads a remote-support executable into a folder on the system drive, deletes older copies,
 * and starts the program. EnsureTeamViewerDownloaded checks the folder and the file, and when the
 * file is missing it starts a 100 ms timer. The timer callback runs on a thread-pool thread: it
 * downloads to a "_part" file, renames that file into place and raises events. _downloadRunning
 * and the timer's Enabled state are shared between the caller's thread and the timer thread, so a
 * second download cannot start while one is pending.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;

namespace Utilities.Helper
{
    public class TeamViewerDownloadHelper
    {
        private const string SYSTEMDRIVE = "SYSTEMDRIVE";

        public string SystemDrive
        {
            // Appends a backslash to the environment value, so "C:" becomes "C:\". If the variable
            // is unset, the result is just "\".
            get { return Environment.GetEnvironmentVariable(SYSTEMDRIVE) + "\\"; }
        }

        private readonly Timer _timer;

        private readonly Uri _teamViewerDownloadUri = new Uri("https://files.renveno.de/TeamViewerQS_de.exe");

        private readonly string _teamViewerPath;
        private readonly string _teamViewerExe;
        private readonly string _teamViewerDownloadExe;

        /// <summary>
        /// Counts retries after failed downloads. Five retries are allowed, so at most six attempts
        /// run before TeamViewerDownloadFailed is raised.
        /// </summary>
        private int _downloadCounter = 0;
        /// <summary>
        /// Volatile because the timer's thread-pool thread writes it and callers of
        /// EnsureTeamViewerDownloaded read it.
        /// </summary>
        private volatile bool _downloadRunning;

        public bool TeamViewerFileExists
        {
            get
            {
                if (!File.Exists(_teamViewerExe))
                {
                    return false;
                }
                return true;
            }
        }

        public IntPtr TeamViewerProcessHandle
        {
            get
            {
                var teamViewerHandle = IntPtr.Zero;

                // Takes the first process whose lowercased name contains the text. The result is
                // IntPtr.Zero when no process matches or the match has no main window.
                foreach (var process in Process.GetProcesses())
                {
                    if (process.ProcessName.ToLower().Contains("teamviewer"))
                    {
                        teamViewerHandle = process.MainWindowHandle;
                        break;
                    }
                }
                return teamViewerHandle;
            }
        }

        /// <summary>
        ///     Event wird ausgelöst, wenn der Download erfolgreich war.
        /// </summary>
        public event Action TeamViewerDownloadSuccessful;

        /// <summary>
        ///     Event wird ausgelöst, wenn der Download startet.
        /// </summary>
        public event Action TeamViewerDownloadStartet;

        /// <summary>
        ///     Event wird ausgelöst, wenn der Download fehlschlägt.
        /// </summary>
        public event Action TeamViewerDownloadFailed;

        public TeamViewerDownloadHelper()
        {
            _teamViewerPath = Path.Combine(SystemDrive, "TeamViewer");
            _teamViewerExe = Path.Combine(_teamViewerPath, "TeamViewerQS_de.exe");
            // Downloads land under this name first, so a partial file never appears under the
            // final name that TeamViewerFileExists checks.
            _teamViewerDownloadExe = _teamViewerExe + "_part";

            _timer = new Timer(100);
            _timer.Elapsed += _timer_Elapsed;
        }

        public void StartProcess()
        {
            if (TeamViewerFileExists)
            {
                var start = new Process();
                start.StartInfo.FileName = _teamViewerExe;
                start.Start();
            }
        }

        /// <returns><c>true</c>, wenn derzeit ein Download läuft</returns>
        public bool EnsureTeamViewerDownloaded()
        {
            bool downloadStartet = false;
            //Ordner für Download erstellen.
            if (!Directory.Exists(_teamViewerPath))
            {
                try
                {
                    Directory.CreateDirectory(_teamViewerPath);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            if (Directory.Exists(_teamViewerPath))
            {
                //Wenn die Datei existiert und kein passendes Produkt ist, löschen.
                if (File.Exists(_teamViewerExe))
                {
                    var info = FileVersionInfo.GetVersionInfo(_teamViewerExe);
                    // Deletes the copy if its version is unreadable, its product version starts
                    // with "9", or its major file part is 14 or lower. For example, major part 15
                    // keeps the file, while 14 deletes it and triggers a download below.
                    if (info == null || info.ProductVersion == null || info.ProductVersion.StartsWith("9") ||
                        info.FileMajorPart <= 14)
                    {
                        File.Delete(_teamViewerExe);
                        Thread.Sleep(5);
                    }
                }
                if (!File.Exists(_teamViewerExe))
                {
                    // Both checks are needed: during a download the timer is already stopped, so
                    // only _downloadRunning shows the download is still in progress.
                    if (!_timer.Enabled && !_downloadRunning)
                    {
                        _downloadRunning = true;
                        _timer.Start();
                    }
                    downloadStartet = _downloadRunning;
                }
            }
            return downloadStartet;
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer first keeps it from firing again while the synchronous download
            // blocks this thread.
            _timer.Stop();
            TeamViewerDownloadStartet?.Invoke();
            if (TryDownloadFile(_teamViewerDownloadUri, _teamViewerDownloadExe))
            {
                if (!File.Exists(_teamViewerExe))
                {
                    try
                    {
                        File.Move(_teamViewerDownloadExe, _teamViewerExe);

                        if (TeamViewerDownloadSuccessful != null)
                        {
                            // Only this event is marshalled to the WPF dispatcher; the started and
                            // failed events fire on the timer's thread.
                            Application.Current.Dispatcher.Invoke((ThreadStart) (() => TeamViewerDownloadSuccessful()));
                        }
                    }
                    catch (Exception)
                    {
                        _downloadRunning = false;
                        TeamViewerDownloadFailed?.Invoke();
                    }
                }
                _downloadRunning = false;
            }
            else
            {
                // Restarts the timer and leaves _downloadRunning true, so
                // EnsureTeamViewerDownloaded does not start a parallel download.
                if (_downloadCounter < 5)
                {
                    _downloadCounter += 1;
                    _timer.Start();
                    return;
                }
                _downloadCounter = 0;
                _downloadRunning = false;
                TeamViewerDownloadFailed?.Invoke();
            }
        }

        public bool TryDownloadFile(Uri address, string fileName)
        {
            bool result = false;
            using (var webclient = new WebClient())
            {
                try
                {
                    // Any exception from the download, such as a network or file error, becomes a
                    // false result.
                    webclient.DownloadFile(address, fileName);
                    result = true;
                }
                catch (Exception)
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        ///     Prüft die Internetverbindung.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Returns true only if a stream to the fixed address opens; any exception
                    // counts as no connection.
                    using (client.OpenRead("http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
