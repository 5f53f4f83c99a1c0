/*
 * Drives the live camera view: it tracks when the first video frame arrives and runs a
 * click-to-focus cycle for HD cameras over the peripheral bus. A click in HDAutofocus stores the
 * position, pauses any running recording, prepares the manager's autofocus and sends an autofocus
 * CAN message. The manager's AutoFokusHDChanged event then ends the cycle: it sends the resulting
 * absolute focus, updates the focus percentage, releases the autofocus and resumes the recording.
 * IsDoingFocus and _restartRecord are shared between these two steps, so a cycle must finish
 * through the event before another can begin.
 */
using Caliburn.Micro;
using Easy;
using LiveVideoProviderManager;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PeripherieBus;
using PeripherieBus.Contract;
using Point = System.Windows.Point;
using System.Windows.Media.Animation;
using CamEasy.Properties;

namespace CamEasy.ViewModels
{
    public class LiveViewModel : Screen
    {
        #region Attribute

        bool _isDoingFocus;
        int _lastRealX;
        int _lastRealY;
        /// <summary>
        /// Set when a click-to-focus paused a running recording, so the focus-finished handler
        /// knows to toggle the recording back on and then clear this flag.
        /// </summary>
        bool _restartRecord;
        bool _cameraChosen;
        /// <summary>
        /// Starts true; setting Initialized to false re-subscribes to FrameChanged, and the next
        /// frame sets it back to true.
        /// </summary>
        bool _initialized = true;


        UntersuchungLiveViewModel _untersuchungLiveViewModel;

        // Peripherie
        PeripherieBus.PeripherieBus _peripherieBus;

        #endregion

        #region Dependency Properties

        public LiveVideoProviderManager.LiveVideoProviderManagerCamEasy LiveVideoProviderManager { get { return Global.State.LiveVideoProviderManager; } }
        public PeripherieBus.PeripherieBus PeripherieBus { get { return _peripherieBus; } }

        #endregion

        public bool CameraChosen
        {
            get
            {
                return _cameraChosen;
            }
            set
            {
                if (value == _cameraChosen) return;
                _cameraChosen = value;
                NotifyOfPropertyChange(() => CameraChosen);
            }
        }

        public bool Initialized
        {
            get
            {
                return _initialized;
            }
            set
            {
                if (value == _initialized)
                    return;

                _initialized = value;
                // Turning the flag off arms a one-shot wait for the next frame; turning it on
                // needs no action here because the frame handler has already unsubscribed itself.
                if (!_initialized)
                    Global.State.LiveVideoProviderManager.FrameChanged += LiveVideoProviderManager_FrameChanged;

                NotifyOfPropertyChange(()=>Initialized);
            }
        }

        public bool IsDoingFocus
        {
            get
            {
                return _isDoingFocus;
            }
            set
            {
                if (value == _isDoingFocus) return;
                _isDoingFocus = value;
                NotifyOfPropertyChange(() => IsDoingFocus);
            }
        }

        public int LastRealX
        {
            get
            {
                return _lastRealX;
            }
            set
            {
                if (value == _lastRealX)
                    return;
                _lastRealX = value;
                NotifyOfPropertyChange(() => LastRealX);
            }
        }

        public int LastRealY
        {
            get
            {
                return _lastRealY;
            }
            set
            {
                if (value == _lastRealY)
                    return;
                _lastRealY = value;
                NotifyOfPropertyChange(() => LastRealY);
            }
        }


        /// <summary>
        /// Subscribes to both manager events for the lifetime of the screen; OnDeactivate removes
        /// them only when the screen is closed, not on a plain deactivation.
        /// </summary>
        public LiveViewModel()
        {
            Global.State.LiveVideoProviderManager.FrameChanged += LiveVideoProviderManager_FrameChanged;
            Global.State.LiveVideoProviderManager.AutoFokusHDChanged += LiveVideoProviderManager_AutoFokusHDChanged;

            _peripherieBus = Global.PeripherieManagement.GetPeripherieInstance();
        }

        public LiveViewModel(UntersuchungLiveViewModel untersuchungLiveViewModel) : this()
        {
            _untersuchungLiveViewModel = untersuchungLiveViewModel;
        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                Global.State.LiveVideoProviderManager.FrameChanged -= LiveVideoProviderManager_FrameChanged;
                Global.State.LiveVideoProviderManager.AutoFokusHDChanged -= LiveVideoProviderManager_AutoFokusHDChanged;
            }
            base.OnDeactivate(close);
        }

        private void LiveVideoProviderManager_AutoFokusHDChanged(int autoFokusWert)
        {
            PeripherieBus.PeripherieBus peripherieBus = Global.PeripherieManagement.GetPeripherieInstance();
            if (peripherieBus != null)
            {
                if (peripherieBus.KameraRenveno is IKameraHD)
                {
                    // Forwards the autofocus result to the camera as an absolute focus, addressed
                    // by the camera's IP value cast through int to uint.
                    CANMsg msg = peripherieBus.CanMessageProviderHD.GetSetzeFokusAbsolut((short)autoFokusWert);
                    msg.IP_ADDRESS = (uint)(int)(peripherieBus.KameraRenveno as IKameraHD).IPAdresse;
                    peripherieBus.SendToCan(msg);

                    var kalibrierteKamera = peripherieBus.KameraRenveno as IKameraHDFokusKalibriert;
                    if (kalibrierteKamera != null)
                    {
                        // Both branches yield diffNachUnten = value − MinFokus, so the percentage
                        // is (value − MinFokus)·100/(MaxFokus − MinFokus) and can exceed 100 or
                        // drop below 0. Example: MinFokus 100, MaxFokus 300 and value 200 give 50;
                        // value 350 gives diffNachOben 50, diffNachUnten 250 and 125.
                        var maxMinDiff = kalibrierteKamera.MaxFokus - kalibrierteKamera.MinFokus;
                        var diffNachOben = 0;
                        var diffNachUnten = 0;

                        if (autoFokusWert > kalibrierteKamera.MaxFokus)
                        {
                            diffNachOben = autoFokusWert - kalibrierteKamera.MaxFokus;
                            diffNachUnten = diffNachOben + maxMinDiff;
                        }
                        else
                        {
                            diffNachOben = kalibrierteKamera.MaxFokus - autoFokusWert;
                            diffNachUnten = maxMinDiff - diffNachOben;
                        }

                        var focusWert = (diffNachUnten * 100.0) / maxMinDiff;
                        peripherieBus.KameraFocus.Focus = focusWert;
                    }
                }
            }
            // Runs whether or not a bus or HD camera is present, so the manager's autofocus state
            // is released at the end of every cycle.
            this.LiveVideoProviderManager?.DisposeHDAutoFokus();

            IsDoingFocus = false;

            if (_restartRecord)
            {
                // The toggle runs synchronously on the application dispatcher at Background
                // priority, so the recording is resumed from the UI thread whatever thread raised
                // the event.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate
                {
                    _untersuchungLiveViewModel?.RecordPauseToggle();
                    _restartRecord = false;
                }));
            }
        }

        private void LiveVideoProviderManager_FrameChanged()
        {
            // nach dem ersten frame aufhören auf events zu hören etc.
            Global.State.LiveVideoProviderManager.FrameChanged -= LiveVideoProviderManager_FrameChanged;

            Initialized = true;
        }

        public void HDAutofocus(MouseEventArgs args, IInputElement elem)
        {
            PeripherieBus.PeripherieBus peripherieBus = Global.PeripherieManagement.GetPeripherieInstance();

            // A click while a focus cycle is running, or with no bus, takes the else branch and
            // only clears IsDoingFocus, so a second click clears the flag rather than starting a
            // new cycle.
            if (peripherieBus != null && !IsDoingFocus)
            {
                // K28HD and K35HD cameras are excluded from click-to-focus even though they are HD
                // cameras.
                if (peripherieBus.KameraRenveno is IKameraHD && !(peripherieBus.KameraRenveno is KameraRenvenoK28HD) && !(peripherieBus.KameraRenveno is KameraRenvenoK35HD))
                {
                    Point p = args.GetPosition(elem);

                    this.SetPositionRectangleFocus(p);

                    IsDoingFocus = true;

                    // A running recording is paused before focusing and flagged for resumption by
                    // the focus-finished handler.
                    if (this.LiveVideoProviderManager.Record?.IsRecording ?? false)
                    {
                        _restartRecord = true;
                        _untersuchungLiveViewModel?.RecordPauseToggle();
                    }

                    this.LiveVideoProviderManager.InitHDAutoFokus(LastRealX, LastRealY);

                    CANMsg msg = peripherieBus.CanMessageProviderHD.GetAutoFokusHDKamera(LastRealX, LastRealY);
                    msg.IP_ADDRESS = (uint)(int)(peripherieBus.KameraRenveno as IKameraHD).IPAdresse;
                    peripherieBus.SendToCan(msg);
                }
            }
            else
                IsDoingFocus = false;
        }

        private void SetPositionRectangleFocus(Point p)
        {
            LastRealX = (int)p.X;
            LastRealY = (int)p.Y;
        }
    }
}
