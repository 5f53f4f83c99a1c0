/*
 * Keeps an executable downloaded into a folder on the system drive. EnsureTeamViewerDownloaded
 * creates the folder and, if the file is missing, arms a one-minute timer. When the timer fires,
 * the file is downloaded under a "_part" name, renamed to its final name, and then
 * TeamViewerDownloadSuccessful is raised on the WPF dispatcher. A failed download or rename
 * restarts the timer, so attempts repeat every minute until the final file exists.
 */
using System;
using System.IO;
using System.Net;
using System.Timers;

namespace kshellLib.Helpers
{
    public class TeamViewerDownloadHelper
    {
        #region Felder
        private readonly Timer _timer;
        private readonly Uri _teamViewerDownloadUri = new Uri("https://www.renveno.example/images/TeamViewerQS_de.exe");
        private readonly string _teamViewerPath;
        private readonly string _teamViewerExe;
        /// <summary>
        /// The download goes to this name first, so the final name appears only once a complete
        /// download has been renamed; the existence of _teamViewerExe is the only "done" check.
        /// </summary>
        private readonly string _teamViewerDownloadExe; 
        /// <summary>
        /// Volatile because it is written on the timer's thread-pool thread and read by whatever
        /// thread calls EnsureTeamViewerDownloaded.
        /// </summary>
        private volatile bool _downloadRunning;
        #endregion
        #region Events
        public event Action TeamViewerDownloadSuccessful;
        #endregion
        #region Konstruktoren
        public TeamViewerDownloadHelper()
        {
            _teamViewerPath = Path.Combine(EnvironmentVariableHelper.SystemDrive, "TeamViewer");
            _teamViewerExe = Path.Combine(_teamViewerPath, "TeamViewerQS_de.exe");
            _teamViewerDownloadExe = _teamViewerExe + "_part";
            // System.Timers.Timer fires on a thread-pool thread; with 60000 ms the first attempt
            // comes one minute after EnsureTeamViewerDownloaded, not at once.
            _timer = new Timer(60 * 1000);
            _timer.Elapsed += _timer_Elapsed; 
        }
        #endregion
        #region Methoden
        public void EnsureTeamViewerDownloaded()
        {
            //Verzeichnis existiert noch nicht
            if (!Directory.Exists(_teamViewerPath))
            {
                try
                {
                    Directory.CreateDirectory(_teamViewerPath);
                }
                catch (Exception) { }
            }

            //Versuch des Downloads!
            if (Directory.Exists(_teamViewerPath) && !File.Exists(_teamViewerExe) && !_timer.Enabled && !_downloadRunning)
            {
                _timer.Start();
            }

        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so no second Elapsed overlaps a slow download; it is restarted only on
            // failure, so each retry starts a minute after the previous attempt ended.
            _timer.Stop();
            _downloadRunning = true;

            //Bei erfolgreichem Download wird die heruntergeladene Datei umbenannt
            if (TryDownloadFile(_teamViewerDownloadUri, _teamViewerDownloadExe))
            {
                // If the final file appeared meanwhile, the downloaded part file is left as it is
                // and no event is raised.
                if (!File.Exists(_teamViewerExe))
                {
                    try
                    {
                        File.Move(_teamViewerDownloadExe, _teamViewerExe);
                        //Event für erfolgreichen Download
                        if (TeamViewerDownloadSuccessful != null)
                        {
                            // Needs a running WPF Application; Invoke blocks this timer thread
                            // until the handlers have run on the UI thread.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                TeamViewerDownloadSuccessful.Invoke();

                            });
                        }
                    }
                    catch (Exception )
                    {
                        //Umbenennen fehlgeschlagen, erneuter Versuch
                        if (!File.Exists(_teamViewerExe))
                        {
                            // A failed rename leads to a full new download on the next tick, not
                            // just another rename.
                            _timer.Start();
                        }
                    }
                }
            }
            else
            {
                _timer.Start();
            }
            _downloadRunning = false;
        }

        /// <summary>
        /// Versucht eine Datei herunterzuladen
        /// </summary>
        /// <param name="address"></param>
        /// <param name="fileName"></param>
        public bool TryDownloadFile(Uri address, string fileName)
        {
            // Every exception from the download becomes false, so callers see no reason for the
            // failure.
            bool downloadSuccessful = false;
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFile(address, fileName);
                    downloadSuccessful = true;
                }
                catch (Exception)
                {

                }
            }
            return downloadSuccessful;
        }
        #endregion
    }
}
