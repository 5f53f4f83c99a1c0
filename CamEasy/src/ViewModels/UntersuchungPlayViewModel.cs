/*
 * Drives playback of a recorded inspection video through a WPF MediaElement that the view hands
 * over in MediaElementLoaded. ProgressValue is the one position, in milliseconds: setting it seeks
 * the element and re-selects the finding whose frame lies within 50 ms. Selecting a finding in
 * turn sets ProgressValue to FrameNr * 50. A 50 ms DispatcherTimer, started by Play and stopped by
 * Pause, copies the element's position back into ProgressValue so the bar follows playback. Mouse
 * scrubbing is only honoured after MediaOpened has read the video length into ProgressMax.
 */
using Caliburn.Micro;
using Action = System.Action;
using CamEasy.Untersuchung;
using pelriRel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace CamEasy.ViewModels
{
    public class VideoPosEintrag
    {
        public long FrameNr { get; set; }
        public decimal Stationierung { get; set; }
        public string DateiPfad { get; set; }
    }

    public class UntersuchungPlayViewModel : Screen, IDisposable
    {
        /// <summary>
        /// Ticks only while playing; Pause stops it, so a position set by frame steps or scrubbing
        /// is not pulled back to the element's position.
        /// </summary>
        private readonly DispatcherTimer _dtProgress = new DispatcherTimer();
        private readonly UntersuchungManager _untersuchungManager;
        /// <summary>
        /// Playback speed multiplier that SpuleVor cycles through 1, 2, 4 and 8; Play resets it to
        /// 1.
        /// </summary>
        private int _speedRatio = 1;
        private UntersuchungViewModel _untersuchungViewModel;
        
        private double _progressMin;
        private double _progressMax;
        private double _progressValue;
        private MediaElement _mediaElement;
        /// <summary>
        /// Becomes true once the video has opened; until then ProgressMax is 0 and dragging on the
        /// bar is ignored.
        /// </summary>
        private bool _mediaOpened;
        private bool _isPlaying;
        private bool _isEnabled;
        private bool _updatingFromTimer;

        private SolidColorBrush _background_Play;
        private SolidColorBrush _background_Pause;

        private FeststellungInfoViewModel _selectedFeststellung;

        public SolidColorBrush Background_Play
        {
            get
            { return _background_Play; }
            set { if (_background_Play != value)
                {
                    _background_Play = value;
                    NotifyOfPropertyChange(nameof(Background_Play));
                }
            }
        }
        public SolidColorBrush Background_Pause
        {
            get
            { return _background_Pause; }
            set
            {
                if (_background_Pause != value)
                {
                    _background_Pause = value;
                    NotifyOfPropertyChange(nameof(Background_Pause));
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
                    NotifyOfPropertyChange(nameof(SpeedRatio));
                }
            }
        }

        public FeststellungInfoViewModel SelectedFeststellung
        {
            get { return _selectedFeststellung; }
            // Picking a finding jumps the video to it through ChangeFeststellung; setting null
            // leaves the position where it is.
            set
            {
                if (_selectedFeststellung != value)
                {
                    _selectedFeststellung = value;
                    NotifyOfPropertyChange(nameof(SelectedFeststellung));
                    if (_selectedFeststellung != null)
                    {
                        ChangeFeststellung(_selectedFeststellung);
                    }
                }
            }
        }

        public UntersuchungViewModel UntersuchungViewModel
        {
            get { return _untersuchungViewModel; }
            set
            {
                if (_untersuchungViewModel != value)
                {
                    _untersuchungViewModel = value;
                    NotifyOfPropertyChange(nameof(UntersuchungViewModel));
                }
            }
        }

        public double ProgressMin
        {
            get { return _progressMin; }
            set
            {
                if (value == _progressMin)
                    return;
                _progressMin = value;
                NotifyOfPropertyChange(() => ProgressMin);
            }
        }

        public double ProgressMax
        {
            get { return _progressMax; }
            set
            {
                if (value == _progressMax)
                    return;
                _progressMax = value;
                NotifyOfPropertyChange(() => ProgressMax);
            }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            // The equality check ends the round trip with ChangeSelectedFeststellung: at 1020 ms a
            // finding with FrameNr 20 is selected, ChangeFeststellung writes 1000 here, and the
            // second pass finds that finding already selected, so nothing more is set.
            set
            {
                if (value == _progressValue)
                    return;
                _progressValue = value;
                NotifyOfPropertyChange(() => ProgressValue);
                // Before MediaElementLoaded has run, only the bound value changes and no seek
                // happens.
                if (_mediaElement != null && !_updatingFromTimer)
                {
                    _mediaElement.Position = TimeSpan.FromMilliseconds(_progressValue);
                }
                // section to set the Feststellung Button wich is between the ProgVal
                ChangeSelectedFeststellung();
            }
        }

        public override string DisplayName
        {
            get { return App.GetResourceString("s133", null); }
            // Assignments are discarded, so the title always comes from the resource string.
            set { }
        }

        /// <summary>
        /// Reloads the current inspection from the manager and registers MediaOpened again on the
        /// element already held, so the new video's length is read; MediaElementLoaded throws
        /// ArgumentNullException if the view has not yet supplied an element.
        /// </summary>
        internal void SetAktuelleKante()
        {
            UntersuchungViewModel = _untersuchungManager.GetUntersuchung();
            MediaElementLoaded(_mediaElement);
        }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            private set
            {
                if (value == _isPlaying)
                    return;
                _isPlaying = value;
                NotifyOfPropertyChange(nameof(IsPlaying));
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
                    NotifyOfPropertyChange(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// Highlight and normal brushes read from the application resources when the instance is
        /// created; Play and Pause swap them between Background_Play and Background_Pause.
        /// </summary>
        private SolidColorBrush _background_Active = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
        private SolidColorBrush _background_NotActive = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];

        public UntersuchungPlayViewModel(UntersuchungManager untersuchungManager)
        {
            _untersuchungManager = untersuchungManager;
            // The 50 ms tick equals the step that OneFrameForward, OneFrameBackward and FrameNr *
            // 50 use.
            _dtProgress.Interval = TimeSpan.FromMilliseconds(50);

            _dtProgress.Tick += _dtProgress_Tick;
            Background_Play = _background_NotActive;
            Background_Pause = _background_NotActive;
        }

        /// <summary>
        /// Selects the finding whose time FrameNr * 50 lies strictly within 50 ms of ProgressValue,
        /// e.g. at 1020 ms FrameNr 20 matches because 970 &lt; 1000 &lt; 1070. For a finding that
        /// does not match, the last finding is chosen at or past ProgressMax, and the first at 100
        /// ms or less. UntersuchungViewModel and its Feststellungen must be set. An empty list
        /// skips the loop, so First and Last are never called on it.
        /// </summary>
        private void ChangeSelectedFeststellung()
        {
            foreach (var feststellung in UntersuchungViewModel.Feststellungen)
            {
                if ((ProgressValue + 50 > feststellung.FrameNr * 50
                    && ProgressValue - 50 < feststellung.FrameNr * 50) && SelectedFeststellung != feststellung)
                {
                    SelectedFeststellung = feststellung;
                }
                else if (ProgressValue >= ProgressMax)
                {
                    SelectedFeststellung = UntersuchungViewModel.Feststellungen.Last();
                }
                else if (ProgressValue <= 100)
                {
                    SelectedFeststellung = UntersuchungViewModel.Feststellungen.First();
                }
            }
        }

        private void _dtProgress_Tick(object sender, EventArgs e)
        {
            // This goes through the ProgressValue setter without seeking the element, so only the
            // bar and the finding selection are refreshed.
            _updatingFromTimer = true;
            ProgressValue = _mediaElement.Position.TotalMilliseconds;
            _updatingFromTimer = false;
        }

        protected override void OnActivate()
        {
            if (_mediaElement != null)
            {
                // Only the element is reset to normal speed; the SpeedRatio property keeps its
                // value.
                _mediaElement.SpeedRatio = 1;
            }
            base.OnActivate();
        }

        public void MediaElementLoaded(MediaElement mediaElement)
        {
            // Every call adds a MediaOpened handler, and that handler removes itself after its
            // first run.
            _mediaElement = mediaElement ?? throw new ArgumentNullException(nameof(mediaElement));
            _mediaElement.MediaOpened += _mediaElement_MediaOpened;
            // Lets the element show the frame at a new position while paused, which frame steps
            // and dragging rely on.
            _mediaElement.ScrubbingEnabled = true;
        }

        public void MediaElementUnloaded()
        {
            Pause();
            _mediaElement.Close();
        }


        private void _mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            _mediaElement.MediaOpened -= _mediaElement_MediaOpened;
            ProgressMin = 0;
            // Without a known duration, ProgressMax keeps its previous value, but scrubbing is
            // still enabled.
            if (_mediaElement.NaturalDuration.HasTimeSpan)
            {
                ProgressMax = _mediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
            }
            _mediaOpened = true;
        }

        public event Action Collapse;

        /// <summary>
        /// Each call steps the speed 1 → 2 → 4 → 8 → 1 and applies it to the element; any other
        /// SpeedRatio value is left unchanged but still applied.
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
            }
            _mediaElement.SpeedRatio = SpeedRatio;
        }

        public void Play()
        {
            // Play always starts again at normal speed and drops any fast-forward factor.
            _mediaElement.SpeedRatio = SpeedRatio = 1;
            _mediaElement?.Play();
            IsPlaying = true;
            _dtProgress.Start();

            Background_Play = _background_Active;
            Background_Pause = _background_NotActive;
        }

        public void Pause()
        {
            _mediaElement?.Pause();
            IsPlaying = false;
            _dtProgress.Stop();

            Background_Pause = _background_Active;
            Background_Play = _background_NotActive;
        }

        /// <summary>
        /// Both frame steps pause first so the timer cannot overwrite the new position, then move
        /// by 50 ms; the setter seeks and re-selects a nearby finding.
        /// </summary>
        public void OneFrameBackward()
        {
            Pause();
            ProgressValue -= 50;
        }

        public void OneFrameForward()
        {
            Pause();
            ProgressValue += 50;
        }

        /// <summary>
        /// Maps the pointer's share of the bar width to a time: at x = 100 on a 400-pixel bar with
        /// a 60000 ms video, frac is 0.25 and ProgressValue becomes 15000.
        /// </summary>
        public void ProgressMouseMove(ProgressBar pb, MouseEventArgs mea)
        {
            if (_mediaOpened)
            {
                // this is needed to ENABLE this button for scrubbing, if I disable this if, then I can only scrub if I press the button while in Motion
                if (mea.LeftButton == MouseButtonState.Pressed)
                {
                    // Pausing stops the timer from pulling the position back while the user drags.
                    Pause();

                    var offsetX = mea.GetPosition(pb).X;
                    var frac = offsetX / pb.ActualWidth;

                    ProgressValue = ProgressMax * frac;
                }
            }
        }

        public void Zurueck()
        {
            Collapse?.Invoke();
        }
        /// <summary>
        /// Converts the finding's frame at 50 ms per frame, e.g. FrameNr 20 gives 1000 ms.
        /// </summary>
        public void ChangeFeststellung(FeststellungInfoViewModel feststellung)
        {
            ProgressValue = (feststellung.FrameNr * 50);
        }

        public void ProgressMouseDown(ProgressBar pb, MouseButtonEventArgs mbea)
        {
            // Capturing keeps move events coming to the bar while the button is held, even when
            // the pointer leaves it; ProgressMouseUp releases the capture.
            pb.CaptureMouse();
        }

        public void ProgressMouseUp(ProgressBar pb, MouseButtonEventArgs mbea)
        {
            pb.ReleaseMouseCapture();
        }

        public void Dispose()
        {
            _dtProgress.Stop();
        }
    }
}
