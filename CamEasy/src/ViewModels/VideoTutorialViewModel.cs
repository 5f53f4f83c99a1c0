/*
 * Drives a tutorial video screen. It builds a list of tutorial entries from a list file in the
 * tutorial folder, which is refreshed from a server when the constructor is told a network is
 * present. It downloads a chosen entry asynchronously and shows the progress on the entry itself,
 * and it controls a view-supplied MediaElement for play, pause, fast-forward, frame stepping and
 * slider seeking. The MediaElement is known only after the view calls MediaElementLoaded or
 * MediaElementChanged; its MediaOpened event then sets the slider range, and a timer copies the
 * play position into ProgressValue while playing. CurrentDownload is shared by the download
 * handlers and the SelectedVideo setter.
 */
using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using AudioSwitcher.AudioApi.CoreAudio;
using CamEasy.Helpers;
using CamEasy.Views;
using Caliburn.Micro;
using Action = System.Action;
using Newtonsoft.Json;

namespace CamEasy.ViewModels
{
    /// <summary>
    /// Besides playback it changes the default playback device volume: the constructor sets it to
    /// 50 and Zurueck puts back the value read at construction.
    /// </summary>
    public class VideoTutorialViewModel : Screen, IDisposable
    {
        /// <summary>
        /// Polls the play position every 700 ms; Play starts it and Pause stops it, so the slider
        /// only follows the video while it plays.
        /// </summary>
        private readonly DispatcherTimer _dtProgress = new DispatcherTimer();
        /// <summary>
        /// Fast-forward factor applied to the MediaElement; SpuleVor cycles it 1, 2, 4, 8 and back
        /// to 1, and Play resets it to 1.
        /// </summary>
        private int _speedRatio = 1;
        private double _progressMin;
        private double _progressMax;
        private double _progressValue;
        private MediaElement _mediaElement;
        /// <summary>
        /// Set once MediaOpened has supplied the duration; until then slider dragging is ignored
        /// because ProgressMax would not be known.
        /// </summary>
        private bool _mediaOpened;
        private bool _isPlaying;
        private bool _isEnabled;
        private ObservableCollection<TutorialInfo> _videos = new ObservableCollection<TutorialInfo>();
        private TutorialInfo _selectedVideo;
        private string _selectedPlayableVideo;
        /// <summary>
        /// Highlight for whichever of the Play and Pause buttons matches the current state; the
        /// other button gets _background_NotActive.
        /// </summary>
        private SolidColorBrush _background_Active = (System.Windows.Media.SolidColorBrush) App.Current.Resources["Brush_Selected"];
        private SolidColorBrush _background_NotActive = (System.Windows.Media.SolidColorBrush)App.Current.Resources["Brush_Renveno"];
        private SolidColorBrush _background_Play;
        private SolidColorBrush _background_Pause;
        private AudioSwitcher.AudioApi.CoreAudio.CoreAudioController _audioSwitcher;
        /// <summary>
        /// Device volume read in the constructor before it is forced to 50, so that Zurueck can
        /// restore it.
        /// </summary>
        private double _defaultVolume;

        /// <summary>
        /// Replaced by a new WebClient on each download, so StopDownload always acts on the client
        /// of the most recent download.
        /// </summary>
        public WebClient Client1
        {
            get
            {
                return _client1;
            }
            set
            {
                if (_client1 != value)
                {
                    _client1 = value;
                    NotifyOfPropertyChange(() => Client1);
                }
            }
        }


        /// <summary>
        /// Entry being downloaded, or null when no download runs; the progress and completion
        /// handlers write into it.
        /// </summary>
        private TutorialInfo _currentDownload;
        private WebClient _client1 = new WebClient();

        public TutorialInfo CurrentDownload
        {
            get
            {
                return _currentDownload;
            }
            private set
            {
                if (_currentDownload != value)
                {
                    _currentDownload = value;
                    NotifyOfPropertyChange(() => CurrentDownload);
                }
            }
        }
        public ObservableCollection<TutorialInfo> Videos
        {
            get { return _videos; }
            set
            {
                if (_videos != value)
                {
                    _videos = value;
                    NotifyOfPropertyChange(() => Videos);
                }
            }
        }

        /// <summary>
        /// Setting a local entry points SelectedPlayableVideo at its file and pauses. Setting a
        /// remote entry clears the playable path; it also enables its download, unless that entry
        /// is the one being downloaded, whose CanDownload stays false. Setting null leaves
        /// SelectedPlayableVideo unchanged.
        /// </summary>
        public TutorialInfo SelectedVideo
        {
            get { return _selectedVideo; }
            set
            {
                if (_selectedVideo != value)
                {
                    _selectedVideo = value;

                    if (_selectedVideo != null)
                    {
                        if (_selectedVideo.IsLocal)
                        {
                            SelectedPlayableVideo = Path.Combine(Global.Paths.GetTutorialFolder(),
                                _selectedVideo.Name);
                            Pause();
                        }
                        else if (_selectedVideo != CurrentDownload)
                        {
                            SelectedPlayableVideo = null;
                            _selectedVideo.CanDownload = true;
                        }
                        else
                        {
                            SelectedPlayableVideo = null;
                        }
                    }

                    NotifyOfPropertyChange(() => SelectedVideo);
                }
            }
        }

        public SolidColorBrush Background_Play
        {
            get { return _background_Play; }
            set
            {
                if (_background_Play != value)
                {
                    _background_Play = value;
                    NotifyOfPropertyChange(() => Background_Play);
                }

            }
        }

        public SolidColorBrush Background_Pause
        {
            get { return _background_Pause; }
            set
            {
                if (_background_Pause != value)
                {
                    _background_Pause = value;
                    NotifyOfPropertyChange(() => Background_Pause);
                }

            }
        }

        public int SpeedRatio
        {
            get { return _speedRatio; }
            set
            {
                if (value != _speedRatio)
                {
                    _speedRatio = value;
                    NotifyOfPropertyChange(() => SpeedRatio);
                }
            }
        }

        /// <summary>
        /// Any change of source also resets the slider to 0, stops the element and sets the
        /// element's own volume to full, which is separate from the device volume.
        /// </summary>
        public string SelectedPlayableVideo
        {
            get { return _selectedPlayableVideo; }
            set
            {
                if (_selectedPlayableVideo != value)
                {
                    _selectedPlayableVideo = value;
                    NotifyOfPropertyChange(() => SelectedPlayableVideo);
                    // Beim Wechsel des Videos, Progress auf Anfang setzen
                    ProgressValue = 0;
                    if (_mediaElement != null)
                    {
                        _mediaElement.Stop();
                        _mediaElement.Volume = 1;
                    }
                }
            }
        }

        public double ProgressMin
        {
            get { return _progressMin; }
            set
            {
                if (value == _progressMin) return;
                _progressMin = value;
                NotifyOfPropertyChange(() => ProgressMin);
            }
        }

        public double ProgressMax
        {
            get { return _progressMax; }
            set
            {
                if (value == _progressMax) return;
                _progressMax = value;
                NotifyOfPropertyChange(() => ProgressMax);
            }
        }

        /// <summary>
        /// Position in milliseconds, the same unit as ProgressMax and as the MediaElement position
        /// it is copied to and from.
        /// </summary>
        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                if (value == _progressValue) return;
                _progressValue = value;
                NotifyOfPropertyChange(() => ProgressValue);
            }
        }

        /// <summary>
        /// The title comes from a resource string, and any assignment is ignored.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return pelriRel.App.GetResourceString("s133");
            }
            set { } // Damit Caliburn das Databinden muss
        }

        /// <summary>
        /// Changed only by Play and Pause.
        /// </summary>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            private set
            {
                if (value == _isPlaying) return;
                _isPlaying = value;
                NotifyOfPropertyChange(() => IsPlaying);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyOfPropertyChange(() => IsEnabled);
                }
            }
        }

        /// <summary>
        /// With hasWlan false nothing is loaded and Videos stays empty; LoadVideosOffline is the
        /// public way to fill it from local files only. The volume call is not awaited.
        /// </summary>
        public VideoTutorialViewModel(bool hasWlan)
        {
            _audioSwitcher = new AudioSwitcher.AudioApi.CoreAudio.CoreAudioController();
            _defaultVolume = _audioSwitcher.DefaultPlaybackDevice.Volume;
            _audioSwitcher.DefaultPlaybackDevice.SetVolumeAsync(50);
            _dtProgress.Interval = TimeSpan.FromMilliseconds(700);
            _dtProgress.Tick += _dtProgress_Tick;
            Background_Play = _background_NotActive;
            Background_Pause = _background_NotActive;
            if (hasWlan)
            {
                LoadVideos();
            }
        }

        /// <summary>
        /// Refuses to start while CurrentDownload is set, so at most one download runs through this
        /// entry point.
        /// </summary>
        public void DownloadAktuellesElement()
        {
            if (CurrentDownload != null)
            {
                CamEasyMessageBox.Show("Ein anderer Download läuft bereits",pelriRel.App.GetResourceString("s314"), CMessageBoxButton.OK);
                return;
            }
            DownloadTutorial();
        }

        /// <summary>
        /// Expects SelectedVideo to be set. Disabling CanDownload first stops the same entry from
        /// being started again. The handlers are attached before the download starts so that no
        /// progress event is missed. The catch only sees exceptions thrown while starting; failures
        /// during transfer arrive in Client_DownloadFileCompleted through e.Error.
        /// </summary>
        private void DownloadTutorial()
        {
            CurrentDownload = SelectedVideo;
            CurrentDownload.CanDownload = false;
            var downloadpath = Path.Combine(Global.Paths.GetTutorialFolder(), SelectedVideo.Name);
            var uri = new Uri("http://files.example/updates/easy/tutorials/" + SelectedVideo.Name);
            Client1 = new WebClient();
            try
            {
                Client1.DownloadFileCompleted += Client_DownloadFileCompleted;
                Client1.DownloadProgressChanged += Client_DownloadProgressChanged;
                Client1.DownloadFileAsync(uri, downloadpath);
            }
            catch (Exception e)
            {
                Client1.CancelAsync();
                CamEasyMessageBox.Show(e.Message, pelriRel.App.GetResourceString("s1563"), CMessageBoxButton.OK);
                return;
            }
        }

        /// <summary>
        /// A cancelled WebClient still raises DownloadFileCompleted with Cancelled set, so the
        /// completion handler deletes the partial file and re-enables the entry.
        /// </summary>
        public void StopDownload()
        {
            Client1.CancelAsync();
            Client1.Dispose();
        }

        /// <summary>
        /// On success the entry becomes local and playable, and CurrentDownload is cleared before
        /// the message box so that a new download may begin. On cancel or error the file written so
        /// far is removed and the entry returns to a downloadable state.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                CurrentDownload.IsLocal = true;
                CurrentDownload.ShowProgressbar = false;
                CurrentDownload.Status = "";
                SelectedPlayableVideo = Path.Combine(Global.Paths.GetTutorialFolder(), CurrentDownload.Name);
                CurrentDownload = null;
                CamEasyMessageBox.Show("Download abgeschlossen",pelriRel.App.GetResourceString("s259"), CMessageBoxButton.OK);

            }
            else
            {
                // Wurde der Download abgebrochen, lösche das Video wieder.
                File.Delete(Path.Combine(Global.Paths.GetTutorialFolder(), CurrentDownload.Name));
                CurrentDownload.ShowProgressbar = false;
                CurrentDownload.CanDownload = true;
                CurrentDownload = null;
            }
        }

        /// <summary>
        /// Example: 2,500,000 of 10,000,000 bytes received gives Status "25 %".
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            CurrentDownload.DownloadedValue = e.BytesReceived;
            CurrentDownload.MaxDownloadedValue = e.TotalBytesToReceive;
            CurrentDownload.Status = e.ProgressPercentage + " %";
            CurrentDownload.ShowProgressbar = true;
        }

        /// <summary>
        /// Creates the folder and an empty list file when missing, so a first run simply adds
        /// nothing. Only names that pass IsFileInTutorialFolder and exist on disk are added, all as
        /// local. Entries are appended to Videos without clearing it.
        /// </summary>
        public void LoadVideosOffline()
        {
            if (!Directory.Exists(Global.Paths.GetTutorialFolder()))
                Directory.CreateDirectory(Global.Paths.GetTutorialFolder());
            if (!File.Exists(Path.Combine(Global.Paths.GetTutorialFolder(), "TutorialList.txt")))
            {
                using (File.Create(Path.Combine(Global.Paths.GetTutorialFolder(), "TutorialList.txt")))
                {
                }
            }
            var videoNames = File.ReadAllLines(Path.Combine(Global.Paths.GetTutorialFolder(), "TutorialList.txt"));
            foreach (var videoName in videoNames)
            {
                if (!IsFileInTutorialFolder(videoName))
                    continue;
                var isLocal = new FileInfo(Path.Combine(Global.Paths.GetTutorialFolder(), videoName)).Exists;
                if (isLocal)
                {
                    Videos.Add(new TutorialInfo(videoName, true));
                }
            }
        }

        /// <summary>
        /// The server copy of the list overwrites the local one when it can be fetched; otherwise
        /// the previous local copy is used, and with no copy at all the method returns without
        /// adding entries. Each valid name becomes an entry, and is local only if its file exists
        /// and its size matches the server's.
        /// </summary>
        public void LoadVideos()
        {

            if (!Directory.Exists(Global.Paths.GetTutorialFolder()))
                Directory.CreateDirectory(Global.Paths.GetTutorialFolder());

            var tutorialFile = Path.Combine(Global.Paths.GetTutorialFolder(), "TutorialList.txt");
            var downloadpath = "http://files.example/updates/easy/tutorials/TutorialList.txt";
            using (var Client = new WebClient())
            {
                try
                {
                    // Download failures are only logged, so an offline start falls back to the
                    // last list file.
                    Client.DownloadFile(downloadpath, tutorialFile);
                }
                catch (Exception e)
                {
                    // File not found on Server - Continue with local file
                    Console.WriteLine(e.Message);
                }
            }

            if (!File.Exists(tutorialFile))
                return;
            var videoNames = File.ReadAllLines(tutorialFile);
            foreach (var videoName in videoNames)
            {
                if (!IsFileInTutorialFolder(videoName))
                    continue;
                var isLocal = false;
                var myFile = new FileInfo(Path.Combine(Global.Paths.GetTutorialFolder(), videoName));
                if (myFile.Exists)
                {
                    isLocal = true;
                    using (var Client = new WebClient())
                    {
                        try
                        {
                            // Only the response headers are used; the stream is closed without
                            // reading the body.
                            using (Client.OpenRead("http://files.example/updates/easy/tutorials/" + videoName))
                            {
                                // If the header is absent the indexer gives null, Convert.ToInt64
                                // turns that into 0, and any non-empty local file is then treated
                                // as not local.
                                Int64 bytes_total = Convert.ToInt64(Client.ResponseHeaders["Content-Length"]);
                                // A size mismatch marks the file as not local, so it is offered
                                // for download again and replaced. If the request fails, isLocal
                                // stays true and the existing file is used.
                                if (myFile.Length != bytes_total)
                                    isLocal = false;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }

                Videos.Add(new TutorialInfo(videoName, isLocal));
            }
        }

        /// <summary>
        /// Rejects blank names and names with characters not allowed in a file name, then resolves
        /// the combined path and requires its parent to be the tutorial folder, ignoring case.
        /// Example: "intro.mp4" resolves inside the folder and passes; ".." has no invalid
        /// characters but resolves to the folder's parent, so it fails.
        /// </summary>
        private static bool IsFileInTutorialFolder(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            var folder = Path.GetFullPath(Global.Paths.GetTutorialFolder())
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var parent = Path.GetDirectoryName(Path.GetFullPath(Path.Combine(folder, name)));
            return parent != null && string.Equals(
                parent.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                folder, StringComparison.OrdinalIgnoreCase);
        }

        private void _dtProgress_Tick(object sender, EventArgs e)
        {
            ProgressValue = _mediaElement.Position.TotalMilliseconds;
        }

        /// <summary>
        /// Returning to the screen resets fast-forward on the element.
        /// </summary>
        protected override void OnActivate()
        {
            if (_mediaElement != null) _mediaElement.SpeedRatio = 1;
            base.OnActivate();
        }


        /// <summary>
        /// Does the same as MediaElementLoaded; each call attaches the MediaOpened handler again.
        /// ScrubbingEnabled makes the element show the frame at a new Position even while paused,
        /// which frame stepping and seeking rely on.
        /// </summary>
        public void MediaElementChanged(MediaElement mediaElement)
        {
            _mediaElement = mediaElement ?? throw new ArgumentNullException("mediaElement");
            _mediaElement.MediaOpened += _mediaElement_MediaOpened;
            _mediaElement.ScrubbingEnabled = true;
        }

        public void MediaElementLoaded(MediaElement mediaElement)
        {
            _mediaElement = mediaElement ?? throw new ArgumentNullException("mediaElement");
            _mediaElement.MediaOpened += _mediaElement_MediaOpened;
            _mediaElement.ScrubbingEnabled = true;
        }

        /// <summary>
        /// Close releases the media; SelectedPlayableVideo keeps its value.
        /// </summary>
        public void MediaElementUnloaded()
        {
            Pause();
            _mediaElement.Close();
        }

        // Wird ausgeführt wenn ein Video das erste mal gestartet wird,
        // um die Dauer des Videos für den Slider herauszufinden
        private void _mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            ProgressMin = 0;

            // Hier ist es nicht wichtig,
            // ob das Video online oder offline ist.
            // In beiden Fällen wird die Länge des Videos abgefragt
            if (_mediaElement.NaturalDuration.HasTimeSpan)
            {
                // Kept in milliseconds to match the values the timer writes into ProgressValue.
                ProgressMax = _mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
            }

            // Enables ProgressMouseMove from now on.
            _mediaOpened = true;
        }

        /// <summary>
        /// Any SpeedRatio outside 1, 2, 4 and 8, which only the public setter can produce, is left
        /// as it is and applied unchanged.
        /// </summary>
        public void SpuleVor()
        {
            switch (SpeedRatio)
            {
                case 1:
                    SpeedRatio = 2;
                    break;
                case 2:
                    SpeedRatio = 4;
                    break;
                case 4:
                    SpeedRatio = 8;
                    break;
                case 8:
                    SpeedRatio = 1;
                    break;
                default:
                    break;
            }

            _mediaElement.SpeedRatio = SpeedRatio;
        }

        /// <summary>
        /// Always starts at normal speed, so fast-forward is cancelled by Play.
        /// </summary>
        public void Play()
        {
            _mediaElement.SpeedRatio = SpeedRatio = 1;
            _mediaElement?.Play();
            IsPlaying = true;
            _dtProgress.Start();
            Background_Play = _background_Active;
            Background_Pause = _background_NotActive;
        }

        /// <summary>
        /// Stopping the timer keeps it from overwriting ProgressValue while the user seeks or
        /// steps.
        /// </summary>
        public void Pause()
        {
            _mediaElement?.Pause();
            IsPlaying = false;
            _dtProgress.Stop();
            Background_Pause = _background_Active;
            Background_Play = _background_NotActive;
        }

        /// <summary>
        /// Raises the system default output device by 5, not the MediaElement volume.
        /// </summary>
        public void VolumeUp()
        {
            _audioSwitcher.DefaultPlaybackDevice.SetVolumeAsync(_audioSwitcher.DefaultPlaybackDevice.Volume + 5);
        }

        public void VolumeDown()
        {
            _audioSwitcher.DefaultPlaybackDevice.SetVolumeAsync(_audioSwitcher.DefaultPlaybackDevice.Volume - 5);
        }

        /// <summary>
        /// Pausing first keeps the timer from overwriting the new value. Example: at 1,000 ms one
        /// step back sets the position to 950 ms.
        /// </summary>
        public void OneFrameBackward()
        {
            Pause();
            ProgressValue -= 50;
            if (_mediaElement != null)
                _mediaElement.Position = TimeSpan.FromMilliseconds(_progressValue);
        }

        public void OneFrameForward()
        {
            Pause();
            ProgressValue += 50;
            if (_mediaElement != null)
                _mediaElement.Position = TimeSpan.FromMilliseconds(_progressValue);
        }

        /// <summary>
        /// Maps the pointer's X position to a fraction of the bar width. Example: X 150 on a
        /// 300-wide bar with ProgressMax 60,000 gives 30,000 ms. Only ProgressValue moves here; the
        /// element seeks in ProgressMouseUp.
        /// </summary>
        public void ProgressMouseMove(ProgressBar pb, MouseEventArgs mea)
        {
            if (_mediaOpened == false) return;
            if (mea.LeftButton != MouseButtonState.Pressed) return;

            Pause();

            var pos = mea.GetPosition(pb);
            var ratio = (pos.X / pb.ActualWidth);
            ProgressValue = ProgressMax * ratio;
        }
        /// <summary>
        /// Raised by Zurueck just before the screen closes.
        /// </summary>
        public event Action Collapse;

        /// <summary>
        /// Restores the volume saved at construction before closing, so the forced level of 50 does
        /// not outlast the screen.
        /// </summary>
        public void Zurueck()
        {
            _audioSwitcher.DefaultPlaybackDevice.SetVolumeAsync(_defaultVolume);
            Collapse?.Invoke();
            TryClose();
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events coming even when the pointer leaves the bar
        /// during a drag.
        /// </summary>
        public void ProgressMouseDown(ProgressBar pb, MouseButtonEventArgs mbea)
        {
            pb.CaptureMouse();
        }

        /// <summary>
        /// Seeks the element to the value set while dragging.
        /// </summary>
        public void ProgressMouseUp(ProgressBar pb, MouseButtonEventArgs mbea)
        {
            pb.ReleaseMouseCapture();
            if (_mediaElement != null)
                _mediaElement.Position = TimeSpan.FromMilliseconds(_progressValue);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One tutorial list entry with bindable download state; Name is the file name in the tutorial
    /// folder.
    /// </summary>
    public class TutorialInfo : Screen
    {
        private string _name;
        private bool _isLocal;
        private double _downloadedValue;
        private double _maxDownloadedValue;
        private bool _showProgressbar;
        private string _status;
        private bool _canDownload;
        private string _anzeigeName;

        /// <summary>
        /// isVorhanden means the file is present, so CanDownload starts as its opposite. Every
        /// ".mp4" in the name is removed for the display name.
        /// </summary>
        public TutorialInfo(string name, bool isVorhanden)
        {
            _name = name;
            _isLocal = isVorhanden;
            _canDownload = !isVorhanden;
            _status = "";
            _anzeigeName = name.Replace(".mp4", "");
        }

        public string AnzeigeName
        {
            get { return _anzeigeName; }
            set
            {
                if (value != _anzeigeName)
                {
                    _anzeigeName = value;
                    NotifyOfPropertyChange(() => AnzeigeName);
                }
            }
        }

        public bool CanDownload
        {
            get { return _canDownload; }
            set
            {
                if (value != _canDownload)
                {
                    _canDownload = value;
                    NotifyOfPropertyChange(() => CanDownload);
                }
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                if (value != _status)
                {
                    _status = value;
                    NotifyOfPropertyChange(() => Status);
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    NotifyOfPropertyChange(() => Name);
                }
            }
        }

        public bool IsLocal
        {
            get { return _isLocal; }
            set
            {
                if (value != _isLocal)
                {
                    _isLocal = value;
                    NotifyOfPropertyChange(() => IsLocal);
                }
            }
        }

        /// <summary>
        /// Notifies on every set, since each progress event writes it.
        /// </summary>
        public double DownloadedValue
        {
            get { return _downloadedValue; }
            set
            {
                _downloadedValue = value;
                NotifyOfPropertyChange(() => DownloadedValue);
            }
        }

        public double MaxDownloadedValue
        {
            get { return _maxDownloadedValue; }
            set
            {
                _maxDownloadedValue = value;
                NotifyOfPropertyChange(() => MaxDownloadedValue);
            }
        }

        public bool ShowProgressbar
        {
            get { return _showProgressbar; }
            set
            {
                if (value != _showProgressbar)
                {
                    _showProgressbar = value;
                    NotifyOfPropertyChange(() => ShowProgressbar);
                }
            }
        }
    }
}
