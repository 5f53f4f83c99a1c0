/*
 * Bridges several USB HID devices to the rest of the program by re-raising their events as this
 * class's own events. Open creates the CAN-to-USB adapter, the meter counter and the external
 * meter count device, then subscribes to each. The text overlay devices are opened later by
 * DoQueueWork, on its first call more than 10 seconds after Open. That call tries the first
 * overlay type and falls back to the V2 type. Repeated DoQueueWork calls refresh overlay text at
 * most every 500 ms and push the station value at most every 1000 ms. Open must run before Close,
 * DoQueueWork or CreateStationierung, because those use the device fields without a full null
 * check.
 */
using PeripherieBus.Contract;
using System;
using USBHIDDRIVER;

namespace PeripherieBus
{
    /// <summary>
    /// Signature used to pass a batch of CAN messages; ReceivedCanBus carries both adapter traffic
    /// and messages built from external meter count reports.
    /// </summary>
    public delegate void EventReceivedCanBus(CANMsg[] canMsg);
    public delegate void EventReceivedExterneMeterzaehlung(byte[] meterzaehlungReport);
    public class USBListener
    {
        public enum VendorUSBID
        {
            SGS_THOMSON_MICROELECTRONICS = 0x483,
        }
        public enum ProductUSBID
        {
            CAM_MOBILE_JOYSTICK = 0xFFFF,
            CAM_MOBILE_PROFI3_US_BTO_CAN = 0xFFFE
        }
        public event EventReceivedCanBus ReceivedCanBus;
        /// <summary>
        /// Raised when either overlay device reports a changed station value; both overlay handlers
        /// forward to this one event.
        /// </summary>
        public event Action<decimal> StationierungMeterChanged;
        /// <summary>
        /// Raised when the meter counter device reports a new station value.
        /// </summary>
        public event Action<decimal> StationierungHaspelChanged;
        public event Action JoystickChanged;
        private HIDDeviceExterneMeterzaehlung _usbExterneMeterzaehlung;
        private HIDDeviceCanToUsb _usbManCanToUSB;
        private HIDDeviceMeterCounter _usbMeterCounter;
        private HIDDeviceTexteinblendung _usbTextEinblendung;
        private HIDDeviceTexteinblendungV2 _usbTextEinblendungV2;
        /// <summary>
        /// Set before the first overlay open attempt, so DoQueueWork tries opening only once even
        /// when no overlay device is found.
        /// </summary>
        private bool _isTextEinblendungTryedInitialized = false;
        /// <summary>
        /// Flipped after every UpdateTexteinblendung call, so successive UpdateText calls receive
        /// alternating true and false.
        /// </summary>
        private bool _updateFirstText = true;
        /// <summary>
        /// Left at DateTime.MinValue until first used, so the first DoQueueWork call sees a huge
        /// difference and refreshes at once.
        /// </summary>
        private DateTime _lastUpdateTexteinblendung;
        private DateTime _lastUpdateUsbTextEinblendung;
        /// <summary>
        /// Taken by Open; DoQueueWork measures the 10 second overlay start delay from this value.
        /// </summary>
        private DateTime _initializeDateTime;
        public HIDDeviceCanToUsb UsbManCanToUSB
        {
            get
            {
                return _usbManCanToUSB;
            }

            set
            {
                _usbManCanToUSB = value;
            }
        }
        /// <summary>
        /// Creates the overlay settings object on first access; both overlay branches read and
        /// reset the same instance.
        /// </summary>
        public global::PeripherieBus.Contract.IExterneTexteinblendung ExtTexteinblendung
        {
            get
            {
                if (_extTexteinblendung == null)
                {
                    _extTexteinblendung = new global::PeripherieBus.Contract.ExterneTexteinblendung();
                }
                return _extTexteinblendung;
            }
        }
        /// <summary>
        /// Start time of the current diameter display; null when no diameter display is running;
        /// shared by the V1 and V2 branches.
        /// </summary>
        DateTime? _dtDiameterStart;


        private IExterneTexteinblendung _extTexteinblendung;

        public USBListener()
        {
          
        }

        /// <summary>
        /// Each device is constructed, its handlers are attached and only then opened, so events
        /// raised during or right after Open reach this class.
        /// </summary>
        public void Open()
        {
            _initializeDateTime = DateTime.Now;
            _usbManCanToUSB = new HIDDeviceCanToUsb();

            _usbManCanToUSB.ReceivedCanBus += Peripherie_ReceivedCanBus;
            _usbManCanToUSB.Open();
          
            _usbMeterCounter = new HIDDeviceMeterCounter();
            _usbMeterCounter.NewStationierung += _usbMeterCounter_NewStationierung;
            _usbMeterCounter.Open();

            _usbExterneMeterzaehlung = new HIDDeviceExterneMeterzaehlung();
            _usbExterneMeterzaehlung.ReceivedMeterzaelung += usbExterneMeterzaehlung_ReceivedMeterzaelung;
            _usbExterneMeterzaehlung.DeviceAttached += usbExterneMeterzaehlung_DeviceAttached;
            _usbExterneMeterzaehlung.DeviceRemoved += usbExterneMeterzaehlung_DeviceRemoved;
            _usbExterneMeterzaehlung.Open();
          

            
          
        }
        

        private void _usbMeterCounter_NewStationierung(decimal stationierung)
        {
            if (this.StationierungHaspelChanged != null)
            {
                this.StationierungHaspelChanged.Invoke(stationierung);
            }
        }

        void Peripherie_ReceivedCanBus(CANMsg[] canMsg)
        {
            if (this.ReceivedCanBus != null)
            {
                this.ReceivedCanBus.Invoke(canMsg);
            }
        }
        

        /// <summary>
        /// Calls StopKeepRunning on the adapter and the meter counter before any null check, then
        /// unsubscribes and closes each device.
        /// </summary>
        internal void Close()
        {
            _usbManCanToUSB.StopKeepRunning();
            _usbMeterCounter.StopKeepRunning();
           

            if (_usbExterneMeterzaehlung != null)
            {
                _usbExterneMeterzaehlung.ReceivedMeterzaelung -= usbExterneMeterzaehlung_ReceivedMeterzaelung;
                _usbExterneMeterzaehlung.DeviceAttached -= usbExterneMeterzaehlung_DeviceAttached;
                _usbExterneMeterzaehlung.DeviceRemoved -= usbExterneMeterzaehlung_DeviceRemoved;
                _usbExterneMeterzaehlung.Close();
            }

            if (_usbManCanToUSB != null)
            {
                _usbManCanToUSB.ReceivedCanBus -= Peripherie_ReceivedCanBus;
                _usbManCanToUSB.DeviceAttached -= usbManCanToUSB_DeviceAttached;
                _usbManCanToUSB.DeviceRemoved -= usbManCanToUSB_DeviceRemoved;
                _usbManCanToUSB.Close();
            }

            if (_usbMeterCounter != null)
            {
                _usbMeterCounter.NewStationierung -= _usbMeterCounter_NewStationierung;
                _usbMeterCounter.DeviceAttached -= usbManCanToUSB_DeviceAttached;
                _usbMeterCounter.DeviceRemoved -= usbManCanToUSB_DeviceRemoved;
                _usbMeterCounter.Close();
            }

            // An overlay device is closed and released only if it reported DeviceFound; otherwise
            // the field keeps its reference.
            if (_usbTextEinblendung != null)
            {
                if (_usbTextEinblendung.DeviceFound)
                {
                    _usbTextEinblendung.StationierungChanged -= _usbTextEinblendung_StationierungChanged;
                    _usbTextEinblendung.Close();
                    _usbTextEinblendung = null;
                }
            }
            if (_usbTextEinblendungV2 != null)
            {
                if (_usbTextEinblendungV2.DeviceFound)
                {
                    _usbTextEinblendungV2.StationierungChanged -= _usbTextEinblendungV2_StationierungChanged;
                    _usbTextEinblendungV2.Close();
                    _usbTextEinblendungV2 = null;
                }
            }

            



        }

        /// <summary>
        /// Builds the diameter text and sends the full overlay text to each present overlay device.
        /// The diameter text is "DN: " plus the configured text and stays until the display time
        /// runs out. Example: with a display time of 5 s that started at t0, a call at t0+5.2 s
        /// gives ts ≥ 5. That call clears the three settings and sends eight spaces, which blank
        /// the previous diameter text. The next call then sends an empty string.
        /// </summary>
        internal void UpdateTexteinblendung(IStationierung stationierung)
        {
            if (_usbTextEinblendung != null && _usbTextEinblendung.DeviceFound)
            {
                string diameterText = "";
                if (ExtTexteinblendung.ExterneTexteinblendungShowDiameter)
                {
                    if (! _dtDiameterStart.HasValue)
                    {
                        _dtDiameterStart = DateTime.Now;
                    }
                    diameterText = "DN: " + ExtTexteinblendung.ExterneTexteinblendungDiameterText;
                    TimeSpan ts = DateTime.Now - _dtDiameterStart.Value;
                    if (ts.TotalSeconds >= ExtTexteinblendung.ExterneTexteinblendungDiameterAnzeigedauer)
                    {
                        ExtTexteinblendung.ExterneTexteinblendungShowDiameter = false;
                        ExtTexteinblendung.ExterneTexteinblendungDiameterText = "";
                        ExtTexteinblendung.ExterneTexteinblendungDiameterAnzeigedauer = 0;
                        diameterText = "        ";
                        _dtDiameterStart = null;
                    }
                }
                // A null station is sent as 0.0, so the overlay still shows date, time and bottom
                // text.
                if (stationierung != null)
                {
                    _usbTextEinblendung.UpdateText(stationierung.StationierungMeter, _updateFirstText, ExtTexteinblendung.ExterneTexteinblendungShowStationierung, ExtTexteinblendung.ExterneTexteinblendungShowDatum, ExtTexteinblendung.ExterneTexteinblendungShowUhrzeit, ExtTexteinblendung.ExterneTexteinblendungTextUnten, diameterText);
                }
                else
                {
                    _usbTextEinblendung.UpdateText(0.0M, _updateFirstText, ExtTexteinblendung.ExterneTexteinblendungShowStationierung, ExtTexteinblendung.ExterneTexteinblendungShowDatum, ExtTexteinblendung.ExterneTexteinblendungShowUhrzeit, ExtTexteinblendung.ExterneTexteinblendungTextUnten, diameterText);
                }
            }
            // Unlike the first branch, this branch does not check DeviceFound. It repeats the same
            // diameter timing on the shared state, so a display that expired in the first branch
            // reaches here already cleared.
            if (_usbTextEinblendungV2 != null)
            {
                string diameterText = "";
                if (ExtTexteinblendung.ExterneTexteinblendungShowDiameter)
                {
                    if (! _dtDiameterStart.HasValue)
                    {
                        _dtDiameterStart = DateTime.Now;
                    }
                    diameterText = "DN: " + ExtTexteinblendung.ExterneTexteinblendungDiameterText;
                    TimeSpan ts = DateTime.Now - _dtDiameterStart.Value;
                    if (ts.TotalSeconds >= ExtTexteinblendung.ExterneTexteinblendungDiameterAnzeigedauer)
                    {
                        ExtTexteinblendung.ExterneTexteinblendungShowDiameter = false;
                        ExtTexteinblendung.ExterneTexteinblendungDiameterText = "";
                        ExtTexteinblendung.ExterneTexteinblendungDiameterAnzeigedauer = 0;
                        diameterText = "        ";
                        _dtDiameterStart = null;
                    }
                }

                if (stationierung != null)
                {
                    _usbTextEinblendungV2.UpdateText(stationierung.StationierungMeter, _updateFirstText, ExtTexteinblendung.ExterneTexteinblendungShowStationierung, ExtTexteinblendung.ExterneTexteinblendungShowDatum, ExtTexteinblendung.ExterneTexteinblendungShowUhrzeit, ExtTexteinblendung.ExterneTexteinblendungTextUnten, diameterText);
                }
                else
                {
                    _usbTextEinblendungV2.UpdateText(0.0M, _updateFirstText, ExtTexteinblendung.ExterneTexteinblendungShowStationierung, ExtTexteinblendung.ExterneTexteinblendungShowDatum, ExtTexteinblendung.ExterneTexteinblendungShowUhrzeit, ExtTexteinblendung.ExterneTexteinblendungTextUnten, diameterText);
                }
            }
            // Toggled on every call, even when no overlay device exists.
            _updateFirstText = !_updateFirstText;
        }

        /// <summary>
        /// Sends only the station value, to at most one device. The first overlay type is chosen
        /// when it was found; V2 is used only otherwise. A null station sends nothing.
        /// </summary>
        internal void UpdateUsbTextEinblendung(IStationierung stationierung)
        {
            if (stationierung != null)
            {
                if (_usbTextEinblendung != null && _usbTextEinblendung.DeviceFound)
                {
                    _usbTextEinblendung.UpdateStationierung(stationierung.StationierungMeter);
                }
                else if (_usbTextEinblendungV2 != null && _usbTextEinblendungV2.DeviceFound)
                {
                    _usbTextEinblendungV2.UpdateStationierung(stationierung.StationierungMeter);
                }
            }
        }

        private void OpenTextEinblendung()
        {
            _usbTextEinblendung = new HIDDeviceTexteinblendung();
            _usbTextEinblendung.StationierungChanged += _usbTextEinblendung_StationierungChanged;
            _usbTextEinblendung.Open();
        }

        private void OpenTextEinblendungV2()
        {
            _usbTextEinblendungV2 = new HIDDeviceTexteinblendungV2();
            _usbTextEinblendungV2.StationierungChanged += _usbTextEinblendungV2_StationierungChanged;
            _usbTextEinblendungV2.Open();
        }

        private void _usbTextEinblendungV2_StationierungChanged(decimal stationierung)
        {
            if (this.StationierungMeterChanged != null)
            {
                this.StationierungMeterChanged.Invoke(stationierung);
            }
        }

        private void _usbTextEinblendung_StationierungChanged(decimal stationierung)
        {
            if (this.StationierungMeterChanged != null)
            {
                this.StationierungMeterChanged.Invoke(stationierung);
            }
        }

        /// <summary>
        /// Intended to be called repeatedly; it does the delayed overlay open and throttles the two
        /// refresh paths independently.
        /// </summary>
        internal void DoQueueWork(IStationierung stationierung)
        {
            if (! _isTextEinblendungTryedInitialized)
            {
                TimeSpan tp = DateTime.Now - _initializeDateTime;
                // Example: after Open at 12:00:00, calls before 12:00:10 skip this block; the
                // first call after that opens the overlay devices.
                if (tp.TotalSeconds > 10)
                {
                    _isTextEinblendungTryedInitialized = true;
                    OpenTextEinblendung();
                    // Falls back to V2 when the first overlay type is absent. The first overlay
                    // object stays assigned even when it was not found.
                    if (_usbTextEinblendung == null || !_usbTextEinblendung.DeviceFound)
                    {
                        OpenTextEinblendungV2();
                    }
                }
            }
            // Both refresh timestamps use UTC consistently; the start delay above uses local time
            // against local time.
            DateTime timeStamp = DateTime.UtcNow;
            double diffTexteinblendung = (timeStamp - _lastUpdateTexteinblendung).TotalMilliseconds;
            double diffUsbTextEinblendung  = (timeStamp - _lastUpdateUsbTextEinblendung).TotalMilliseconds;

            // Example: with the last refresh at t and calls every 200 ms, the text refreshes at
            // t+600 and the station value at t+1200.
            if (diffTexteinblendung > 500)
            {
                _lastUpdateTexteinblendung = timeStamp;
                UpdateTexteinblendung(stationierung);
            }

            if (diffUsbTextEinblendung > 1000)
            {
                _lastUpdateUsbTextEinblendung = timeStamp;
                UpdateUsbTextEinblendung(stationierung);
            }
        }

        private void usbExterneMeterzaehlung_DeviceRemoved()
        {
        }

        private void usbExterneMeterzaehlung_DeviceAttached()
        {
        }

        /// <summary>
        /// Wraps an external meter count report as a single CAN message with fixed ID 1799, so
        /// listeners handle it like adapter traffic. Byte 0 is reinterpreted as signed, for example
        /// 200 becomes -56. Byte 1 is widened to a short from 0 to 255. The report must have at
        /// least two bytes. Without subscribers the report is dropped.
        /// </summary>
        private void usbExterneMeterzaehlung_ReceivedMeterzaelung(byte[] meterzaehlungReport)
        {
            if (ReceivedCanBus != null)
            {
                CANMsg msg = new CANMsg(4);
                msg.IP_ADDRESS = 0;
                msg.ID = 1799;
                msg.P0 = (sbyte)meterzaehlungReport[0];
                msg.P1 = (short)meterzaehlungReport[1];
                ReceivedCanBus.Invoke(new CANMsg[] { msg });
            }
        }

        private void usbManCanToUSB_DeviceRemoved()
        {
        }

        private void usbManCanToUSB_DeviceAttached()
        {
        }

        private void _usbMeterCounter_ReceivedCanBus(CANMsg[] canMsg)
        {
            if (this.ReceivedCanBus != null)
            {
                this.ReceivedCanBus.Invoke(canMsg);
            }
        }
        /// <summary>
        /// Chooses the station source from the devices found and the current station object. Case
        /// one applies when the CAN adapter is found, the station is null or external meter
        /// counting, and the external meter device is missing. It returns CanHaspelExternAdd and
        /// sets setMeterGesamt to true. Otherwise setMeterGesamt stays false, and the second test
        /// decides.
        /// </summary>
        internal global::PeripherieBus.Contract.CCanBus.RenvenoStationierungen CreateStationierung(IStationierung stationierung, bool remote, out bool setMeterGesamt)
        {
            var retVal = global::PeripherieBus.Contract.CCanBus.RenvenoStationierungen.None;
            setMeterGesamt = false;
            if (_usbManCanToUSB.DeviceFound && (stationierung == null || stationierung is StationierungExterneMeterzaehlung))
            {
                if (!_usbExterneMeterzaehlung.DeviceFound)
                {
                    retVal = global::PeripherieBus.Contract.CCanBus.RenvenoStationierungen.CanHaspelExternAdd;
                    setMeterGesamt = true;
                    return retVal;
                }
            }
           
            // && binds tighter than ||, so this means null, or a trolley station, or a plain
            // station while the external meter device is found. Example: a plain station without
            // that device matches neither test and yields None.
            if (stationierung == null || stationierung is StationierungRenvenoFahrwagen
               || stationierung is StationierungRenveno && _usbExterneMeterzaehlung.DeviceFound)
            {
                if (_usbExterneMeterzaehlung.DeviceFound)
                {
                    retVal = global::PeripherieBus.Contract.CCanBus.RenvenoStationierungen.SyvizoFahrwagenExtern;
                }
                else
                {
                    retVal = global::PeripherieBus.Contract.CCanBus.RenvenoStationierungen.CanHaspelExternAdd;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Silently does nothing when the adapter was never created, for example before Open.
        /// </summary>
        internal void SendCan(CANMsg msg)
        {
            if (_usbManCanToUSB != null)
            {
                _usbManCanToUSB.WriteCanMsg(msg);
            }
        }
    }
}
