/*
 * Connects the program to peripheral devices over USB and UDP, passing received CAN messages into
 * a receive queue and outgoing ones through a send queue. The PeripherieBus constructor subscribes
 * to the listeners' events. Open then starts three threads: a queue worker that hands received
 * messages to ProcessMsg, a time worker that runs camera, reel and macro timing about once a
 * millisecond, and a send worker that routes each message by its IP_ADDRESS to the USB listener,
 * the UDP listener or both. UDPListener decodes datagrams into CANMsgEx objects and translates
 * sender addresses between the configured device network and 10.10.x.y. Close stops the threads
 * and listeners in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PeripherieBus.Contract;
using PeripherieBus.Contract.MakroBefehle;
using Utilities;
using CanMessageProvider;

namespace PeripherieBus
{
    public class PeripherieBus : CCanBus, IPeripherie
    {
        /// <summary>
        /// Set by the send worker once it has passed on a message with ID 800, P0 1 and P1 0. It is
        /// read through HasSendShutdown.
        /// </summary>
        private bool _hasSendShutdown;

        #region Fields

        /// <summary>
        /// While true, Peripherie_ReceivedCanBus drops messages with IDs 0x701, 0x706, 0x707 and
        /// 0x711. SendKameraStrom(false) sets it unless the meter counting is external; switching
        /// camera or digital reel power on clears it.
        /// </summary>
        private bool _ignoreStationierungReceiveQueue = false;
        private UDPListener _udpListener;
        private USBListener _usbListener;
        /// <summary>
        /// Listener events fill this queue and DoQueueWork empties it. Signal is also called
        /// without adding items, from AddMakro and Close, to rouse the worker.
        /// </summary>
        private readonly SignalingConcurrentQueue<CANMsg> _canRxQueue = new(1500);
        /// <summary>
        /// SendToCan fills this queue and DoSendWork empties it, so every outgoing message is sent
        /// on the send worker thread.
        /// </summary>
        private readonly SignalingConcurrentQueue<CANMsg> _canTxQueue = new(1500);
        private Thread _queueWorker;
        private Thread _timeWorker;
        /// <summary>
        /// These are the loop conditions of the three worker threads. Open sets them to true and
        /// Close sets them to false.
        /// </summary>
        private bool _keepTimeRunning;
        private bool _keepQueueRunning;
        private Thread _sendQueueWorker;
        private bool _keepSendQueueRunning;
        private bool _isCompactPlus;
        #endregion

        public override IExterneTexteinblendung ExterneTexteinblendung
        {
            get
            {
                // Returns null when the USB listener could not be constructed in InitPeripherie.
                return _usbListener?.ExtTexteinblendung;
            }
        }

        /// <summary>
        /// Listeners are created and subscribed here, but no worker thread runs until Open is
        /// called.
        /// </summary>
        public PeripherieBus(bool isCompactPlus = false) : base(new CanMessageProvider.CanMessageProvider(), new CanMessageProviderHD())
        {
            IsCompactPlus = isCompactPlus;
            InitPeripherie();
        }

        public override void SetDigitalVorschub(bool digitalVorschubAngeschlossen)
        {
            // Only a real change rebuilds the Stationierung, so repeating the same value keeps the
            // current object and its counts.
            if (this._digitalVorschubAngeschlossen != digitalVorschubAngeschlossen)
            {
                this._digitalVorschubAngeschlossen = digitalVorschubAngeschlossen;
                CreateStationierung();
            }
        }

        public override void SetDigitalVorschubStationierung(decimal newStationierung)
        {
            // The call is ignored unless the current Stationierung is the digital feed type. The
            // timestamp it sets is the one CheckKabeltrommel compares against its 5-second limit.
            if(Stationierung is StationierungRenvenoDigitalVorschub)
            {
                Stationierung?.SetStationierungHaspel(newStationierung);
                LastStationierungChange = DateTime.Now;
            }
        }

        #region public Methodes
        /// <summary>
        /// Each listener has its own try block, so a failing USB listener does not stop the UDP
        /// one. If a constructor throws, the field stays null and the later ?. calls skip it. If
        /// USB Open throws, the listener stays assigned and subscribed.
        /// </summary>
        private void InitPeripherie()
        {
            try
            {
                this._usbListener = new USBListener();
                this._usbListener.ReceivedCanBus += Peripherie_ReceivedCanBus;
                this._usbListener.StationierungMeterChanged += _usbListener_StationierungMeterChanged;
                this._usbListener.StationierungHaspelChanged += _usbListener_StationierungHaspelChanged;
                this._usbListener.Open();
            }
            catch (Exception) { }

            try
            {
                this._udpListener = new UDPListener();
                this._udpListener.ReceivedCanBus += Peripherie_ReceivedCanBus;
                this._udpListener.ReceiveCanMsgEx += _udpListener_ReceiveCanMsgEx;
            }
            catch (Exception) { }
        }

        private void _usbListener_StationierungHaspelChanged(decimal stationierung)
        {
                // The flag is set even when there is no Stationierung to take the value.
                _ignoreAllCanBusMeter = true;
                if (Stationierung != null)
                    Stationierung.SetStationierungHaspel(stationierung);
        }

        private void _usbListener_StationierungMeterChanged(decimal stationierung)
        {
                if (Stationierung != null)
                    Stationierung.SetStationierungMeter(stationierung);
        }

        /// <summary>
        /// Runs on the listener's thread and only queues messages; ProcessMsg runs later on the
        /// queue worker.
        /// </summary>
        private void Peripherie_ReceivedCanBus(CANMsg[] canMsgs)
        {
            foreach (var msg in canMsgs)
            {
                // The ignore flag is checked before IsFlashing, so while both are set the four
                // reel IDs are dropped and everything else is queued, not just the flash IDs.
                if (_ignoreStationierungReceiveQueue)
                {
                    switch (msg.ID)
                    {
                        // A continue inside the switch moves on to the next message of the foreach
                        // and skips the Enqueue below.
                        case 0x701: continue;
                        case 0x706: continue;
                        case 0x707: continue;
                        case 0x711: continue;
                    }

                    _canRxQueue.Enqueue(msg);
                }
                else if (IsFlashing)
                {
                    // During flashing only IDs 0, 7 and 8 reach the receive queue, and every other
                    // message is dropped.
                    switch (msg.ID)
                    {
                        case 0:
                        case 7:
                        case 8:
                            _canRxQueue.Enqueue(msg);
                            break;
                    }

                    continue;
                }
                else _canRxQueue.Enqueue(msg);
            }
        }

        private void _udpListener_ReceiveCanMsgEx(CANMsgEx canMsgEx)
        {
            OnReceivedCanMsgEx(canMsgEx);
        }

        /// <summary>
        /// The command is bound to this bus and both message providers before it is queued.
        /// LastUpdateMakro is set one second in the past, so DoTimeWork's next pass sees a
        /// difference of about 1000 ms, which is at least 200, and handles the macro at once.
        /// Signal wakes the queue worker as well.
        /// </summary>
        public override void AddMakro(IMakroBefehl befehl)
        {
            if (CheckMakroCancel(befehl))
                return;

            befehl.SetPeripherie(this, this.CanMessageProvider, CanMessageProviderHD);
            _makroBefehle.Enqueue(befehl);
            LastUpdateMakro = DateTime.Now.AddSeconds(-1);
            _canRxQueue.Signal();
        }

        #endregion
        #region private Methodes
        /// <summary>
        /// Called by DoTimeWork once more than 3 s have passed since the worker started and
        /// LastFwArtNr is Je_nach_Stationierung. It acts only when the Stationierung is the
        /// Fahrwagen type and has not changed for more than 5 s.
        /// </summary>
        private void CheckKabeltrommel()
        {
            if (Stationierung is StationierungRenvenoFahrwagen stKF)
            {
                var nowTime = DateTime.Now;
                if((nowTime - this.LastStationierungChange).TotalSeconds > 5)
                {
                    // The offset and reel value are saved only when the control panel is master.
                    // CreateStationierung hands them to the next Fahrwagen Stationierung and then
                    // zeroes them.
                    if (stKF != null && stKF.Master == StationierungMaster.BEDIENPULT)
                    {
                        _lastOffsetValue = stKF.StationierungOffset;
                        _lastStationierungHaspel = stKF.StationierungHaspel;
                    }

                    SendKameraStrom(false);

                    // A digital feed Stationierung survives this reset; any other is discarded.
                    // LastHaspelArtNr then returns to Keine.
                    if (LastHaspelArtNr != RenvenoMeterzählungen.Digital_Vorschub)
                        Stationierung = null;

                    LastHaspelArtNr = RenvenoMeterzählungen.Keine;
                    _benutzteNeueMeterzählung = false;
                }
            }
        }

    /// <summary>
    /// The loop flags are set before the threads start so that no loop exits on its first check.
    /// The method returns true in every case.
    /// </summary>
    public override bool Open()
        {
            DoProcessMessage = true;
            _keepQueueRunning = true;
            _keepTimeRunning = true;
            _keepSendQueueRunning = true;
            _queueWorker = new Thread(DoQueueWork);
            _queueWorker.Name = "PeripherieBusQueueWorker";
            _queueWorker.Start();
            _timeWorker = new Thread(DoTimeWork);
            _timeWorker.Name = "PeripherieBusTimeWorker";
            _timeWorker.Start();

            _sendQueueWorker = new Thread(DoSendWork);
            _sendQueueWorker.Name = "PeripherieBusSendQueueWorker";
            _sendQueueWorker.Start();
            return true;
        }

        public override bool Open(bool remote, string ip, int port, bool sendJoystickOverEthernet, bool sendUsbToCanOverEthernet)
        {
            // The remote flag is what CreateStationierung later passes to the USB listener.
            this.remote = remote;
            return this.Open();
        }


        public override void CreateStationierung()
        {
            // The meter value is captured before any replacement, so a new digital object can
            // start at it through WunschStationierung.
            var vorStationierung = Stationierung?.StationierungMeter;

            // A connected digital feed takes precedence over LastHaspelArtNr. It copies the IP
            // address and image offset from an existing StationierungRenvenoDigital, then returns
            // after raising the change event.
            if (this._digitalVorschubAngeschlossen)
            {
                var digitalStationierung = (Stationierung as StationierungRenvenoDigital);

                var vorschubStationierung = new StationierungRenvenoDigitalVorschub(this);
                if(digitalStationierung != null)
                {
                    vorschubStationierung.IPAdresse = digitalStationierung.IPAdresse;
                    vorschubStationierung.SetStationierungOffsetBildVorsatz(digitalStationierung.StationierungOffsetBildVorsatz);
                }

                if(vorStationierung != null)
                {
                    vorschubStationierung.WunschStationierung = vorStationierung.Value;
                }

                Stationierung = vorschubStationierung;

                this.OnStationierungObjektChanged();
                return;
            }

            switch (LastHaspelArtNr)
            {
                case RenvenoMeterzählungen.Keine:

                    if (_usbListener != null)
                    {
                        // The first query may report a newly detected counter. A fresh
                        // StationierungRenveno is then built, and if the counter was already
                        // known, the saved total meter value and offset are put back.
                        var ergebnis = this._usbListener.CreateStationierung(Stationierung, this.remote, out bool vorhandeneNeuErkannt);

                        if(ergebnis == CCanBus.RenvenoStationierungen.NEUE_ERKANNT)
                        {
                            Stationierung = new StationierungRenveno();

                            if(Stationierung is StationierungRenveno stKant && vorhandeneNeuErkannt)
                            {
                                stKant.StationierungMeterGesamt = _lastStationierungMeterGesamt;
                                stKant.StationierungOffset = _lastOffsetValue;
                            }
                        }

                        // The second query runs against whatever the first step left. NEUE_ERKANNT
                        // installs another fresh StationierungRenveno, EXTERNE_ERKANNT installs
                        // external counting, and any other result keeps the current object.
                        ergebnis = this._usbListener.CreateStationierung(Stationierung, this.remote, out bool vorhanden);
                        switch (ergebnis)
                        {
                            case CCanBus.RenvenoStationierungen.NEUE_ERKANNT:
                                Stationierung = new StationierungRenveno();
                                break;
                            case CCanBus.RenvenoStationierungen.EXTERNE_ERKANNT:
                                Stationierung = new StationierungExterneMeterzaehlung();
                                break;
                        }
                    }

                    break;
                case RenvenoMeterzählungen.Renveno_Fahrwagen_Altes_Kabel:
                    // Both Fahrwagen cases build from the saved offset and reel value and then
                    // zero them, so each saved pair is used only once. The new cable variant also
                    // passes FAHRWAGEN_2.
                    this._lastStationierungFahrwagen = DateTime.Now;
                    Stationierung = new StationierungRenvenoFahrwagen(_lastOffsetValue, _lastStationierungHaspel, this);
                    _lastOffsetValue = 0M;
                    _lastStationierungHaspel = 0M;
                    break;
                case RenvenoMeterzählungen.Renveno_Fahrwagen_Neues_Kabel:
                    this._lastStationierungFahrwagen = DateTime.Now;
                    Stationierung = new StationierungRenvenoFahrwagen(_lastOffsetValue, _lastStationierungHaspel, this, IP_Devices.FAHRWAGEN_2);
                    _lastOffsetValue = 0M;
                    _lastStationierungHaspel = 0M;
                    break;
                case RenvenoMeterzählungen.Digital:
                case RenvenoMeterzählungen.Digital_Vorschub:
                case RenvenoMeterzählungen.RenvenoCompactHD: // first reading 1536/1811 of the Easy HD reel
                    // Zero means no address is carried over. The IP and offset come only from a
                    // previous digital feed Stationierung; otherwise the offset stays 0 and the
                    // default address of the new object is kept.
                    IP_Devices iPAdress = 0;
                    decimal offset = 0.0M;

                    if (Stationierung is StationierungRenvenoDigitalVorschub bVo)
                    {
                        iPAdress = bVo.IPAdresse;
                        offset = bVo.StationierungOffsetBildVorsatz;
                    }

                    var newStationierung = new StationierungRenvenoDigital();
                    newStationierung.SetStationierungOffsetBildVorsatz(offset);
                    if (vorStationierung != null)
                    {
                        newStationierung.WunschStationierung = vorStationierung.Value;
                    }

                    Stationierung = newStationierung;

                    if (iPAdress != 0)
                        newStationierung.IPAdresse = iPAdress;

                    break;
            }

            // Raised for every path through the switch, including a LastHaspelArtNr case that
            // matches none of them.
            this.OnStationierungObjektChanged();
        }

        public override void SimulateBild(bool vorhanden)
        {
            if (vorhanden)
                this.BearbeiteBildDa();
            else
                this.BearbeiteBildWeg();
        }

        public override void SendVersionsInfo()
        {
            // Stored version data is cleared before the query goes out, so the replies fill a
            // fresh set.
            this.ClearVersionsInfos();
            this.SendToCan(CanMessageProvider.GetAbfrageGruppeTypVersion());
        }

        /// <summary>
        /// Loops roughly every millisecond until Close clears _keepTimeRunning. It does camera
        /// debouncing, power and reel checks and macro timing.
        /// </summary>
        private void DoTimeWork(Object obj)
        {
            // UtcNow is used here so the 3 s and 15 s limits below do not shift with local clock
            // changes.
            _connectTimeKabeltrommel = DateTime.UtcNow;

            while (_keepTimeRunning)
            {
                // This debounces camera updates: _updateKamera holds the time of the last change
                // request, and the update runs once more than 100 ms have passed, after which the
                // request is cleared. HD devices skip this.
                if (!_isHD && _updateKamera != null && (DateTime.Now - _updateKamera.Value).TotalMilliseconds > 100)
                {
                    this.UpdateKamera();
                    OnKameraChanged();
                    _updateKamera = null;
                }

                var timeSpan = (DateTime.UtcNow - _connectTimeKabeltrommel).TotalSeconds;

                if (timeSpan > 3)
                {
                    // Fires once. For example, when timeSpan reaches 15.1 with _checkBildDa still
                    // set, 96 V power is switched off and the flag is cleared so it does not
                    // repeat.
                    if (_checkBildDa && timeSpan > 15)
                    {
                        _checkBildDa = false;
                        this.Send96VStrom(false);
                    }

                    if (LastFwArtNr == RenvenoFahrwägen.Je_nach_Stationierung && Stationierung != null)
                    {
                        CheckKabeltrommel();
                    }
                }

                var nowTime = DateTime.Now;
                var diff = (nowTime - this.LastUpdateMakro).TotalMilliseconds;

                // A value more than 3 s in the future, as after the local clock moves backwards,
                // would otherwise stall the 200 ms check below, so it is reset to now.
                if (diff < -3000)
                    this.LastUpdateMakro = nowTime;

                // With an active Makro, UpdateMakro runs every 200 ms and the timestamp is reset.
                // Without one, VerarbeiteMakro is tried on each pass, because the timestamp is
                // left unchanged until a macro starts.
                if (diff >= 200)
                {
                    if (Makro != null)
                    {
                        this.LastUpdateMakro = nowTime;

                        this.UpdateMakro();
                    }
                    else
                    {
                        this.VerarbeiteMakro();
                    }
                }

                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Blocks until the receive queue is woken, then processes batches until a fetch comes back
        /// empty, so bursts are handled before the USB listener's own work runs with the current
        /// Stationierung.
        /// </summary>
        private void DoQueueWork(Object obj)
        {
            while (_keepQueueRunning)
            {
                var canMsgs = _canRxQueue.WaitForNextItems();

                do
                {
                    foreach (var msg in canMsgs)
                    {
                        ProcessMsg(msg);
                    }

                    canMsgs = _canRxQueue.GetNextItems();
                } while (canMsgs.Length > 0);

                _usbListener?.DoQueueWork(Stationierung);
            }
        }

        /// <summary>
        /// The loop flag is checked again after waking, because Close signals this queue to release
        /// the thread and no messages should go out after that.
        /// </summary>
        private void DoSendWork()
        {
            while (_keepSendQueueRunning)
            {
                var canMsgs = _canTxQueue.WaitForNextItems();

                if (!_keepSendQueueRunning)
                    break;

                if (canMsgs == null || canMsgs.Length == 0)
                {
                    continue;
                }

                // Routing depends on the address. Broadcast or 0 goes over USB. With the converter
                // active, the address is changed in the message itself and then sent over UDP. For
                // example, IP 0 with IsDigitalAnalogWandler true goes out over USB and then to the
                // converter over UDP.
                foreach (var msg in canMsgs)
                {
                    if (msg == null)
                    {
                        continue;
                    }

                    // 10.10.255.255
                    if (msg.IP_ADDRESS == 168493055u || msg.IP_ADDRESS == 0)
                    {
                        _usbListener?.SendCan(msg);
                    }

                    // 10.10.4.1
                    if (IsDigitalAnalogWandler)
                        msg.IP_ADDRESS = 168428545u;

                    if (msg.IP_ADDRESS != 0)
                    {
                        _udpListener?.SendCan(msg);
                    }

                    // The flag is set only after the message has been handed on here, not when
                    // SendToCan queued it.
                    if (msg.ID == 800 && msg.P0 == 1 && msg.P1 == 0)
                    {
                        _hasSendShutdown = true;
                    }
                }
            }
        }
        /// <summary>
        /// Becomes true only after the send worker has passed on a shutdown message; it is never
        /// reset to false.
        /// </summary>
        public bool HasSendShutdown { get { return this._hasSendShutdown; } }  

        #endregion
        public override bool SupportsPowermanagement => true;

        // The converter's watchdog pings it on the device network of the settings (default 10.10.4.1)
        protected override string DigitalAnalogWandlerPingAdresse => UDPListener.ZumGeraetenetz(IPAddress.Parse(base.DigitalAnalogWandlerPingAdresse)).ToString();

        /// <summary>
        /// Each capability property is null when the current camera or Fahrwagen object does not
        /// implement that interface.
        /// </summary>
        public override IKameraDrehPosOffset KameraDrehPosOffset => KameraRenveno as IKameraDrehPosOffset;
        public override IKameraFocus KameraFocus => KameraRenveno is IKameraFocus ? KameraRenveno as IKameraFocus : null;
        string IPeripherie.Version => "1.0.0.0";

        public override IFahrwagenNeigung FahrwagenNeigung => FahrwagenRenveno is IFahrwagenNeigung ? FahrwagenRenveno as IFahrwagenNeigung : null;
        ITemperatur IPeripherie.Temperatur { get { return null; } }
        IKameraSchwenkPos IPeripherie.KameraSchwenkPos => KameraRenveno is IKameraSchwenkPos ? KameraRenveno as IKameraSchwenkPos : null;
        IKameraLasermessung IPeripherie.KameraLasermessung => KameraRenveno is IKameraLasermessung ? KameraRenveno as IKameraLasermessung : null;
        IKameraInnendruck IPeripherie.KameraInnendruck => KameraRenveno is IKameraInnendruck ? KameraRenveno as IKameraInnendruck : null;
        IKameraCamFlex IPeripherie.KameraCamFlex => KameraRenveno is IKameraCamFlex ? KameraRenveno as IKameraCamFlex : null;

        /// <summary>
        /// During flashing only IDs 0, 7, 8 and 0x800 are queued, and every other message is
        /// dropped without notice. The receive filter lets through 0, 7 and 8 only.
        /// </summary>
        public override void SendToCan(CANMsg canMsg)
        {
            if (IsFlashing)
            {
                switch (canMsg.ID)
                {
                    case 0:
                    case 7:
                    case 8:
                    case 0x800:
                        _canTxQueue.Enqueue(canMsg);
                        break;
                }
            }
            else
            {
                _canTxQueue.Enqueue(canMsg);
            }
        }

        public override void Send96VStrom(bool value)
        {
            // Does nothing unless BildWegStromWeg is set. The message goes to the Fahrwagen's IP
            // when there is one, otherwise to the address the provider sets.
            if (!BildWegStromWeg) return;
            var msg = CanMessageProvider.Get96VStromMessage(value);
            var Fw = Stationierung as StationierungRenvenoFahrwagen;

            if (Fw != null)
            {
                if (Fw.IpAdresse.HasValue)
                {
                    msg.IP_ADDRESS = (uint)Fw.IpAdresse.Value;
                }
            }

            this.SendToCan(msg);
        }

        /// <summary>
        /// Switching off sends 96 V off first, then sets the ignore flag before draining the
        /// receive queue. Drained items are discarded, and reel messages that arrive afterwards are
        /// filtered. The base unit message follows, then 48 V off unless the counting is digital,
        /// and finally the camera type and meter flags are reset.
        /// </summary>
        public override void SendKameraStrom(bool value)
        {
            if (!value)
            {
                this.SendToCan(CanMessageProvider.Get96VStromMessage(false));
            }

            if (value == false)
            {
                if (this.Stationierung is not StationierungExterneMeterzaehlung)
                {
                    this._ignoreStationierungReceiveQueue = true;
                }

                try
                {
                    // The fetched items are not processed; this only empties the queue.
                    this._canRxQueue.GetNextItems();
                }
                catch(Exception)
                {

                }
            }
            else
            {
                this._ignoreStationierungReceiveQueue = false;
            }

            this.SendToCan(CanMessageProvider.GetStromGrundgerätMessage(value));

            if (value == false)
            {
                if (this.Stationierung is not StationierungRenvenoDigital)
                {
                    this.SendChangeStrom48V(false);
                }
            }

            if (!value)
            {
                LastKameraArtNr = RenvenoKameras.Keine;
                IgnoriereErsteMeterzählung = true;
                IsDigitalAnalogWandler = false;
            }
        }

        /// <summary>
        /// The message goes to the given device. Switching on clears the ignore flag, while
        /// switching off resets camera type and first-count handling but does not set the ignore
        /// flag.
        /// </summary>
        public override void SendDigitalHaspelStrom(bool stromAn, IP_Devices ipDevice)
        {
            var msg = CanMessageProviderHD.GetDigitalHaspelStromMessage(stromAn);
            msg.IP_ADDRESS = (uint)ipDevice;
            this.SendToCan(msg);

            if (stromAn)
            {
                this._ignoreStationierungReceiveQueue = false;
            }

            if (stromAn == false)
            {
                LastKameraArtNr = RenvenoKameras.Keine;
                IgnoriereErsteMeterzählung = true;
            }
        }

        public override void SendShutdown()
        {
            this.SendToCan(CanMessageProvider.GetShutdownMessage());
        }

        /// <summary>
        /// The delay is given in tenths of a second, as the parameter name says.
        /// </summary>
        public void SendShutdown(short zehntelSekunden)
        {
            this.SendToCan(CanMessageProvider.GetShutdownMessage(zehntelSekunden));
        }

        public event Action<decimal> StationierungChanged;

        public override string Version
        {
            get { return ""; }
        }

        #region private model

        /// <summary>
        /// Set once by the constructor.
        /// </summary>
        public bool IsCompactPlus 
        { 
            get { return _isCompactPlus; } 
            set { _isCompactPlus = value; } 
        }
        #endregion

        // Overrides CCanBus.Close (empty) so that HardwareManager's Close on the class ends the threads too
        public override void Close()
        {
            // The shutdown order matters. The receive queue is drained and signalled so the queue
            // worker can leave its wait, then it and the time worker are joined. The send worker
            // is released the same way before the USB listener closes. The UDP listener is
            // disposed after the send worker has stopped or been aborted. Any exception ends the
            // sequence silently, and the remaining steps are skipped.
            try
            {
                this.DoProcessMessage = false;
                this._keepQueueRunning = false;
                this._keepTimeRunning = false;
                this._canRxQueue.GetNextItems();
                this._canRxQueue.Signal();
                this._queueWorker.Join();

                this._timeWorker.Join();

                this._keepSendQueueRunning = false;
                this._canTxQueue.GetNextItems();
                this._canTxQueue.Signal();

                if (_usbListener != null)
                {
                    this._usbListener.ReceivedCanBus -= Peripherie_ReceivedCanBus;
                    this._usbListener.StationierungMeterChanged -= _usbListener_StationierungMeterChanged;
                    this._usbListener.StationierungHaspelChanged -= _usbListener_StationierungHaspelChanged;
                    this._usbListener.Close();
                }
                // Join runs only while the send thread is running; in any other state it is
                // aborted.
                if (this._sendQueueWorker.ThreadState == ThreadState.Running)
                    this._sendQueueWorker.Join();
                else
                    this._sendQueueWorker.Abort();

                if (this._udpListener != null)
                {
                    this._udpListener.ReceivedCanBus -= Peripherie_ReceivedCanBus;
                    this._udpListener.ReceiveCanMsgEx -= _udpListener_ReceiveCanMsgEx;
                    _udpListener.Dispose();
                }
                _canRxQueue.Dispose();
                _canTxQueue.Dispose();
            }
            catch
            {
                
            }
        }

        #region Private Methods

        private void PeripherieBus_KameraChanged(object sender, EventArgs e)
        {
            // Sets the request time that DoTimeWork checks against its 100 ms delay.
            _updateKamera = DateTime.Now;
        }

        protected override void OnKameraChanged()
        {
            // The camera state is refreshed before the base class raises the event, so subscribers
            // read the updated values.
            this.UpdateKamera();
            base.OnKameraChanged();
        }

        public void SendAusrichten()
        {
            this.SendToCan(this.CanMessageProvider.GetAusrichtenMessage());
        }

        public void SendReset()
        {
            this.SendToCan(this.CanMessageProvider.GetResetMessage());
        }

        public void SetStationierung(decimal pStationierung)
        {
            if (this.Stationierung != null)
            {
                // Does nothing when there is no Stationierung.
                Stationierung.SetStationierungMeter(pStationierung);
            }
        }

        #endregion

        #region Fahrwagen
        private void fahrwagenRenveno_KameraChanged(double x, double y, double aktW)
        {
            // The x value is negated, and all three values are cast to short, which drops any
            // fractional part.
            this.SendToCan(CanMessageProvider.GetCamRoverPositionAnfahrenKameraKopf((short)(-x), (short)y, (short)aktW));
        }
        #endregion

        #region UDPDevices

        public delegate void DeviceArrivedEventHandler(object sender);
        public delegate void DeviceRemovedEventHandler(object sender);

        #endregion
    }

    /// <summary>
    /// Holds a sender address in the 32-bit form produced by CANMsg.GetIntFromIPAdress.
    /// </summary>
    public class UDPDevice
    {
        private uint _ipadress = 0;
        public uint IPAdress
        {
            get { return _ipadress; }
            set { _ipadress = value; }
        }
    }

    /// <summary>
    /// Uses one UdpClient, bound to the LokalerPort setting, both to receive from and to send to
    /// devices. Receiving starts in the constructor and keeps going until Dispose.
    /// </summary>
    public class UDPListener : IDisposable
    {
        #region Static Readonly

        /// <summary>
        /// Used only for the first value of _endPointEmpfang; each received datagram replaces that
        /// with its sender.
        /// </summary>
        private const int _portSendenUndEmpfangen = 7475;

        #endregion

        #region - private Fields

        private volatile bool _keepRunning = true;
        private System.Net.IPEndPoint _endPointEmpfang;
        private UdpClient _udpReceiveAndSend;
        private DateTime _lastLogged = DateTime.Now;
        /// <summary>
        /// Every distinct sender is added once and never removed. The lock is needed because
        /// receive callbacks and the send worker both use the list.
        /// </summary>
        private List<UDPDevice> _devices = new List<UDPDevice>();

        #endregion

        #region Const

        const string IP_ADRESS_SENDER = "10.10.{0}.{1}";

        #endregion

        #region - Public Events

        // Event when a can arrives
        public event EventReceivedCanBus ReceivedCanBus;
        public event Action<CANMsgEx> ReceiveCanMsgEx;

        #endregion
        
        #region Construtor
        /// <summary>
        /// If the port cannot be bound, the UdpClient constructor throws and InitPeripherie leaves
        /// the listener null.
        /// </summary>
        public UDPListener()
        {
            _endPointEmpfang = new IPEndPoint(IPAddress.Any, _portSendenUndEmpfangen);
            _udpReceiveAndSend = new UdpClient(Properties.Settings.Default.LokalerPort);
            _udpReceiveAndSend.DontFragment = true;
            _udpReceiveAndSend.BeginReceive(new AsyncCallback(ReceiveCallback), _udpReceiveAndSend);
        }
        #endregion

        #region - Private Methods

        private void ReceiveCallback(IAsyncResult ar)
        {
            // After Dispose the callback returns without starting another receive, which ends the
            // receive chain.
            if (!_keepRunning)
                return;

            System.Net.IPEndPoint adress = null;
            byte[] empfangBuffer;
            try
            {
                empfangBuffer = _udpReceiveAndSend.EndReceive(ar, ref adress);
            }
            catch (SocketException)
            {
                // A failed receive drops that datagram but starts a new receive, so one socket
                // error does not stop listening.
                if (_keepRunning)
                    _udpReceiveAndSend.BeginReceive(new AsyncCallback(ReceiveCallback), _udpReceiveAndSend);
                return;
            }
            // The sender is mapped back to its 10.10.x.y form so that device addresses stay the
            // same whatever network is configured.
            System.Net.IPAddress ipAdress = VomGeraetenetz(adress.Address);

            _endPointEmpfang = adress;
            // The next receive is started before decoding, so callbacks can overlap; the lock on
            // _devices guards the shared list.
            if (_keepRunning)
                _udpReceiveAndSend.BeginReceive(new AsyncCallback(ReceiveCallback), _udpReceiveAndSend);

            this.VerarbeiteEmpfangsbuffer(empfangBuffer, ipAdress);
        }

        /// <summary>
        /// Throws on a null array. An index past the end returns the fallback, so short datagrams
        /// give zero data bytes.
        /// </summary>
        private T GetElementOrFallback<T>(T[] array, int index, T fallback) {
            if (array == null) {
                throw new ArgumentNullException(nameof(array));
            }

            return index < array.Length ? array[index] : fallback;
}

        /// <summary>
        /// Datagrams shorter than 2 bytes are ignored. Bytes 0–1 hold the ID and bytes 2–3 the
        /// length (0 when there are fewer than 4 bytes), in the machine's byte order. Bytes 4–11
        /// are the data bytes. For example, a 6-byte datagram gives D0 and D1 from bytes 4 and 5,
        /// and the rest are 0.
        /// </summary>
        private void VerarbeiteEmpfangsbuffer(byte[] empfangBuffer, IPAddress address)
        {
            if (empfangBuffer != null)
            {
                if (empfangBuffer.Length > 1)
                {

                    var canID = BitConverter.ToUInt16(empfangBuffer, 0);

                    var canLen = empfangBuffer.Length < 4 ? (ushort)0 : BitConverter.ToUInt16(empfangBuffer, 2);

                    CANMsg[] received = new CANMsg[1];
                    var intAddress = CANMsg.GetIntFromIPAdress(address);
                    lock (this._devices)
                    {
                        var search = this._devices.FirstOrDefault(d => d.IPAdress == intAddress);

                        if (search == null)
                        {
                            this._devices.Add(new UDPDevice() { IPAdress = intAddress });
                        }
                    }
                    byte fallback = 0;
                    received[0] = new CANMsgEx(intAddress, canID, canLen, 
                                            GetElementOrFallback(empfangBuffer, 4, fallback), GetElementOrFallback(empfangBuffer, 5, fallback), GetElementOrFallback(empfangBuffer, 6, fallback), GetElementOrFallback(empfangBuffer, 7, fallback),
                                            GetElementOrFallback(empfangBuffer, 8, fallback), GetElementOrFallback(empfangBuffer, 9, fallback), GetElementOrFallback(empfangBuffer, 10, fallback), GetElementOrFallback(empfangBuffer, 11, fallback));

                    // For ID 0x787 all bytes from position 4 onwards go into DATA, so it can be
                    // longer than eight bytes.
                    if (received[0].ID == 0x787)
                    {
                        received[0].DATA = empfangBuffer.Skip(4).ToArray(); // Wenn es ein Krickel-Service Paket ist, schreibe alles rein
                    }

                    // Both events receive the same message object, first as CANMsgEx and then in
                    // the array that feeds the receive queue.
                    ReceiveCanMsgEx?.Invoke((CANMsgEx)received[0]);

                    ReceivedCanBus?.Invoke(received);
                }
            }
        }


        #endregion

        #region Dispose
        public void Dispose()
        {
            // The flag is cleared before the client closes, so a callback that is still running
            // does not start a new receive.
            this._keepRunning = false;
            this.UdpReceiveDispose();
        }

        private void UdpReceiveDispose()
        {
            if (_udpReceiveAndSend != null)
            {
                _udpReceiveAndSend.Close();
                _endPointEmpfang = null;
            }
        }

        #endregion
        #region private Methodes
        // A device address 10.10.x.y is reached on the network of the settings (default 10.10.0.0)
        private static IPEndPoint GeraeteEndPoint(uint ipAdresse)
        {
            // The destination port comes from the GeraetePort setting, not from the fixed receive
            // port.
            return new IPEndPoint(ZumGeraetenetz(CANMsg.GetIPAddressFromInt(ipAdresse)), Properties.Settings.Default.GeraetePort);
        }

        internal static IPAddress ZumGeraetenetz(IPAddress adresse)
        {
            return TauscheNetz(adresse, new byte[] { 10, 10 }, IPAddress.Parse(Properties.Settings.Default.GeraeteNetz).GetAddressBytes());
        }

        // A sender on the network of the settings is known under its device address 10.10.x.y
        private static IPAddress VomGeraetenetz(IPAddress adresse)
        {
            // This is the reverse of ZumGeraetenetz. A sender outside the configured network keeps
            // its own address.
            return TauscheNetz(adresse, IPAddress.Parse(Properties.Settings.Default.GeraeteNetz).GetAddressBytes(), new byte[] { 10, 10 });
        }

        /// <summary>
        /// Works only on 4-byte IPv4 addresses whose first two octets match vonNetz; only two bytes
        /// of each network are used, and everything else is returned as it came in.
        /// </summary>
        private static IPAddress TauscheNetz(IPAddress adresse, byte[] vonNetz, byte[] nachNetz)
        {
            var bytes = adresse.GetAddressBytes();

            if (bytes.Length == 4 && bytes[0] == vonNetz[0] && bytes[1] == vonNetz[1])
            {
                bytes[0] = nachNetz[0];
                bytes[1] = nachNetz[1];
                return new IPAddress(bytes);
            }

            return adresse;
        }

        private ushort GetIDFromByteIP(byte d3, byte d4)
        {
            return (ushort)((d3 - 1) * 254 + d4);
        }


        internal void SendCan(CANMsg msg)
        {
            // 10.10.255.255
            if (msg.IP_ADDRESS == 168493055u)
            {
                // Alle Geräte senden
                lock (this._devices)
                {
                    // Each known device gets one copy, except the converter address, which is
                    // skipped here and sent once below, so it is reached even if it has never sent
                    // anything. Errors inside this loop are not caught here.
                    foreach (var dev in this._devices)
                    {
                        // 10.10.4.1
                        if (dev.IPAdress != 168428545u)
                        {
                            _udpReceiveAndSend.Send(msg.RawDataUDP2, msg.RawDataUDP2.Length, GeraeteEndPoint(dev.IPAdress));
                        }
                    }
                }

                // Ans Anzeigegerät
                try
                {
                    _udpReceiveAndSend.Send(msg.RawDataUDP2, msg.RawDataUDP2.Length, GeraeteEndPoint(168428545u));
                }
                catch (Exception)
                {
                    // in notfall egal
                }

            }
            else
            {
                // UseUdpMax messages send RawDataUDPMax with no catch. Others send RawDataUDP2,
                // and socket errors there are ignored.
                if (msg.UseUdpMax)
                {
                    _udpReceiveAndSend.Send(msg.RawDataUDPMax, msg.RawDataUDPMax.Length, GeraeteEndPoint(msg.IP_ADDRESS));
                }
                else
                {
                    try
                    {
                        _udpReceiveAndSend.Send(msg.RawDataUDP2, msg.RawDataUDP2.Length, GeraeteEndPoint(msg.IP_ADDRESS));
                    }
                    catch (SocketException)
                    { }
                }
            }
        }
        #endregion
    }
}
