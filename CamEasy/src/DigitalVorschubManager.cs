/*
 * Translates the operator's speed input from the digital feed device into speed commands for a
 * push unit, and watches the push unit's distance readings. Peripherie events rebind the handlers
 * whenever the distance object changes. Speed changes run UpdateGeschwindigkeit, which clamps,
 * scales and may replay the last speed. Two System.Timers timers either keep re-running it every
 * 200 ms or hold it off for 100 ms after a braking reversal. Distance updates from the push unit
 * are forwarded to the peripherie and can reset the speed step or trigger relieving on CamFlexHD.
 */
using CamEasy.UserControls;
using PeripherieBus.Contract;
using Caliburn.Micro;
using System.Timers;
using Easy.DTO;

namespace CamEasy
{
    // not real digital vorschub; but somehow treated as if it was (manages speed and various conditions of the pushbuddy, eg. the relieving buddy)
    public class DigitalVorschubManager : ScreenWithOverlay
    {
        /// <summary>
        /// Created as the field is initialised, before the constructor subscribes to its events and
        /// starts its update loop.
        /// </summary>
        private IPushBodyManager.IPushBuddyManager _pushBuddyManager = new PushBodyManager.PushBuddyManager(false, false);

        public IPushBodyManager.IPushBuddyManager PushBuddyManager => _pushBuddyManager;

        private bool _aktiv;

        private bool _isConnecting;
        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsConnecting { get =>_isConnecting; set { if(_isConnecting != value) { _isConnecting = value; this.NotifyOfPropertyChange(() => IsConnecting); } } }

        /// <summary>
        /// Switches the peripherie's digital feed only when the value changes, so repeated
        /// assignments send nothing.
        /// </summary>
        public bool Aktiv { get { return _aktiv; } set { if(_aktiv != value) { _aktiv = value; _peripherie.SetDigitalVorschub(value); } } }

        CamEasy.ViewModels.UntersuchungLiveViewModel _untersuchungLiveViewModel;

        private IPeripherie _peripherie;

        Timer _pushBuddySpeedTimer;
        private readonly object _pushBuddySpeedTimerLock = new object();
        Timer _releasePushBuddyTimer;
        /// <summary>
        /// Last non-zero speed after clamping, in the range -500 to 500. It is used to detect
        /// reversals and to keep driving when the input returns to zero; 0 means neutral.
        /// </summary>
        int _lastPushBuddySpeed;

        private decimal _lastStationierung;
        /// <summary>
        /// Distance at which a forward drive started on CamFlexHD; 0 means no reversal point is
        /// being watched.
        /// </summary>
        private decimal _stationierungRichtungWechseln;

        public DigitalVorschubManager(CamEasy.ViewModels.UntersuchungLiveViewModel untersuchungLiveViewModel, IPeripherie peripherie)
        {
            _peripherie = peripherie;
            _untersuchungLiveViewModel = untersuchungLiveViewModel;
            if (_peripherie != null)
                _peripherie.StationierungObjectChanged += _peripherie_StationierungObjectChanged;
            if(_pushBuddyManager != null)
            {
                _pushBuddyManager.ConnectionResult += _pushBuddyManager_ConnectionResult;
                _pushBuddyManager.StationierungChanged += _pushBuddyManager_StationierungChanged;
                _pushBuddyManager.NewPushBuddyFound += _pushBuddyManager_NewPushBuddyFound;
                _pushBuddyManager.ConnectionLost += _pushBuddyManager_ConnectionLost;
                
                _pushBuddyManager.StartUpdatePushBuddies();
            }
        }

        StationierungRenvenoDigitalVorschub _digitalVorschub = null;

        private void _peripherie_StationierungObjectChanged()
        {
            // Unsubscribes from the previous object first, so a replaced device no longer drives
            // speed. Only a StationierungRenvenoDigitalVorschub is bound; any other type leaves
            // _digitalVorschub null.
            if (_digitalVorschub != null)
            {
                _digitalVorschub.OnGeschwindigkeitChanged -= _digitalVorschub_OnGeschwindigkeitChanged;
                _digitalVorschub.OnSpreizerRichtung -= _digitalVorschub_OnSpreizerRichtung;
            }
            _digitalVorschub = _peripherie?.Stationierung as StationierungRenvenoDigitalVorschub;
            if (_digitalVorschub != null)
            {
                _digitalVorschub.OnGeschwindigkeitChanged += _digitalVorschub_OnGeschwindigkeitChanged;
                _digitalVorschub.OnSpreizerRichtung += _digitalVorschub_OnSpreizerRichtung;
            }
        }

        private void _digitalVorschub_OnSpreizerRichtung(byte obj)
        {
            // Local copy so a concurrent rebinding cannot null the field between the check and its
            // use. The device's current direction is sent, not the event argument.
            var digitalVorschub = _digitalVorschub;
            if (digitalVorschub != null)
            {
                _pushBuddyManager?.SetSpreizerRichtung(digitalVorschub.SpreizerRichtung);
            }
        }

        private void _digitalVorschub_OnGeschwindigkeitChanged(int obj)
        {
            UpdateGeschwindigkeit();
        }

        // just to know when the pushbuddies want to release us
        private void UpdateGeschwindigkeit(bool fromHardware = true)
        {
            // Reads the field once, for the same reason as the direction handler, because this
            // also runs from timer threads.
            var digitalVorschub = _digitalVorschub;

            if (digitalVorschub != null)
            {
                var geschwindigkeit = digitalVorschub.Geschwindigkeit;
                // Clamped to ±500 because the scaling step below treats 500 as full input, e.g.
                // 620 becomes 500.
                if(geschwindigkeit > 500)
                    geschwindigkeit = 500;
                else if(geschwindigkeit < -500)
                    geschwindigkeit = -500;

                // Auto mode sends 0. Gesperrt skips all processing and sends the clamped value
                // unchanged.
                if (digitalVorschub.AktModus == StationierungRenvenoDigitalVorschub.Modus.Auto)
                {
                    geschwindigkeit = 0;
                }
                else if (digitalVorschub.AktModus != StationierungRenvenoDigitalVorschub.Modus.Gesperrt)
                {
                    // A non-zero hardware value immediately runs the timer handler, which raises
                    // the speed step and re-enters this method with fromHardware false, so the
                    // recursion stops after one level. The outer call then continues with its own
                    // value, or with 0 if the inner call braked.
                    if (fromHardware && geschwindigkeit != 0)
                    {
                        // I'm definitly fine and not torqued
                        int lastSpeedBeforeStep = _lastPushBuddySpeed;
                        PushBuddySpeedTimer_Elapsed(null, null);
                        if (lastSpeedBeforeStep != 0 && _lastPushBuddySpeed == 0)
                            geschwindigkeit = 0;
                    }
                    // A repeating 200 ms timer starts only after an earlier non-zero speed and
                    // while no release is pending. Its handler runs on a thread-pool thread, not
                    // the UI thread.
                    lock (_pushBuddySpeedTimerLock)
                    {
                        if (_pushBuddySpeedTimer == null && _releasePushBuddyTimer == null && _lastPushBuddySpeed != 0)
                        {
                            _pushBuddySpeedTimer = new Timer();
                            _pushBuddySpeedTimer.Interval = 200;
                            _pushBuddySpeedTimer.Elapsed += PushBuddySpeedTimer_Elapsed;
                            _pushBuddySpeedTimer.Start();
                        }
                    }
                    var wishSpeed = _untersuchungLiveViewModel.MaxPushbuddyGeschwindigkeit;
                    // Input back at zero replays the last speed, e.g. a last speed of 300 keeps
                    // being sent, scaled. It also stops the step timer so the step stops rising.
                    if (geschwindigkeit == 0 && _lastPushBuddySpeed != 0)
                    {
                        // not if manually stop, for continuing what we want to do.
                        geschwindigkeit = _lastPushBuddySpeed;
                        if (_pushBuddySpeedTimer != null)
                        {
                            _pushBuddySpeedTimer.Elapsed -= PushBuddySpeedTimer_Elapsed;
                            _pushBuddySpeedTimer.Stop();
                            _pushBuddySpeedTimer.Close();
                            _pushBuddySpeedTimer.Dispose();
                            _pushBuddySpeedTimer = null;
                        }
                    }
                    // changed direction
                    if ((geschwindigkeit > 0 && _lastPushBuddySpeed < 0) || (geschwindigkeit < 0 && _lastPushBuddySpeed > 0))
                    {
                        // if we have moved higher than the first; lower speed means neutral position.
                        if (_untersuchungLiveViewModel.PushBuddySpeedListIndex > 1)
                        {
                            // relieve: set speed 0 and index to 0
                            geschwindigkeit = 0;
                            // A reversal above step 1 brakes: it sends 0 this time, forgets the
                            // last speed so the next input is not taken as another reversal, and
                            // drops the step to 0.
                            _lastPushBuddySpeed = 0;
                            _untersuchungLiveViewModel.PushBuddySpeedListIndex = 0;
                            if (_releasePushBuddyTimer == null)
                            {
                                _releasePushBuddyTimer = new Timer();
                                _releasePushBuddyTimer.Interval = 100; /*ms*/
                                // One-shot timer: while it exists, no new step timer is created,
                                // giving a 100 ms pause before the step can rise again. Its
                                // handler disposes it and clears the field.
                                _releasePushBuddyTimer.AutoReset = false;
                                _releasePushBuddyTimer.Elapsed += _releasePushBuddyTimer_Elapsed;
                                _releasePushBuddyTimer.Start();
                                if (_pushBuddySpeedTimer != null)
                                {
                                    _pushBuddySpeedTimer.Elapsed -= PushBuddySpeedTimer_Elapsed;
                                    _pushBuddySpeedTimer.Stop();
                                    _pushBuddySpeedTimer.Close();
                                    _pushBuddySpeedTimer.Dispose();
                                    _pushBuddySpeedTimer = null;
                                }
                            }
                        }
                    }
                    // remember last speed only if not neutral
                    if (geschwindigkeit != 0)
                    {
                        // Zero is never stored, so neutral input after a brake does not replay a
                        // speed.
                        _lastPushBuddySpeed = geschwindigkeit;
                    }

                    // Records the current distance as the reversal point only when driving forward
                    // on CamFlexHD above step 0, and only if no point is recorded yet.
                    if (geschwindigkeit > 0 && _untersuchungLiveViewModel.IsCamFlexHD && _untersuchungLiveViewModel.PushBuddySpeedListIndex > 0 && _stationierungRichtungWechseln == 0)
                    {
                        _stationierungRichtungWechseln = _lastStationierung;
                    }

                    // limit speed by menu item
                    geschwindigkeit = (int)(wishSpeed * geschwindigkeit / 500);
                    if (!(_untersuchungLiveViewModel.Record?.IsRecording == true) && _untersuchungLiveViewModel.UntersuchungViewModel?.Mode != UntersuchungMode.TestBandScan  && _untersuchungLiveViewModel.UntersuchungViewModel?.Mode != UntersuchungMode.TASScanImageAndVideo)
                        geschwindigkeit *= 2;
                }
                // Always sent, including the 0 for Auto mode and for braking.
                _pushBuddyManager.SetGeschwindigkeit(geschwindigkeit);
            }
        }


        private void _releasePushBuddyTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Unsubscribes and disposes itself; clearing the field lets UpdateGeschwindigkeit
            // start a new step timer again.
            _releasePushBuddyTimer.Elapsed -= _releasePushBuddyTimer_Elapsed;
            _releasePushBuddyTimer.Stop();
            _releasePushBuddyTimer.Close();
            _releasePushBuddyTimer.Dispose();
            _releasePushBuddyTimer = null;
        }

        // this timer compares with the newest pushbuddy speed every 200ms
        private void PushBuddySpeedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Raises the operator's speed step, then recomputes without the hardware flag so this
            // call does not re-enter itself.
            _untersuchungLiveViewModel.buttonPushBuddySpeedUp(null, null);
            UpdateGeschwindigkeit(false);
        }

        public void Disconnect()
        {
            // Switching Aktiv off goes through its setter, so the peripherie feed is turned off
            // before the push unit is disconnected.
            Aktiv = false;
            if (_pushBuddyManager != null)
                _pushBuddyManager.DisconnectPushBuddy();
        }

        private void _pushBuddyManager_ConnectionLost()
        {
           
        }


        bool _wasPushBuddyMenuOpen = false;
        private void _pushBuddyManager_NewPushBuddyFound()
        {
            // The menu opens only for the first push unit found during this manager's lifetime,
            // and is marshalled onto the UI dispatcher when an application is running.
            if(!_wasPushBuddyMenuOpen)
            {
                _wasPushBuddyMenuOpen = true;
                System.Windows.Application.Current?.Dispatcher?.BeginInvoke(new System.Threading.ThreadStart(() => { ShowPushBuddyMenu(); })  );
            }
        }
        private void _pushBuddyManager_StationierungChanged(decimal obj)
        {
            // Ignored until the connection is both established and confirmed.
            if (_pushBuddyManager.IsConnected && _pushBuddyManager.IsConnectConfirmed)
            {
                PeripherieBus.PeripherieBus peripherie = Global.PeripherieManagement.GetPeripherieInstance();
                if (peripherie!=null)
                {
                    peripherie.SetDigitalVorschubStationierung(obj);
                    if (_digitalVorschub == null)
                        return;
                    // if we lost the contact with the pushbuddy we want to lower speed if currently driving
                    if (_lastStationierung > 1 && _digitalVorschub.StationierungMeter <= 1)
                    {
                        _untersuchungLiveViewModel.PushBuddySpeedListIndex = 0;
                        UpdateGeschwindigkeit(false);
                    }
                    if(_untersuchungLiveViewModel.IsCamFlexHD)
                    {
                        // Moving back more than 0.3 past the reversal point triggers relieving
                        // once, e.g. point 12.0 and reading 11.6. Moving forward instead drops the
                        // point.
                        if(_digitalVorschub.StationierungMeter+0.3M < _stationierungRichtungWechseln && _stationierungRichtungWechseln != 0)
                        {
                            _untersuchungLiveViewModel.Entlasten();
                            _stationierungRichtungWechseln = 0;
                        }
                        else if(_digitalVorschub.StationierungMeter > _lastStationierung && _stationierungRichtungWechseln != 0)
                        {
                            _stationierungRichtungWechseln = 0;
                        }
                    }
                    // Stored after the checks, so they compare against the previous reading.
                    _lastStationierung = _digitalVorschub.StationierungMeter;
                }
            }
        }

        private void _pushBuddyManager_ConnectionResult(bool obj)
        {
            // Clears the connecting flag whatever the result.
            IsConnecting = false;
        }

        private void ShowPushBuddyMenu()
        {
            _untersuchungLiveViewModel.PushBuddyMenu();
        }
    }
}
