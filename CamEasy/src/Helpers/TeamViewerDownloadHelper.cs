/*
 * Downloads the remote-support executable into a TeamViewer folder on the system drive and starts
 * it. EnsureTeamViewerDownloaded shows a loading overlay, deletes an outdated copy and, if the
 * executable is missing, starts a 100 ms timer. On the timer thread, _timer_Elapsed downloads into
 * a "_part" file, renames it to the final name, retries failed downloads, and raises the started,
 * successful or failed events. StartProcess launches the executable, and the overlay is closed
 * when that process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows;
using CamEasy.ViewModels;
using pelriRel;

namespace CamEasy.Helpers
{
    public class TeamViewerDownloadHelper
    {
        private readonly System.Timers.Timer _timer;
        private readonly Uri _teamViewerDownloadUri = new Uri("https://files.vendor.example/TeamViewerQS_de.exe");
        private readonly string _teamViewerPath;
        private readonly string _teamViewerExe;
        private readonly string _teamViewerDownloadExe;
        private int _downloadCounter;
        /// <summary>
        /// Volatile because the caller's thread sets it to start a download while the timer thread
        /// clears it when the download finishes or gives up.
        /// </summary>
        private volatile bool _downloadRunning;
        /// <summary>
        /// One instance is shared: EnsureTeamViewerDownloaded shows it as the overlay and
        /// Process_Exited closes it.
        /// </summary>
        private LoadingAnimationViewModel _viewModel = new LoadingAnimationViewModel();
        private const string SYSTEMDRIVE = "SYSTEMDRIVE";
        /// <summary>
        /// For example, a SYSTEMDRIVE value of "C:" gives "C:\", so the folder becomes
        /// "C:\TeamViewer".
        /// </summary>
        public string SystemDrive { get { return Environment.GetEnvironmentVariable(SYSTEMDRIVE) + "\\"; } }

        public bool TeamViewerFileExists
        {
            get { return File.Exists(_teamViewerExe) ? true : false; }
        }

        public IntPtr TeamViewerProcessHandle
        {
            get
            {
                // Stays IntPtr.Zero if no process name contains the text; a matching process
                // without a main window also yields zero.
                var hwnd = IntPtr.Zero;
                foreach (var p in Process.GetProcesses())
                {
                    if (p.ProcessName.ToLower().Contains("teamviewer"))
                    {
                        hwnd = p.MainWindowHandle;
                        break;
                    }
                }
                return hwnd;
            }
        }

        public event Action TeamViewerDownloadSuccessful;
        public event Action TeamViewerDownloadStartet;
        public event Action TeamViewerDownloadFailed;

        /// <summary>
        /// Returns true as soon as the response stream opens, without reading it; any exception,
        /// including a timeout, means false.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient()) // We use this client in order to ...
                using (client.OpenRead("http://www.google.com")) // ... Download Google’s Home page.
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public TeamViewerDownloadHelper()
        {
            _teamViewerPath = Path.Combine(SystemDrive, "TeamViewer");
            _teamViewerExe = Path.Combine(_teamViewerPath, "TeamViewerQS_de.exe");
            // Downloads land in this "_part" file first, so TeamViewerFileExists only sees a file
            // after it has been completely downloaded and renamed.
            _teamViewerDownloadExe = _teamViewerExe + "_part";
            _timer = new System.Timers.Timer(100);
            _timer.Elapsed += _timer_Elapsed;
        }


        public void StartProcess()
        {
            // Does nothing while the executable is missing, so callers wait for
            // TeamViewerDownloadSuccessful first.
            if (TeamViewerFileExists)
            {
                var teamViewerProcess = new Process
                {
                    StartInfo = { FileName = _teamViewerExe },
                    EnableRaisingEvents = true
                };

                // The Exited handler only fires because EnableRaisingEvents is set above.
                teamViewerProcess.Exited += Process_Exited;
                teamViewerProcess.Start();
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.Close();
            }
        }

        public bool EnsureTeamViewerDownloaded()
        {

            _viewModel.DisplayName = App.GetResourceString("s2600");
            _viewModel.ShowAlternativenText = true;

            // The overlay is shown before any check, even when nothing needs downloading.
            Global.Overlay.ShowGlobalOverlay(_viewModel);

            bool retVal = false;
            // A failed folder creation is ignored; the check below then returns false.
            if (!Directory.Exists(_teamViewerPath))
            {
                try
                {
                    Directory.CreateDirectory(_teamViewerPath);
                }
                catch (Exception)
                {
                }
            }

            if (Directory.Exists(_teamViewerPath))
            {
                // Vielleicht hat es die Datei schon, aber ist veraltet? Dann löschen
                if (File.Exists(_teamViewerExe))
                {

                    var ver = FileVersionInfo.GetVersionInfo(_teamViewerExe);

                    // Wir laden zu alte Versionen neu downloaden
                    if (ver == null || ver.ProductVersion == null || ver.ProductVersion.StartsWith("9"))
                    {
                        File.Delete(_teamViewerExe);
                        Thread.Sleep(5);
                    }
                }

                // exe noch nicht da, dann verzögert runterladen
                if (!File.Exists(_teamViewerExe) && !_timer.Enabled && !_downloadRunning)
                {
                    _downloadRunning = true;
                    _timer.Start();
                }
                // True means a download was scheduled or is still running; false means the
                // executable is present or the folder is unavailable.
                retVal = _downloadRunning;
            }
            return retVal;
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            // Stopping first keeps the timer from firing again during a slow download; retries
            // restart it explicitly.
            _timer.Stop();

            if (TeamViewerDownloadStartet != null)
            {
                TeamViewerDownloadStartet();
            }

            if (TryDownloadFile(_teamViewerDownloadUri, _teamViewerDownloadExe))
            {
                // Umbennenen
                if (!File.Exists(_teamViewerExe))
                {
                    try
                    {
                        File.Move(_teamViewerDownloadExe, _teamViewerExe);

                        if (TeamViewerDownloadSuccessful != null)
                        {
                            // Only the success event is marshalled to the UI thread; the started
                            // and failed events run on the timer thread.
                            Application.Current.Dispatcher.Invoke(new ThreadStart(() => TeamViewerDownloadSuccessful()));
                        }

                    }
                    catch (Exception)
                    {
                        _downloadRunning = false;
                        if (TeamViewerDownloadFailed != null)
                        {
                            TeamViewerDownloadFailed();
                        }
                    }
                }
                _downloadRunning = false;
            }
            else // Versuch es noch einmal nach 5 Versuchen sag ok
            {
                // The counter goes from 0 to 5 across the retries, so there are six attempts in
                // all, each at least 100 ms after the previous failure; then it resets to 0 and
                // the failure is reported.
                if (_downloadCounter < 5)
                {
                    _downloadCounter++;
                    _timer.Start();
                    return;
                }
                _downloadCounter = 0;
                _downloadRunning = false;
                if (TeamViewerDownloadFailed != null)
                {
                    TeamViewerDownloadFailed();
                }
            }
        }

        /// <summary>
        /// Any exception from the download yields false rather than being thrown.
        /// </summary>
        public bool TryDownloadFile(Uri address, string fileName)
        {
            bool result = false;
            using (WebClient myWebClient = new WebClient())
            {
                try
                {
                    myWebClient.DownloadFile(address, fileName);
                    result = true;
                }
                catch (Exception)
                {
                }
            }
            return result;
        }
    }

}
