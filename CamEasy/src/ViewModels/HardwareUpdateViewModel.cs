/*
 * Runs a firmware update over the CAN bus and shows its progress. The second constructor hooks the
 * peripheral's CAN receive event and sends the init package. The acknowledgement starts the data
 * packages, and each checksum response is compared with UpdateFileProgress before the next
 * package, the final FF package or the finish is reached. A five-second timer acts as a watchdog
 * that restarts the flash when no response comes, up to _anzahlFlashVersuche attempts. Timer and
 * CAN handler share _flashLock, and _updateSuccess stays null while the update runs, then becomes
 * true or false, which enables Ok.
 */
using Caliburn.Micro;
using PeripherieBus.Contract;
using System.Windows;
using PeripherieBus.Contract.CanDelegates;
using LiveVideoProviderManager;
using PeripherieBus.Contract.HardwareUpdate;
using System.Timers;

namespace CamEasy.ViewModels
{
    public class HardwareUpdateViewModel : UserControls.ScreenWithOverlay
    {
        private bool _updateInitialize;
        /// <summary>
        /// Null while flashing, true after completion and false once the attempts run out; CanOk
        /// and the watchdog restart both depend on it.
        /// </summary>
        private bool? _updateSuccess;
        private IPeripherie _peripherie;
        private LiveVideoProviderManager.LiveVideoProviderManager _liveVideoProviderManager;
        private PeripherieBus.Contract.HardwareUpdate.UpdateFileProgress _updateFileProgress;
        private string _infoText1;
        private string _infoText2;
        private int _hardwareTyp;
        private string _hardwareInfo;
        private Timer _timer;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread; this lock serializes that
        /// watchdog with the CAN handler, as both drive UpdateFileProgress and the timer.
        /// </summary>
        private readonly object _flashLock = new object();

        private int _anzahlFlashVersuche = 5;
        private string _infoTextFlashVersuch;
        private int _aktuellerFlashVersuch = 1; 

        /// <summary>
        /// Used without a peripheral: it subscribes to nothing, creates no timer and starts no
        /// update, and only sets the display texts.
        /// </summary>
        public HardwareUpdateViewModel()
        {
            _updateFileProgress = new PeripherieBus.Contract.HardwareUpdate.UpdateFileProgress();
            InfoText1 = pelriRel.App.GetResourceString("s1284");
            InfoText2 = pelriRel.App.GetResourceString("s864");
            UpdateAnzeigeText();
        }

        public HardwareUpdateViewModel(IPeripherie peripherie, LiveVideoProviderManager.LiveVideoProviderManager liveVideoProviderManager,
            PeripherieBus.Contract.HardwareUpdate.UpdateFileProgress updateFileProgress)
        {
            _anzahlFlashVersuche = 5;
            _aktuellerFlashVersuch = 1;
            _liveVideoProviderManager = liveVideoProviderManager;
            _updateFileProgress = updateFileProgress;
            _peripherie = peripherie;
            // The handler is attached before UpdateStarten sends the init package, so the
            // acknowledgement can reach it.
            _peripherie.ReceivedCanBus += _peripherie_ReceivedCanBus;
            // Maps the update file's IpAdresse to HardwareTyp: exact values give types 1 to 3 and
            // 5 to 7, while type 4 compares only the upper 24 bits, so every value sharing them
            // matches; no match leaves HardwareTyp at 0.
            if ((int)_updateFileProgress.UpdateFile.IpAdresse == 168428850)
                HardwareTyp = 1;
            else if ((int)_updateFileProgress.UpdateFile.IpAdresse == 168428860)
                HardwareTyp = 2;
            else if ((int)_updateFileProgress.UpdateFile.IpAdresse == 168428871)
                HardwareTyp = 3;
            else if ((int)_updateFileProgress.UpdateFile.IpAdresse >> 8 == 657921)
                HardwareTyp = 4;
            else if ((int)_updateFileProgress.UpdateFile.IpAdresse == 168428545)
                HardwareTyp = 5;
            else if ((int)_updateFileProgress.UpdateFile.IpAdresse == 168428828)
                HardwareTyp = 6;
            else if ((int)_updateFileProgress.UpdateFile.IpAdresse == 168428861)
                HardwareTyp = 7;
            HardwareInfo = _updateFileProgress.UpdateFile.Text;
            UpdateStarten();
            InitTimer();
        }

        private void InitTimer()
        {
            // 5000 ms without a handled CAN message counts as a lost response.
            _timer = new Timer() { Interval = 5000 };
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_flashLock)
            {
                // Stopped while restarting, and started again only if RestartFlash began a new
                // attempt, so once the last attempt fails the timer stays off.
                _timer.Stop();
                if(RestartFlash())
                    _timer.Start();
            }
        }

        private void _peripherie_ReceivedCanBus(CANMsg receivedMsg)
        {
            lock (_flashLock)
            {
                // Every message pauses the watchdog; the end of this method restarts it only while
                // the result is still open, so each received message gives the device another 5 s.
                _timer.Stop();
                if (receivedMsg.ID == (int)SW_UpdateHandCube.CanMsgFromMCU.InitUpdateAck)
                {
                    // Only the first acknowledgement after UpdateStarten counts; clearing the flag
                    // makes repeated acknowledgements do nothing.
                    if (_updateInitialize)
                    {
                        _updateFileProgress.UpdateBeginnen();
                        _updateInitialize = false;
                        CANMsg nextMsg = _updateFileProgress.GetNextPackage();
                        SendCanMsgUpdater(nextMsg);
                    }
                }
                else if(receivedMsg.ID == (int)SW_UpdateHandCube.CanMsgFromMCU.PaketCheckSumResp)
                {
                    string errorTxt = "";
                    // Prüfsumme testen
                    if (receivedMsg.P0 == _updateFileProgress.FlashOffset)
                    {
                        if ((ushort)receivedMsg.P1 != _updateFileProgress.PrüfSumme_S1)
                            errorTxt = "PrüfSumme_S1 ist falsch: " + _updateFileProgress.PrüfSumme_S1.ToString();
                        if ((ushort)receivedMsg.P2 != _updateFileProgress.PrüfSumme_S2)
                            errorTxt += "PrüfSumme_S2 ist falsch: " + _updateFileProgress.PrüfSumme_S2.ToString();
                    }
                    else
                    {
                        errorTxt = "FlashOffset ist falsch: " + _updateFileProgress.FlashOffset.ToString();
                    }
                    // Prüfsumme ist ok
                    if (string.IsNullOrEmpty(errorTxt))
                    {
                        // IsLastPaket is tested before IsFertig, so while both hold the FF package
                        // is sent and the finish branch is not reached.
                        if (_updateFileProgress.IsLastPaket)
                        {
                            CANMsg updateMsg = _updateFileProgress.GetFFPackage();
                            SendCanMsgUpdater(updateMsg);
                        }
                        else if (_updateFileProgress.IsFertig)
                        {
                            _updateSuccess = true;
                            NotifyOfPropertyChange("CanOk");
                            InfoText1 = pelriRel.App.GetResourceString("s1453");
                            InfoText2 = pelriRel.App.GetResourceString("s864");
                        }
                        else
                        {
                            CANMsg updateMsg = _updateFileProgress.GetNextPackage();
                            SendCanMsgUpdater(updateMsg);
                        }
                    }
                    // Fehler bei Prüfsumme
                    else if (AktuellerFlashVersuch >= _anzahlFlashVersuche)
                    {
                        InfoText1 = pelriRel.App.GetResourceString("s1284");
                        InfoText2 = pelriRel.App.GetResourceString("s864");
                        _updateSuccess = false;
                        NotifyOfPropertyChange("CanOk");
                    }
                    else
                    {
                        // The limit is known not to be reached here, so this always starts a new
                        // attempt.
                        RestartFlash();
                    }
                }

                if (!_updateSuccess.HasValue)
                    _timer.Start();
            }
        }

        public PeripherieBus.Contract.HardwareUpdate.UpdateFileProgress UpdateFileProgress
        {
            get { return _updateFileProgress; }
        }

        private void SendCanMsgUpdater(CANMsg msg)
        {
            // sollte wenn kein Peri da ist, zum testen gesetzt werden
            if (_peripherie != null)
                _peripherie.SendToCan(msg);
        }

        private void UpdateStarten()
        {
            // sollte wenn kein Peri da ist, zum testen gesetzt werden
            if (_liveVideoProviderManager != null)
            {
                // Set before the init package goes out, so an acknowledgement arriving at once is
                // still accepted.
                _updateInitialize = true; 
                _liveVideoProviderManager.IgnoreNextBildWeg(false);
                CANMsg nextMsg = _updateFileProgress.GetInitPackage();
                SendCanMsgUpdater(nextMsg);
            }
        }

        private void UpdateAnzeigeText()
        {
            // Builds the attempt line from two resource texts; attempt 2 of 5 gives the s536 text,
            // 2, the s698 text, then 5.
            string s = string.Format(pelriRel.App.GetResourceString("s536") + " {0} " + pelriRel.App.GetResourceString("s698") + " {1} " , _aktuellerFlashVersuch, _anzahlFlashVersuche);
            InfoTextFlashVersuch = s;
        }

        private bool RestartFlash()
        {
            // The first run counts as attempt 1, and restarts raise the count to 2, 3, 4 and 5;
            // once it stands at 5 the next restart marks the update failed and returns false
            // instead of sending.
            if (AktuellerFlashVersuch >= _anzahlFlashVersuche)
            {
                InfoText1 = pelriRel.App.GetResourceString("s1284");
                InfoText2 = pelriRel.App.GetResourceString("s864");
                _updateSuccess = false;
                NotifyOfPropertyChange("CanOk");
                return false;
            }

            // A restart resets the progress and sends the first data package directly, without a
            // new init package.
            _updateFileProgress.UpdateBeginnen();
            AktuellerFlashVersuch++;

            CANMsg nextMsg = _updateFileProgress.GetNextPackage();
            SendCanMsgUpdater(nextMsg);
            return true;
        }

        public string InfoText1
        {
            get
            {
                return _infoText1;
            }
            set
            {
                if (_infoText1 != value)
                {
                    _infoText1 = value;
                    NotifyOfPropertyChange();
                }
            }
        }

        public string InfoText2
        {
            get
            {
                return _infoText2;
            }
            set
            {
                if (_infoText2 != value)
                {
                    _infoText2 = value;
                    NotifyOfPropertyChange();
                }
            }
        }

        public int AktuellerFlashVersuch
        {
            get { return _aktuellerFlashVersuch; }
            // The setter refreshes InfoTextFlashVersuch so the display follows the count; it
            // raises no change notice for this property itself.
            set
            {
                if (_aktuellerFlashVersuch != value)
                {
                    _aktuellerFlashVersuch = value;
                    UpdateAnzeigeText();
                }
            }
        }

        public string InfoTextFlashVersuch
        {
            get
            {
                return _infoTextFlashVersuch;
            }
            set
            {
                if (_infoTextFlashVersuch != value)
                {
                    _infoTextFlashVersuch = value;
                    NotifyOfPropertyChange();
                }
            }
        }

        public string HardwareInfo
        {
            get { return _hardwareInfo; }
            set
            {
                _hardwareInfo = value;
                NotifyOfPropertyChange();
            }
        }

        public int HardwareTyp
        {
            get
            {
                return _hardwareTyp;
            }
            set
            {
                _hardwareTyp = value;
                NotifyOfPropertyChange();
            }
        }

        public bool WasClosed
        {
            get { return _wasClosed; }
        }

        private bool _wasClosed;
        public void Ok()
        {
            _wasClosed = true;
            TryClose();
        }

        public void Restart()
        {
            if (MessageBox.Show("Wirklich neu starten?", "Flash von vorne starten", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                _timer.Stop();
                // _updateSuccess is cleared first so CanOk turns false again. The count is set to
                // 1 and RestartFlash raises it to 2, so a manual restart allows attempts 2 to 5,
                // four in all.
                _updateSuccess = null;
                NotifyOfPropertyChange("CanOk");
                AktuellerFlashVersuch = 1;
                if (RestartFlash())
                    _timer.Start();
            }
        }

        public bool CanOk
        {
            get
            {
                // True once the update has ended either way, so Ok is possible only after success
                // or failure.
                if (_updateSuccess != null)
                    return true;
                return false; 
            }
        }

        public void Dispose()
        {
            if (_peripherie != null)
                _peripherie.ReceivedCanBus -= _peripherie_ReceivedCanBus;
            if (_timer != null)
            {
                // Detaches from the CAN event and stops and disposes the timer; setting _timer to
                // null makes a second call skip the timer.
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
