/*
 * Decodes incoming CAN messages in ProcessMsg and passes each message ID to the current camera,
 * crawler, battery, stationing or reel object, creating those objects when a device first reports
 * itself. Detection results are stored in LastKameraArtNr, LastFwArtNr and LastHaspelArtNr.
 * UpdateKamera reads them under a lock and builds the matching camera or crawler object, while a
 * subclass's CreateStationierung builds the distance counter. Losing the image (ChangeBildStatus
 * with false) clears that state and resets the stationing. Control macros are queued by AddMakro
 * and run in order by VerarbeiteMakro and UpdateMakro, and a 300 ms timer splits joystick presses
 * into single and double clicks. Every outgoing message goes through SendToCan, which only
 * subclasses implement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using System.Windows.Media.Media3D;
using EventAggregator;
using EventAggregator.Events.Hardware;
using PeripherieBus.Contract.MakroBefehle;
using Utilities.Extensions;
using Timer = System.Timers.Timer;

namespace PeripherieBus.Contract {
    /// <summary>
    /// Abstract base that owns the shared device state of one bus connection. Subclasses supply the
    /// transport members (SendToCan, Send96VStrom, SendKameraStrom, Open, Close) and
    /// CreateStationierung. This class decodes messages, keeps the device objects in step and turns
    /// joystick presses into mode changes.
    /// </summary>
    public abstract class CCanBus : IPeripherie, IMakro, INotifyPropertyChanged, IConnectedDigitalKeys, IMovedMeter {
        /// <summary>
        /// Device type numbers. Message 1943 casts the reported p1 straight into this enum, so each
        /// member's value must equal the number the device sends. An unlisted number still casts
        /// without error but matches no case in UpdateKamera, which then falls back to a default
        /// camera object.
        /// </summary>
        public enum RenvenoKameras {

            /// <summary>
            ///     Camflex (BM32/BKM03)
            /// </summary>
            CAM_FLEX = 10464,

            /// <summary>
            /// Selects either the laser variant or the plain variant in UpdateKamera, depending on
            /// CanLaserMessung. Feature message 1805 also sets this type when its laser bit is on.
            /// </summary>
            K70_HR07_K70_L = 5629,

            /// <summary>
            /// Two type numbers map to the same initialiser. Only the second one turns off the
            /// light display of the created camera object.
            /// </summary>
            K70_PLUS = 19796,

            K70_PLUS_2022 = 26690,

            /// <summary>
            ///     K50 (ohne Schwenkkopf)
            /// </summary>
            K50 = 7693,

            /// <summary>
            ///     Unbekannt
            /// </summary>
            UNKNOWN = 0,

            /// <summary>
            ///     K50 Version 2
            /// </summary>
            K50_V2 = 11600,

            /// <summary>
            ///     Camrover (BM05)
            /// </summary>
            CAMROVER = 11963,

            /// <summary>
            ///     KM50
            /// </summary>
            KM50 = 14954,

            /// <summary>
            ///     KM50 Version 2
            /// </summary>
            // ReSharper disable once UnusedMember.Global
            KM50_V2 = 18904,

            /// <summary>
            ///     K28
            /// </summary>
            K28 = 14567,

            /// <summary>
            ///     K60
            /// </summary>
            K60 = 0x04,

            /// <summary>
            /// Reported through address message 1931 rather than message 1943. Its initialiser also
            /// requests calibration values from the device.
            /// </summary>
            CAM_FLEX_HD = 20045,

            /// <summary>
            /// Selecting this value makes InitKameraRenvenoCamFlexHD address the debug device
            /// entry instead of the normal one. It shares that initialiser with CAM_FLEX_HD.
            /// </summary>
            CAM_FLEX_HD_DEBUG = 200451,

            /// <summary>
            /// Set by address message 1931. UpdateKamera maps it, together with its debug twin, to
            /// InitKameraRenvenoK50HD.
            /// </summary>
            K50_HD = 20311,

            K35_HD = 24983,

            K28_HD = 21199,

            /// <summary>
            /// Selecting this value makes InitKameraRenvenoK50HD use IP_Devices.CAM_FLEX_HD_DEBUG
            /// rather than the K50_HD entry.
            /// </summary>
            K50_HD_DEBUG = 203111,

            /// <summary>
            /// Marks laser measurement as available whenever its initialiser runs, whether or not a
            /// new object is built.
            /// </summary>
            K60_HD = 20179,

            K61_HD = 22489,

            /// <summary>
            /// Besides calibration, its initialiser requests a laser distance list of length 304,
            /// which message 1927 later fills.
            /// </summary>
            K70_HD = 24395,

            /// <summary>
            /// Set by SendKameraChanged(1). While this value is current, BearbeiteBildDa sends no
            /// version queries at all.
            /// </summary>
            MS_SURFACE = 1,

            /// <summary>
            /// Set together with LastFwArtNr = FW_HD when address message 1931 comes from the F200
            /// entry. UpdateKamera's crawler switch handles it before any camera switch.
            /// </summary>
            FW_HD = 26503,

            // Names 007 and 024 use for the same states: no camera (camera power off), unknown
            // after image loss, the laptop's own camera, and the icons of GetKameraImage.
            Keine = UNKNOWN,

            Unbekannt = UNKNOWN,

            Laptop = MS_SURFACE,

            K50Sonde = K50,

            K50SondeHD = K50_HD,

            K28Kamera = K28,

            K28KameraGs = K28_HD
        }

        /// <summary>
        /// Kind of distance counter, held in LastHaspelArtNr. The message handlers set a value here
        /// just before they call CreateStationierung, so the subclass can build the matching
        /// counter.
        /// </summary>
        public enum RenvenoMeterzählungen {
            /// <summary>
            ///     Keine Meterzählung
            /// </summary>
            STANDARD = 0,

            /// <summary>
            /// Chosen by the crawler initialisers, and by counter messages 1793 and 1798 when they
            /// arrive with four bytes.
            /// </summary>
            FAHRWAGEN_TROMMEL = 10,

            /// <summary>
            /// Chosen from the sender's address range in message 1809 and in address message 1931.
            /// While this kind or the feed kind is active, ChangeBildStatus does not reset the
            /// stationing on image loss.
            /// </summary>
            HASPEL_DIGITAL = 20,

            /// <summary>
            /// Feed variant of the digital reel. The one-second watchdog never resets a stationing
            /// of the feed type.
            /// </summary>
            HASPELVORSCHUB_DIGITAL = 30,

            /// <summary>
            ///     CamEasy Meterzählung
            /// </summary>
            HASPEL_CAMEASY = 40,

            /// <summary>
            /// Chosen when counter message 1798 arrives with eight bytes, or when message 1931
            /// comes from the drum address range. Its numeric value is not part of the small 0–40
            /// sequence above.
            /// </summary>
            KR_HD = 26254,

            // Names PeripherieBusIPConnect.CreateStationierung and 007 read for the kinds set
            // above.
            Keine = STANDARD,

            Renveno_Fahrwagen_Altes_Kabel = FAHRWAGEN_TROMMEL,

            Renveno_Fahrwagen_Neues_Kabel = KR_HD,

            Digital = HASPEL_DIGITAL,

            Digital_Vorschub = HASPELVORSCHUB_DIGITAL,

            RenvenoCompactHD = HASPEL_CAMEASY
        }

        /// <summary>
        /// Crawler type numbers. Message 1943 accepts only the three nonzero values 11963, 16315
        /// and 17875 into LastFwArtNr; FW_HD arrives through message 1931 instead. UpdateKamera
        /// picks the crawler object from this value before it looks at the camera type.
        /// </summary>
        public enum RenvenoFahrwägen {
            /// <summary>
            ///     Keine Fahrwagen
            /// </summary>
            NONE = 0,

            /// <summary>
            ///     CamRover/BM05
            /// </summary>
            CAMROVER = 11963,

            /// <summary>
            ///     Fahrwagen Klein
            /// </summary>
            FWKLEIN = 16315,

            FWKLEIN_NEU = 17875,

            FW_HD = 26503,

            /// <summary>
            /// Checked by PeripherieBusIPConnect's timer before it watches a crawler cable drum.
            /// </summary>
            Je_nach_Stationierung = -1,
        }

        /// <summary>
        /// Message 1943 matches this number to call InitOrtungssonde.
        /// </summary>
        public enum RenvenoKameraZubehör {
            // Ortungssonde
            ORTUNGSSONDE = 12425,
        }

        public enum RenvenoStationierungen {
            None = 0,

            StationierungRenveno = 1,

            StationierungExterneMeterzaehlung = 2,

            // USBListener.CreateStationierung answers with the device it found; the bus builds
            // the stationing named by the matching value.
            NEUE_ERKANNT = StationierungRenveno,

            CanHaspelExternAdd = StationierungRenveno,

            EXTERNE_ERKANNT = StationierungExterneMeterzaehlung,

            SyvizoFahrwagenExtern = StationierungExterneMeterzaehlung,
        }

        /// <summary>
        /// While true, counter message 1798 is ignored. Message 1809 then only copies the sender
        /// address into a digital stationing instead of updating the reading.
        /// </summary>
        protected bool _digitalVorschubAngeschlossen;

        /// <summary>
        /// Built by SetDigitalKeySteuerPlatineProfi4 from a fixed key number and the given serial.
        /// It is null when the serial is zero, and ConnectedDigitalKeys then skips it.
        /// </summary>
        private DigitalKey _digitalKeySteuerPlatineProfi4;

        private DigitalKey _digitalKeyPowerPlatineProfi4;

        /// <summary>
        /// Raised by AddToUsageStatistic with the absolute distance covered since the last reported
        /// reading, once that distance reaches 0.1.
        /// </summary>
        public event Action<decimal> NewMovedMeter;

        /// <summary>
        /// When false, ProcessMsg returns before doing anything. This also drops the IDs that would
        /// otherwise be forwarded during flashing.
        /// </summary>
        private bool _doProcessMessage = true;

        /// <summary>
        /// UTC time of the last cable-drum counter message, written by messages 1793 and 1798 when
        /// a drum or HD drum is detected.
        /// </summary>
        protected DateTime _connectTimeKabeltrommel;

        /// <summary>
        /// Raised when a counter message arrives without a stationing and causes
        /// CreateStationierung to run.
        /// </summary>
        protected bool _checkBildDa = false;

        /// <summary>
        /// Backing field of LastStationierungChange. Message 1798 stamps it with local time on
        /// every reading it applies.
        /// </summary>
        private DateTime _lastStationierungChange;

        /// <summary>
        /// Set from message 1943 when ArtNr is 13297 and cleared on image loss. InitCamRover tests
        /// it to decide whether to clear IsInitialized first.
        /// </summary>
        protected VersionsInfo _versionsInfoKabeltrommel;

        /// <summary>
        /// Whether a locating probe was reported for the crawler or for the camera. Both are
        /// cleared on image loss and set again by messages 1931 and 1943 or by the HD initialisers.
        /// </summary>
        protected bool _hasFahrwagenOrtungssonde;
        protected bool _hasKameraOrtungssonde;

        /// <summary>
        /// Holds one VersionsInfo per received message 1943. SendeVersionsAbfrage empties it before
        /// each new query.
        /// </summary>
        private readonly List<VersionsInfo> _versionsInfos = new List<VersionsInfo>();
        /// <summary>
        /// Backing field of BildWegStromWeg. It starts as true.
        /// </summary>
        private bool _bildWegStromWeg = true;

        /// <summary>
        /// Message builders for the classic and HD protocols. Only the parameterised constructor
        /// sets them, and it rejects null for both.
        /// </summary>
        private ICanMessageProvider _canMessageProvider;
        private ICanMessageProviderHD _canMessageProviderHD;

        /// <summary>
        /// Counts received messages with ID 534. Nothing else is done with those messages here.
        /// </summary>
        private long _counter534 = 0;

        private bool _isVideoHauptkameraAktiv = true;

        // ReSharper disable once InconsistentNaming
        private DateTime? _camRoverMainPlatineVersion;

        /// <summary>
        /// Created by the first battery message (790) and kept afterwards. Messages 795 and 800 act
        /// on it only once it exists.
        /// </summary>
        private AkkuRenveno _akkuRenveno;

        protected bool remote;

        /// <summary>
        /// Set by counter messages 1798 and 1799. Once true, the older counter message 1793 is
        /// ignored; only image loss without a digital reel clears it again.
        /// </summary>
        protected bool _benutzteNeueMeterzählung;
        /// <summary>
        /// When true, counter messages 1793, 1798 and 1799 leave the stationing untouched. Nothing
        /// in this class changes it.
        /// </summary>
        protected bool _ignoreAllCanBusMeter = false;

        /// <summary>
        /// Capability flags from feature message 1805. The handler writes these fields directly and
        /// so skips the property setters. For CanWeißabgleich this means no PropertyChanged is
        /// raised.
        /// </summary>
        private bool _canAbbiegen;

        protected bool _canKalibrieren;

        private bool _canLaserMessung;

        private bool _canWeißabgleich;

        /// <summary>
        /// Current crawler object. For the CamRover and HD crawler types the same instance is also
        /// stored as the camera, see InitCamRover and InitFwHD.
        /// </summary>
        protected FahrwagenRenvenoBase fahrwagenRenveno;

        // ReSharper disable once InconsistentNaming
        protected KameraRenveno _kameraRenveno;

        /// <summary>
        ///     Arbeitet mit der Versionsinfo
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected DateTime? _updateKamera;

        /// <summary>
        /// Set by UpdateKamera when the new camera implements IKameraHD. Only BearbeiteBildWeg
        /// clears it.
        /// </summary>
        protected bool _isHD = false;

        /// <summary>
        /// Last detected device types. Message handlers write them, and UpdateKamera reads them to
        /// decide which objects to build.
        /// </summary>
        private RenvenoMeterzählungen _lastHaspelArtNr;

        private RenvenoKameras _lastKameraArtNr;

        private RenvenoFahrwägen _lastFwArtNr;

        /// <summary>
        /// Backing field of IsDigitalAnalogWandler. Address message 1931 from the converter entry
        /// sets it, and a failed ping clears it.
        /// </summary>
        private bool _isDigitalAnalogWander;

        /// <summary>
        /// Created by InitOrtungssonde when message 1943 reports the probe. DisposeOrtungssonde
        /// removes it on image loss.
        /// </summary>
        protected Ortungssonde ortungssonde;

        /// <summary>
        /// Current distance counter. Assign it through the Stationierung property so that a digital
        /// counter also starts the availability watchdog.
        /// </summary>
        private IStationierung stationierung;

        /// <summary>
        /// Tolerance used by GetBlickwinkelBereich to treat a knick angle as exactly zero.
        /// </summary>
        private const double EPSILON = 0.00000001;

        // ReSharper disable once StyleCop.SA1310
        // ReSharper disable once InconsistentNaming
        private int _studioJoystickNr = 0;

        /// <summary>
        /// Macro that is currently running. VerarbeiteMakro takes it from the queue, and
        /// UpdateMakro or ClearMakros clears it.
        /// </summary>
        private IMakroBefehl _makro;

        private DateTime _lastUpdateMakro;

        /// <summary>
        /// Time of the last image loss. The crawler initialisers compare it with
        /// _lastStationierungFahrwagen to decide whether to carry the saved offset over.
        /// </summary>
        protected DateTime _lastBildWeg = default(DateTime);
        protected DateTime _lastStationierungFahrwagen;
        /// <summary>
        /// Last digital reel reading in metres, taken from messages 1536, 1809 and 1811.
        /// </summary>
        private double? _lastStationierung;

        /// <summary>
        /// Values saved by ResetStationierung. When a crawler stationing is rebuilt, InitFwKlein
        /// and InitCamRover set its offset to _lastOffsetValue plus _lastStationierungHaspel, so
        /// counting continues where it stopped.
        /// </summary>
        protected decimal _lastOffsetValue = new decimal(0.0);
        protected decimal _lastStationierungHaspel = new decimal(0.0);
        protected decimal? _lastStationierungMeterGesamt = new decimal(0.0);
        /// <summary>
        /// Baseline for the usage statistic. It is null until the first digital reading, which only
        /// seeds it.
        /// </summary>
        private decimal? _lastNewMovedMeterStationierung;
        /// <summary>
        /// One-second watchdog for a digital stationing. The Stationierung setter creates it, and
        /// ResetStationierung disposes it once the reel is no longer available.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// One-second ping timer. It runs only while there is no image and an analogue-digital
        /// converter is known.
        /// </summary>
        private Timer _timerCheckDigitalAnalogAdapterAvailable;
        public abstract bool SupportsPowermanagement { get; }
        public abstract string Version { get; }
        /// <summary>
        /// The digital stationing the watchdog checks, the last one set.
        /// </summary>
        private StationierungRenvenoDigital _stationierungDigital;

        /// <summary>
        /// Backing field of IgnoreMeterzählungTimeOut. When true, the watchdog never resets the
        /// stationing.
        /// </summary>
        private bool _ignoreMeterzählungTimeOut;

        /// <summary>
        ///     In diesem Zustand werden nur die relevanten Informationen an das Studio gesendet.
        ///     Wichtige Meldungen wie: Stop digital etc.
        ///     Nach Ende der Aktion muss dann Isflashing auf false gesetzt werden,
        ///     damit die Hardware wieder in den ihren normalen Zustand geht.
        /// </summary>
        private bool _isFlashing;

        /// <summary>
        /// Serialises UpdateKamera so that two threads never tear down and rebuild the camera and
        /// crawler objects at the same time.
        /// </summary>
        private readonly object _updateKameraLockObject = new object();
        /// <summary>
        /// Window of 300 ms. A second press within it counts as a double click; see
        /// JoystickPressed.
        /// </summary>
        private Timer _timerJoystickPressed;
        private short _last1638_P0;
        private short _last1638_P1;
        private short _last1638_P2;
        private short _last1638_P3;
        /// <summary>
        /// Image state as last passed to ChangeBildStatus. The watchdog and ResetStationierung pass
        /// it to CheckHaspelVerfügbar.
        /// </summary>
        private bool _isBildDa;

        /// <summary>
        /// Abfangen, dass der Joystick immer erneut das event feuert weil der gedrückt wird
        /// </summary>
        private bool _joystickPressedAgain;
        private bool _joystickAusrichtenPressedAgain;

        /// <summary>
        /// While true, ProcessMsg forwards only IDs 0, 7 and 8, and the watchdog leaves the
        /// stationing alone.
        /// </summary>
        public bool IsFlashing {
            get => _isFlashing;
            set => _isFlashing = value;
        }

        /// <summary>
        /// Board software entries from message 1929, with one entry per software ID and revision
        /// pair. The list is created on first use and emptied on image loss.
        /// </summary>
        public List<PlatinenSoftwareNummer> PlatinenSoftwareNummern { get; set; }
        /// <summary>
        /// The same data for the reel, filled by message 1944. Image loss does not empty this list.
        /// </summary>
        public List<PlatinenSoftwareNummer> PlatinenSoftwareNummernHaspel { get; set; }

        public bool IgnoreMeterzählungTimeOut {
            get => _ignoreMeterzählungTimeOut;
            set => _ignoreMeterzählungTimeOut = value;
        }

        /// <summary>
        ///     Wird mit den DigitalKeys auf den Platinen des Profi 4 gesetzt
        /// </summary>
        public DigitalKey DigitalKeySteuerPlatineProfi4 => _digitalKeySteuerPlatineProfi4;

        public DigitalKey DigitalKeyPowerPlatineProfi4 => _digitalKeyPowerPlatineProfi4;

        #region IConnectedDigitalKeys Members

        /// <summary>
        ///     Gibt eine Liste aller angeschlossenen DigitalKeys zurück
        /// </summary>
        public IEnumerable<IDigitalKey> ConnectedDigitalKeys {
            // Builds a new list on every read. A key counts as connected only when it exists and
            // its serial is neither 0 nor -1. The order is stationing, camera, Stoss, power board,
            // control board. An object that does not implement IDigitalKey is skipped through the
            // as-cast.
            get {
                var connectedDigitalKeys = new List<IDigitalKey>();

                IDigitalKey digitalKeyStationierung = Stationierung as IDigitalKey;
                IDigitalKey digitalKeyKamera = KameraRenveno as IDigitalKey;
                IDigitalKey digitalKeyStoss = Stoss as IDigitalKey;

                if ((digitalKeyStationierung != null) && (digitalKeyStationierung.Seriennummer != 0) &&
                    (digitalKeyStationierung.Seriennummer != -1)) {
                    connectedDigitalKeys.Add(digitalKeyStationierung);
                }

                if ((digitalKeyKamera != null) && (digitalKeyKamera.Seriennummer != 0) &&
                    (digitalKeyKamera.Seriennummer != -1)) {
                    connectedDigitalKeys.Add(digitalKeyKamera);
                }

                if ((digitalKeyStoss != null) && (digitalKeyStoss.Seriennummer != 0) &&
                    (digitalKeyStoss.Seriennummer != -1)) {
                    connectedDigitalKeys.Add(digitalKeyStoss);
                }


                if ((_digitalKeyPowerPlatineProfi4 != null) && (_digitalKeyPowerPlatineProfi4.Seriennummer != 0) &&
                    (_digitalKeyPowerPlatineProfi4.Seriennummer != -1)) {
                    connectedDigitalKeys.Add(_digitalKeyPowerPlatineProfi4);
                }

                if ((_digitalKeySteuerPlatineProfi4 != null) && (_digitalKeySteuerPlatineProfi4.Seriennummer != 0) &&
                    (_digitalKeySteuerPlatineProfi4.Seriennummer != -1)) {
                    connectedDigitalKeys.Add(_digitalKeySteuerPlatineProfi4);
                }


                return connectedDigitalKeys;
            }
        }

        #endregion

        public event Action<BetriebsstundenInfo> BetriebsstundenInfoReceived;

        public event Action<CANMsg> ReceivedCanBus;
        public event Action<CANMsgEx> ReceivedCanMsgEx;
        // ReSharper disable once EventNeverInvoked.Global
        public event Action<int> TemperaturDriftValueChanged;
        public event EventHandler KameraChanged;

        public event Action FahrwagenChanged;

        public event Action JoysticksChanged;

        public event Action<bool> ChangeStrom48V;

        /// <summary>
        /// Raises JoysticksChanged when someone is subscribed.
        /// </summary>
        protected virtual void OnJoystickChanged() {
            if (JoysticksChanged != null) {
                JoysticksChanged();
            }
        }

        /// <summary>
        ///     Wir nehmen an, dass der Nutzer diese Werte eingestellt hat
        /// </summary>
        public event Action ResetAutoPause;

        /// <summary>
        /// Raised by UpdateMakro on every fourth wait step of a waiting macro.
        /// </summary>
        protected virtual void OnResetAutoPause() {
            Action handler = ResetAutoPause;
            if (handler != null) {
                handler();
            }
        }

        public event EventHandler AkkuChanged;

        public event EventHandler SystemHerunterfahren;
        public event EventHandler CANBusErrorRegister;

        /// <summary>
        /// Raises CANBusErrorRegister with this instance as sender and empty event arguments.
        /// </summary>
        protected virtual void OnCanBusErrorRegister() {
            EventHandler handler = CANBusErrorRegister;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventCanReset CanReset;

        public event Action PlatinenSoftwareNummernChanged;

        public event Action PlatinenSoftwareNummernItemsChanged;

        public event Action StationierungObjectChanged;

        /// <summary>
        /// Returns the current camera as IKameraCamFlex, or null when it is not one.
        /// </summary>
        public IKameraCamFlex KameraCamFlexSteuern => KameraRenveno as IKameraCamFlex;

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual IFahrwagenNeigung FahrwagenNeigung => null;

        public virtual ITemperatur Temperatur => null;

        /// <summary>
        /// Subclasses switch message handling on or off here. ProcessMsg checks this flag first.
        /// </summary>
        public bool DoProcessMessage {
            get {
                return _doProcessMessage;
            }
            protected set {
                _doProcessMessage = value;
            }
        }

        public ICanMessageProvider CanMessageProvider {
            get {
                return _canMessageProvider;
            }
        }

        public ICanMessageProviderHD CanMessageProviderHD {
            get {
                return _canMessageProviderHD;
            }
        }

        /// <summary>
        /// Each capability view is the current camera cast to that interface. It is therefore null
        /// whenever no camera exists or the camera lacks the capability, and callers must check for
        /// null.
        /// </summary>
        public IKameraMove KameraMove => KameraRenveno as IKameraMove;

        public IKameraVerlaufsmessung KameraVerlaufsmessung => KameraRenveno as IKameraVerlaufsmessung;

        public IKameraAusrichten KameraAusrichten => KameraRenveno as IKameraAusrichten;

        public virtual IKameraSchwenkPos KameraSchwenkPos => KameraRenveno as IKameraSchwenkPos;

        public virtual IKameraInnendruck KameraInnendruck => KameraRenveno as IKameraInnendruck;

        public virtual IKameraTemperatur KameraTemperatur => KameraRenveno as IKameraTemperatur;

        public virtual IKameraFeuchtigkeit KameraFeuchtigkeit => KameraRenveno as IKameraFeuchtigkeit;

        /// <summary>
        /// Null until message 1943 reports the probe and InitOrtungssonde runs.
        /// </summary>
        public Ortungssonde Ortungssonde => ortungssonde;

        public IKameraCamFlex KameraCamFlex => KameraRenveno as IKameraCamFlex;

        public virtual IAbbiegbar KameraAbbiegbar => KameraRenveno as IAbbiegbar;

        public IKameraKreiselsensor KameraKreiselsensor => KameraRenveno as IKameraKreiselsensor;

        public virtual IKameraLasermessung KameraLasermessung => KameraRenveno as IKameraLasermessung;

        public virtual IKameraFocus KameraFocus => KameraRenveno as IKameraFocus;

        public virtual IKameraLicht KameraLicht => KameraRenveno as IKameraLicht;

        public virtual IKameraFernlicht KameraFernlicht => KameraRenveno as IKameraFernlicht;

        public virtual IKameraZoom KameraZoom => KameraRenveno as IKameraZoom;

        /// <summary>
        /// Only subclasses set this number.
        /// </summary>
        public int StudioJoystickNr {
            get {
                return _studioJoystickNr;
            }
            protected set { _studioJoystickNr = value; }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment. ResetStationierung sets it to null, and
        /// InitHaspelUpdateStoss creates it.
        /// </summary>
        public IStoss Stoss {
            get {
                return _stoss;
            }
            set {
                _stoss = value;
                OnPropertyChanged("Stoss");
            }
        }

        /// <summary>
        /// Returns the current distance counter, which may be null.
        /// </summary>
        public virtual IStationierung Stationierung {
            get {
                return this.stationierung;
            }
            // Acts only on a real change. A digital counter starts the one-second watchdog and
            // becomes the watched _stationierungDigital; the timer and its handler are created
            // the first time. Any other counter is stored without a timer.
            protected set {
                if (this.stationierung != value) {
                    if (value is StationierungRenvenoDigital) {
                        if (_timer == null) {
                            _timer = new Timer();
                            _timer.Elapsed += this._timer_Elapsed;
                        }
                        _stationierungDigital = value as StationierungRenvenoDigital;

                        _timer.Interval = 1000;
                        _timer.Start();
                    }

                    this.stationierung = value;

                    OnPropertyChanged("Stationierung");
                }
            }
        }

        /// <summary>
        /// Stops the timer while it checks so that runs do not overlap, and restarts it afterwards.
        /// The stationing is reset only if a digital stationing is being watched, timeouts are not
        /// ignored, no flashing is running, the reel no longer reports as available for the current
        /// image state, and the counter is not the feed variant.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e) {
            _timer?.Stop();
            if ((_stationierungDigital != null)
                && IgnoreMeterzählungTimeOut == false
                && IsFlashing == false
                && !_stationierungDigital.CheckHaspelVerfügbar(_isBildDa)
                && !(this.stationierung is StationierungRenvenoDigitalVorschub)) {
                ResetStationierung();
            }

            _timer?.Start();
        }

        public DateTime LastStationierungChange {
            get {
                return this._lastStationierungChange;
            }
            set {
                this._lastStationierungChange = value;
            }
        }


        /// <summary>
        /// Always false here, and the setter ignores the value. A subclass must override both to
        /// support video switching.
        /// </summary>
        public virtual bool CanSwitchVideo {
            get {
                return false;
            }
            set {
            }
        }

        /// <summary>
        /// Plain stored flag, true by default.
        /// </summary>
        public virtual bool IsVideoHauptkameraAktiv {
            get {
                return _isVideoHauptkameraAktiv;
            }
            set {
                _isVideoHauptkameraAktiv = value;
            }
        }

        /// <summary>
        /// Returns -1 unless a subclass overrides it. The setter discards values.
        /// </summary>
        public virtual int Status {
            get {
                return -1;
            }
            protected set {
            }
        }

        protected virtual VersionsInfo VersionsInfoKabeltrommel {
            get {
                return _versionsInfoKabeltrommel;
            }
        }

        /// <summary>
        /// Only subclasses set this.
        /// </summary>
        public virtual bool StudioJoystickNotCompatible { get; protected set; }

        /// <summary>
        ///     Funktion ist sehr veraltet Aktuell hasFahrwagenOrtungssonde
        /// </summary>
        public virtual bool HasFahrwagenOrtungssonde {
            get {
                return this._hasFahrwagenOrtungssonde;
            }
            // Raises PropertyChanged and OrtungChanged on every assignment, even when the value
            // has not changed.
            set {
                this._hasFahrwagenOrtungssonde = value;

                OnPropertyChanged("HasFahrwagenOrtungssonde");
                if (this.OrtungChanged != null) {
                    OrtungChanged();
                }
            }
        }

        /// <summary>
        ///     Ersetzt hasKameraOrtungssonde
        /// </summary>
        public virtual bool HasKameraOrtungssonde {
            get {
                return this._hasKameraOrtungssonde;
            }
            // Like the crawler flag, it notifies on every assignment. Message handlers often write
            // _hasKameraOrtungssonde directly and so raise no notification.
            set {
                this._hasKameraOrtungssonde = value;

                OnPropertyChanged("HasKameraOrtungssonde");
                if (this.OrtungChanged != null) {
                    OrtungChanged();
                }
            }
        }

        public virtual DateTime? CamRoverMainPlatineVersion {
            get {
                return _camRoverMainPlatineVersion;
            }
            set {
                _camRoverMainPlatineVersion = value;
            }
        }

        /// <summary>
        /// When true, the next message 1793 is dropped and the flag is cleared, so exactly one
        /// reading is skipped.
        /// </summary>
        public virtual bool IgnoriereErsteMeterzählung { get; set; }


        /// <summary>
        /// Reads and writes the count of message 534.
        /// </summary>
        public virtual long Counter534 {
            get {
                return _counter534;
            }
            set {
                _counter534 = value;
            }
        }


        public virtual IEnumerable<VersionsInfo> VersionsInfos {
            get {
                return _versionsInfos;
            }
        }

        /// <summary>
        /// Message 1805 and the HD initialisers write the backing field, and UpdateKamera reads it
        /// to choose between the two cameras that share one type number.
        /// </summary>
        public virtual bool CanLaserMessung {
            get {
                return _canLaserMessung;
            }
            set {
                _canLaserMessung = value;
            }
        }

        public virtual bool CanAbbiegen {
            get {
                return _canAbbiegen;
            }
            set {
                _canAbbiegen = value;
            }
        }

        public virtual bool CanKalibrieren {
            get {
                return _canKalibrieren;
            }

            set {
                _canKalibrieren = value;
            }
        }

        /// <summary>
        /// Unlike the other capability flags, the setter raises PropertyChanged. Message 1805
        /// writes the field directly and so bypasses it.
        /// </summary>
        public virtual bool CanWeißabgleich {
            get {
                return this._canWeißabgleich;
            }
            set {
                this._canWeißabgleich = value;
                OnPropertyChanged("CanWeißabgleich");
            }
        }

        /// <summary>
        /// Holds a camera object, or for the CamRover and HD crawler types the crawler object
        /// itself.
        /// </summary>
        public virtual KameraRenveno KameraRenveno {
            get {
                return this._kameraRenveno;
            }
            // Acts only on a real change. It stores the new camera, raises PropertyChanged for it
            // and for KameraInnendruck, and only then disposes the old camera if that one is
            // IDisposable. Listeners therefore see the new value before the old object is gone.
            // Setting null disposes the current camera.
            protected set {
                if (this._kameraRenveno != value) {
                    IDisposable alteKamera = _kameraRenveno as IDisposable;

                    this._kameraRenveno = value;

                    OnPropertyChanged("KameraRenveno");
                    OnPropertyChanged("KameraInnendruck");

                    if (alteKamera != null) {
                        alteKamera.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// No notification is raised. Handlers set this before CreateStationierung so that the
        /// subclass sees the new kind.
        /// </summary>
        public virtual RenvenoMeterzählungen LastHaspelArtNr {
            get {
                return _lastHaspelArtNr;
            }
            set {
                if (_lastHaspelArtNr != value) {
                    _lastHaspelArtNr = value;
                }
            }
        }

        /// <summary>
        /// The currently running macro. Only this class and subclasses replace it.
        /// </summary>
        public IMakroBefehl Makro {
            get {
                return _makro;
            }
            protected set { _makro = value; }
        }

        /// <summary>
        /// Pending macros in first-in, first-out order. A concurrent queue is used, so enqueueing
        /// in AddMakro and dequeuing in VerarbeiteMakro need no lock.
        /// </summary>
        protected ConcurrentQueue<IMakroBefehl> _makroBefehle = new ConcurrentQueue<IMakroBefehl>();

        /// <summary>
        /// Set by messages 1931 and 1943 and cleared on image loss. UpdateKamera's outer switch
        /// reads it.
        /// </summary>
        public virtual RenvenoFahrwägen LastFwArtNr {
            get {
                return _lastFwArtNr;
            }
            set {
                _lastFwArtNr = value;
            }
        }

        public virtual RenvenoKameras LastKameraArtNr {
            get {
                return _lastKameraArtNr;
            }
            // Raises PropertyChanged only on a change. It does not rebuild the camera; that
            // happens only when UpdateKamera runs.
            set {
                if (_lastKameraArtNr != value) {
                    _lastKameraArtNr = value;
                    OnPropertyChanged("LastKameraArtNr");
                }
            }
        }

        /// <summary>
        /// Get-only and never assigned here, so it is null unless a subclass overrides it.
        /// </summary>
        public virtual IExterneTexteinblendung ExterneTexteinblendung {
            get;
        }

        /// <summary>
        /// Stored flag, true by default.
        /// </summary>
        public virtual bool BildWegStromWeg {
            get {
                return _bildWegStromWeg;
            }
            set {
                _bildWegStromWeg = value;
            }
        }

        /// <summary>
        /// A serial of 0 removes the key. Any other value builds a new key with the fixed key
        /// number of this board.
        /// </summary>
        public void SetDigitalKeySteuerPlatineProfi4(int seriennummer) {
            if (seriennummer != 0) {
                this._digitalKeySteuerPlatineProfi4 = new DigitalKey(168427530, seriennummer);
            } else {
                this._digitalKeySteuerPlatineProfi4 = null;
            }
        }

        /// <summary>
        /// Same as the control board, but with the power board's own fixed key number.
        /// </summary>
        public void SetDigitalKeyPowerPlatineProfi4(int seriennummer) {
            if (seriennummer != 0) {
                this._digitalKeyPowerPlatineProfi4 = new DigitalKey(168427531, seriennummer);
            } else {
                this._digitalKeyPowerPlatineProfi4 = null;
            }
        }

        /// <summary>
        /// Virtual so that subclasses can clear extra version data as well.
        /// </summary>
        protected virtual void ClearVersionsInfos() {
            _versionsInfos.Clear();
        }

        /// <summary>
        /// Both providers are required. The joystick timer is created only here, and
        /// JoystickPressed relies on it.
        /// </summary>
        protected CCanBus(ICanMessageProvider canMessageProvider, ICanMessageProviderHD canMessageProviderHD) {
            if (canMessageProvider == null) {
                throw new ArgumentNullException("canMessageProvider");
            }

            if (canMessageProviderHD == null) {
                throw new ArgumentNullException("canMessageProviderHD");
            }

            _canMessageProvider = canMessageProvider;
            _canMessageProviderHD = canMessageProviderHD;

            _timerJoystickPressed = new Timer(300);
            _timerJoystickPressed.Elapsed += this._timerJoystickPressed_Elapsed;
        }

        /// <summary>
        /// Sets neither provider nor the joystick timer.
        /// </summary>
        protected CCanBus() {
        }

        /// <summary>
        /// Implemented by subclasses. Callers set LastHaspelArtNr first and read Stationierung
        /// right after the call, so the new counter must be assigned before it returns.
        /// </summary>
        public abstract void CreateStationierung();

        /// <summary>
        /// Passes null as event arguments.
        /// </summary>
        protected virtual void OnKameraChanged() {
            KameraChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Rebuilds the camera and crawler objects from LastFwArtNr and LastKameraArtNr, keeps or
        /// recreates the stationing, and finally switches the locating probe off.
        /// </summary>
        protected void UpdateKamera() {
            lock (_updateKameraLockObject) {
                // Clearing the camera first goes through the property setter, which disposes the
                // old camera. The init methods below therefore always build fresh objects.
                this.KameraRenveno = null;
                this.fahrwagenRenveno = null;

                // Records whether a crawler object was built, so that FahrwagenChanged fires once
                // at the end, after the stationing exists.
                bool neueFahrwagenHardware = false;

                // The crawler type is checked first. The CAMROVER and FW_HD crawlers also act as
                // the camera, so the camera switch below runs only for no crawler or a small
                // crawler.
                switch (this.LastFwArtNr) {
                    case RenvenoFahrwägen.CAMROVER: {
                        if (this.FahrwagenRenveno == null) {
                            InitCamRover();
                            // A CamRover always counts distance on the crawler drum.
                            this.LastHaspelArtNr = RenvenoMeterzählungen.FAHRWAGEN_TROMMEL;
                            neueFahrwagenHardware = true;
                        }

                        break;
                    }

                    case RenvenoFahrwägen.FW_HD: {
                        if (this.FahrwagenRenveno == null) {
                            InitFwHD();
                            neueFahrwagenHardware = true;
                        }
                        break;
                    }

                    case RenvenoFahrwägen.NONE:
                    case RenvenoFahrwägen.FWKLEIN:
                    case RenvenoFahrwägen.FWKLEIN_NEU:

                        // Small crawler types get their crawler object here and then still go
                        // through the camera switch, because that crawler object is not also
                        // stored as the camera.
                        if ((this.LastFwArtNr == RenvenoFahrwägen.FWKLEIN) ||
                            (this.LastFwArtNr == RenvenoFahrwägen.FWKLEIN_NEU)) {
                            if (this.FahrwagenRenveno == null) {
                                InitFwKlein();
                                this.LastHaspelArtNr = RenvenoMeterzählungen.FAHRWAGEN_TROMMEL;
                                neueFahrwagenHardware = true;
                            }
                        }

                        // Type numbers not listed here, including UNKNOWN, build nothing. The
                        // fallback further down then creates a default camera if no crawler exists
                        // either.
                        switch (this.LastKameraArtNr) {
                            case RenvenoKameras.CAM_FLEX: {
                                InitKameraRenvenoCamFlex();
                                break;
                            }

                            case RenvenoKameras.CAM_FLEX_HD:
                            case RenvenoKameras.CAM_FLEX_HD_DEBUG: {
                                InitKameraRenvenoCamFlexHD();
                                break;
                            }

                            case RenvenoKameras.K35_HD: {
                                InitKameraRenvenoK35HD();
                                break;
                            }

                            case RenvenoKameras.K50_HD:
                            case RenvenoKameras.K50_HD_DEBUG: {
                                InitKameraRenvenoK50HD();
                                break;
                            }

                            case RenvenoKameras.K60_HD: {
                                InitKameraRenvenoK60HD();
                                break;
                            }
                            case RenvenoKameras.K61_HD: {
                                InitKameraRenvenoK61HD();
                                break;
                            }

                            case RenvenoKameras.K70_HD: {
                                InitKameraRenvenoK70HD();
                                break;
                            }

                            case RenvenoKameras.K70_HR07_K70_L: {
                                // The laser capability from message 1805 decides between the two
                                // cameras that share this type number.
                                if (CanLaserMessung) {
                                    InitKameraRenvenoK70L();
                                }
                                else {
                                    InitKameraRenvenoK70();
                                }

                                break;
                            }

                            case RenvenoKameras.K70_PLUS:
                            case RenvenoKameras.K70_PLUS_2022: {
                                InitKameraRenvenoK70Plus();
                                break;
                            }

                            case RenvenoKameras.K50:
                            case RenvenoKameras.K50_V2: {
                                InitKameraRenvenoK50();
                                break;
                            }

                            // A CamRover camera number also builds the crawler object, even when
                            // LastFwArtNr did not report a crawler.
                            case RenvenoKameras.CAMROVER: {
                                InitCamRover();
                                this.LastHaspelArtNr = RenvenoMeterzählungen.FAHRWAGEN_TROMMEL;
                                break;
                            }

                            case RenvenoKameras.KM50:
                            case RenvenoKameras.KM50_V2: {
                                InitKameraKM();
                                break;
                            }

                            case RenvenoKameras.K28: {
                                InitKameraK28();
                                break;
                            }
                            case RenvenoKameras.K28_HD: {
                                InitKameraRenvenoK28HD();
                                break;
                            }

                            case RenvenoKameras.K60: {
                                InitKameraRenvenoK60();
                                break;
                            }
                            case RenvenoKameras.MS_SURFACE: {
                                InitKameraRenvenoSurface();
                                break;
                            }
                        }

                        break;
                }

                // This only sets _isHD and never clears it; BearbeiteBildWeg resets it on image
                // loss.
                if (this.KameraRenveno is IKameraHD) {
                    _isHD = true;
                }

                // A crawler or digital stationing survives a camera rebuild. Any other counter, or
                // none, is recreated through CreateStationierung.
                var createNeueStationierung = true;

                if (Stationierung != null) {
                    if (Stationierung is StationierungRenvenoFahrwagen) {
                        createNeueStationierung = false;
                    }
                    else if (Stationierung is StationierungRenvenoDigital) {
                        createNeueStationierung = false;
                    }
                }

                if (createNeueStationierung) {
                    this.CreateStationierung();
                }

                // Fallback when nothing was recognised. After this call a camera object exists
                // unless a crawler was built.
                if ((this.KameraRenveno == null) && (this.fahrwagenRenveno == null)) {
                    this.KameraRenveno = new KameraRenvenoK35(this);
                }

                // Carries the white-balance capability learned from message 1805 over to the newly
                // built camera.
                if (this.CanWeißabgleich && (this.KameraRenveno != null)) {
                    this.KameraRenveno.CanWeißabgleich = true;
                }

                // Sends the probe-off message after every rebuild, the same message
                // ortungssonde_ModusChanged sends for mode AUS.
                this.SendToCan(CanMessageProvider.GetOrtungssonde(false));

                // Fires last, after the stationing has been kept or created.
                if (neueFahrwagenHardware) {
                    OnFahrwagenChanged();
                }
            }
        }

        /// <summary>
        /// Subscribes to the light and white-balance events so that the camera's changes go out on
        /// the bus.
        /// </summary>
        private void InitKameraRenvenoK50() {
            this.KameraRenveno = new KameraRenvenoK50(this);

            KameraLicht.SetCamLicht += this.KameraLicht_SetCamLicht;

            this.KameraRenveno.WeißabgleichAutomatischChanged += this.kameraRenveno_WeißabgleichAutomatischChanged;
        }

        /// <summary>
        /// Connects the camera's mode, calibration, light, zero-position and focus events to their
        /// bus messages, and passes on whether message 1805 reported calibration support.
        /// </summary>
        private void InitKameraRenvenoCamFlex() {
            this.KameraRenveno = null;
            this.KameraRenveno = new KameraRenvenoCamFlex(this);
            ((KameraRenvenoCamFlex)this.KameraRenveno).SetCamFlexModusChange += PeripherieBus_SetCamFlexModusChange;
            ((KameraRenvenoCamFlex)this.KameraRenveno).SetKalibrierungChange += PeripherieBus_SetKalibrierungChange;
            ((KameraRenvenoCamFlex)this.KameraRenveno).SetCamLicht += PeripherieBus_SetCamLicht;
            ((KameraRenvenoCamFlex)this.KameraRenveno).SetCamFlexMotornullpositionAnfahren +=
                PeripherieBus_SetCamFlexMotornullpositionAnfahren;
            KameraFocus.SetCamFocus += KameraFocus_SetCamFocus;
            ((KameraRenvenoCamFlex)this.KameraRenveno).IsKalibrierbar = CanKalibrieren;
            this.KameraRenveno.WeißabgleichAutomatischChanged += kameraRenveno_WeißabgleichAutomatischChanged;
        }

        private void InitKameraRenvenoSurface() {
            this.KameraRenveno = null;
            var kameraSurface = new KameraRenvenoSurface(this);
            this.KameraRenveno = kameraSurface;
        }

        /// <summary>
        /// Builds a new HD camera with either the debug or the normal address and requests its
        /// calibration values. If a camera of this kind already exists, it instead resets the
        /// hold-mode movement to the last X and Y position.
        /// </summary>
        private void InitKameraRenvenoCamFlexHD() {
            if (!(this.KameraRenveno is KameraRenvenoCamFlexHD)) {
                this.KameraRenveno = null;
                IP_Devices ipAdresse = IP_Devices.CAM_FLEX_HD;
                if (this.LastKameraArtNr == RenvenoKameras.CAM_FLEX_HD_DEBUG) {
                    ipAdresse = IP_Devices.CAM_FLEX_HD_DEBUG;
                }

                KameraRenvenoCamFlexHD camFlexHD = new KameraRenvenoCamFlexHD(this, ipAdresse);
                this.KameraRenveno = camFlexHD;
                this.GetKalibrierungswerte(ipAdresse);
            }
            else {
                KameraRenvenoCamFlexHD camFlexHD = this.KameraRenveno as KameraRenvenoCamFlexHD;
                if (camFlexHD != null) {
                    camFlexHD.KameraHaltebetriebMove.Reset(camFlexHD.LastX, camFlexHD.LastY, true);
                }
            }
        }

        /// <summary>
        /// Does nothing without an HD provider. Otherwise it takes the focus and light calibration
        /// request and addresses it to the given device.
        /// </summary>
        private void GetKalibrierungswerte(IP_Devices ipDevice) {
            if (this.CanMessageProviderHD != null) {
                var canMsg = this.CanMessageProviderHD.GetKalibrierungswerteFokusLicht();
                canMsg.IP_ADDRESS = (uint)ipDevice;
                this.SendToCan(canMsg);
            }
        }

        /// <summary>
        /// Creates the camera only if none of this kind exists. Unlike the other HD models, it
        /// requests no calibration values.
        /// </summary>
        private void InitKameraRenvenoK28HD() {
            if (!(this.KameraRenveno is KameraRenvenoK28HD)) {
                this.KameraRenveno = null;
                var ipAdresse = IP_Devices.K28_HD;

                var k28HD = new KameraRenvenoK28HD(this, ipAdresse);
                this.KameraRenveno = k28HD;
            }

        }

        /// <summary>
        /// Right after construction the object is never null, so probe support comes either from
        /// the new object itself or from an earlier report stored in HasKameraOrtungssonde.
        /// </summary>
        private void InitKameraRenvenoK35HD() {
            if (!(this.KameraRenveno is KameraRenvenoK35HD)) {
                this.KameraRenveno = null;
                var ipAdresse = IP_Devices.K35_HD;

                var k35HD = new KameraRenvenoK35HD(this, ipAdresse);
                this.KameraRenveno = k35HD;

                if ((k35HD != null && k35HD.HasOrtung) || HasKameraOrtungssonde) {
                    k35HD.HasOrtung = true;
                }

                // The early return skips the hold-mode reset that is meant for an existing camera
                // only.
                this.GetKalibrierungswerte(ipAdresse);
                return;
            }

            var vorhandeneKamera = this.KameraRenveno as KameraRenvenoK35HD;
            if (vorhandeneKamera != null) {
                vorhandeneKamera.KameraHaltebetriebMove.Reset(vorhandeneKamera.LastX, vorhandeneKamera.LastY, true);
            }

        }

        /// <summary>
        /// The debug type number switches the address to the debug device entry.
        /// </summary>
        private void InitKameraRenvenoK50HD() {
            if (!(this.KameraRenveno is KameraRenvenoK50HD)) {
                this.KameraRenveno = null;
                IP_Devices ipAdresse = IP_Devices.K50_HD;
                if (_lastKameraArtNr == RenvenoKameras.K50_HD_DEBUG) {
                    ipAdresse = IP_Devices.CAM_FLEX_HD_DEBUG;
                }

                KameraRenvenoK50HD k50HD = new KameraRenvenoK50HD(this, ipAdresse);
                this.KameraRenveno = k50HD;

                if ((k50HD != null && k50HD.HasOrtung) || HasKameraOrtungssonde) {
                    k50HD.HasOrtung = true;
                }

                this.GetKalibrierungswerte(ipAdresse);
            }
            else {
                KameraRenvenoK50HD vorhandeneKamera = this.KameraRenveno as KameraRenvenoK50HD;
                if (vorhandeneKamera != null) {
                    vorhandeneKamera.KameraHaltebetriebMove.Reset(vorhandeneKamera.LastX, vorhandeneKamera.LastY, true);
                }
            }
        }

        /// <summary>
        /// Laser measurement is marked as available in both branches, so calling this again keeps
        /// the flag set.
        /// </summary>
        private void InitKameraRenvenoK60HD() {
            if (!(this.KameraRenveno is KameraRenvenoK60HD)) {
                this.KameraRenveno = null;
                IP_Devices ipAdresse = IP_Devices.K60_HD;
                KameraRenvenoK60HD k60HD = new KameraRenvenoK60HD(this, ipAdresse);
                this.KameraRenveno = k60HD;

                this.GetKalibrierungswerte(ipAdresse);
            }
            else {
                KameraRenvenoK60HD k60HD = this.KameraRenveno as KameraRenvenoK60HD;
                if (k60HD != null) {
                    k60HD.KameraHaltebetriebMove.Reset(k60HD.LastX, k60HD.LastY, true);
                }
            }

            CanLaserMessung = true;
        }

        /// <summary>
        /// Aligns the camera both when it is created and when it already exists.
        /// </summary>
        private void InitKameraRenvenoK61HD() {
            if (!(this.KameraRenveno is KameraRenvenoK61HD)) {
                this.KameraRenveno = null;
                IP_Devices ipAdresse = IP_Devices.K61_HD;
                KameraRenvenoK61HD k61 = new KameraRenvenoK61HD(this, ipAdresse);
                this.KameraRenveno = k61;
                this.GetKalibrierungswerte(ipAdresse);
                k61.Ausrichten();
            }
            else {
                (this.KameraRenveno as KameraRenvenoK61HD)?.Ausrichten();
            }

            CanLaserMessung = true;
        }

        /// <summary>
        /// Also requests the laser distance list with length 304. Its answers are decoded under ID
        /// 1927 into PixelEntfernungs.
        /// </summary>
        private void InitKameraRenvenoK70HD() {
            if (!(this.KameraRenveno is KameraRenvenoK70HD)) {
                this.KameraRenveno = null;
                IP_Devices ipAdresse = IP_Devices.K70_HD;
                KameraRenvenoK70HD k70 = new KameraRenvenoK70HD(this, ipAdresse);
                this.KameraRenveno = k70;
                this.GetKalibrierungswerte(ipAdresse);
                this.GetLasermessungListe(ipAdresse, 304);
                k70.Ausrichten();
            }
            else {
                (this.KameraRenveno as KameraRenvenoK70HD)?.Ausrichten();
            }

            CanLaserMessung = true;
        }

        /// <summary>
        /// The type check looks at the camera property because the HD crawler object is stored in
        /// both fields. It also marks the crawler probe as present, requests 650 laser distances
        /// and aligns the crawler.
        /// </summary>
        private void InitFwHD() {
            if (!(this.KameraRenveno is FahrwagenRenvenoHD)) {
                this.KameraRenveno = null;
                HasFahrwagenOrtungssonde = true;
                var ipAdresse = IP_Devices.F200;

                var fahrwagenHd = new FahrwagenRenvenoHD(this, ipAdresse);
                fahrwagenRenveno = fahrwagenHd;
                this.KameraRenveno = fahrwagenHd;

                this.GetKalibrierungswerte(ipAdresse);
                this.GetLasermessungListe(ipAdresse, 650);

                fahrwagenHd.Ausrichten();
            }

        }
        /// <summary>
        /// Sends ID 0x787, which is 1927 in decimal, the same ID that ProcessMsg decodes into pixel
        /// distances. LEN is 0, and the count travels in P0. The message goes to the given device
        /// address.
        /// </summary>
        private void GetLasermessungListe(IP_Devices ipDevice, short length) {
            var canMsgLaserPixelEntfernungsanforderung = new CANMsg(8) {
                ID = 0x787,
                LEN = 0,
                P0 = length,
                IP_ADDRESS = (uint)ipDevice
            };
            this.SendToCan(canMsgLaserPixelEntfernungsanforderung);
        }

        /// <summary>
        /// Forwards the camera's automatic white-balance switch to the bus.
        /// </summary>
        private void kameraRenveno_WeißabgleichAutomatischChanged(bool isAuto) {
            this.SendToCan(CanMessageProvider.GetWeißabgleichMessage(isAuto));
        }

        private void PeripherieBus_SetKalibrierungChange(short obj) {
            this.SendToCan(CanMessageProvider.GetKalibrierungMessage(obj));
        }

        private void PeripherieBus_SetCamFlexMotornullpositionAnfahren() {
            this.SendToCan(CanMessageProvider.GetCamFlexMotornullpositionAnfahren());
        }

        /// <summary>
        /// Chooses the message by the current mode. Both hold modes send the same message, any
        /// other mode sends nothing, and the method returns silently without a camera of that kind.
        /// </summary>
        private void PeripherieBus_SetCamFlexMove(double x, double y) {
            if (KameraCamFlexSteuern == null) {
                return;
            }

            switch (KameraCamFlexSteuern.AktCamFlexModus) {
                case CamFlexModus.NORMAL: {
                    this.SendToCan(CanMessageProvider.GetJoystickPostitionChanged(x, y));
                    break;
                }

                case CamFlexModus.HALTEBETRIEB: {
                    this.SendToCan(CanMessageProvider.GetJoystickPositionChangedHaltebetrieb(x, y));
                    break;
                }

                case CamFlexModus.HALTEBETRIEB_Z: {
                    this.SendToCan(CanMessageProvider.GetJoystickPositionChangedHaltebetrieb(x, y));
                    break;
                }
            }
        }

        /// <summary>
        /// Mode AN sends the probe frequency, and mode AUS sends the off message. Other modes send
        /// nothing.
        /// </summary>
        private void ortungssonde_ModusChanged(OrtungssondeModus modus, short frequenz) {
            switch (modus) {
                case OrtungssondeModus.AN: {
                    this.SendToCan(CanMessageProvider.GetOrtungssonde(frequenz));
                    break;
                }

                case OrtungssondeModus.AUS: {
                    this.SendToCan(CanMessageProvider.GetOrtungssonde(false));
                    break;
                }
            }
        }

        private void PeripherieBus_SetCamLicht(short value) {
            this.SendToCan(CanMessageProvider.GetLichtChanged(value));
        }

        private void PeripherieBus_SetCamFlexModusChange(CamFlexModus modus, double par1) {
            this.SendToCan(CanMessageProvider.GetCamFlexModusMessage(modus, par1));
        }

        /// <summary>
        /// The camera itself raises probe mode changes. The probe flag is written to the field, so
        /// neither OrtungChanged nor PropertyChanged fires.
        /// </summary>
        private void InitKameraKM() {
            KameraRenvenoKM50 kameraKM50 = new KameraRenvenoKM50(this);
            this.KameraRenveno = kameraKM50;
            kameraKM50.SetCamLicht += this.KameraLicht_SetCamLicht;
            kameraKM50.SetZoomGeschwindigkeit += kameraKM50_SetZoomGeschwindigkeit;
            kameraKM50.ModusChanged += ortungssonde_ModusChanged;
            this._hasKameraOrtungssonde = true;
        }

        private void InitKameraK28() {
            KameraRenvenoK28 kameraK28 = new KameraRenvenoK28(this);
            this.KameraRenveno = kameraK28;
        }

        /// <summary>
        /// Sends the zoom speed narrowed to a short.
        /// </summary>
        private void kameraKM50_SetZoomGeschwindigkeit(int obj) {
            this.SendToCan(CanMessageProvider.GetZoomGeschwindigkeitMessage((short)obj));
        }

        /// <summary>
        /// Probe support is copied from HasKameraOrtungssonde before the object becomes the current
        /// camera.
        /// </summary>
        private void InitKameraRenvenoK70() {
            KameraRenvenoK70 kameraK70 = new KameraRenvenoK70(this);
            kameraK70.HasOrtung = HasKameraOrtungssonde;

            this.KameraRenveno = kameraK70;

            KameraLicht.SetCamLicht += this.KameraLicht_SetCamLicht;
            KameraFocus.SetCamFocus += KameraFocus_SetCamFocus;
        }

        /// <summary>
        /// Keeps probe support from an existing camera of the base type, or from an earlier report.
        /// It is read before the new object replaces the old one.
        /// </summary>
        private void InitKameraRenvenoK70L() {
            KameraRenvenoK70L kameraK70 = new KameraRenvenoK70L(this);
            KameraRenvenoK70 kameraK70temp = this.KameraRenveno as KameraRenvenoK70;
            if (kameraK70temp != null && kameraK70temp.HasOrtung || HasKameraOrtungssonde) {
                kameraK70.HasOrtung = true;
            }

            this.KameraRenveno = kameraK70;

            KameraLicht.SetCamLicht += this.KameraLicht_SetCamLicht;
            KameraFocus.SetCamFocus += KameraFocus_SetCamFocus;
        }

        /// <summary>
        /// White balance is always enabled for this model. The second type number also hides the
        /// light display.
        /// </summary>
        private void InitKameraRenvenoK70Plus() {
            KameraRenvenoK70Plus kameraK70Plus = new KameraRenvenoK70Plus(this);
            kameraK70Plus.CanWeißabgleich = true;
            if (HasKameraOrtungssonde) {
                kameraK70Plus.HasOrtung = true;
            }

            if (LastKameraArtNr == RenvenoKameras.K70_PLUS_2022) {
                kameraK70Plus.DisableLichtAnzeige = true;
            }

            this.KameraRenveno = kameraK70Plus;

            KameraLicht.SetCamLicht += this.KameraLicht_SetCamLicht;
            KameraFocus.SetCamFocus += KameraFocus_SetCamFocus;
        }

        /// <summary>
        /// The new object's own probe flag, or an earlier report, enables probe support.
        /// </summary>
        private void InitKameraRenvenoK60() {
            KameraRenvenoK60 kameraK60 = new KameraRenvenoK60(this);
            if (kameraK60 != null && kameraK60.HasOrtung || HasKameraOrtungssonde) {
                kameraK60.HasOrtung = true;
            }

            this.KameraRenveno = kameraK60;

            KameraLicht.SetCamLicht += this.KameraLicht_SetCamLicht;
            KameraFocus.SetCamFocus += KameraFocus_SetCamFocus;
        }

        /// <summary>
        /// Builds the small crawler. A saved offset is restored only when a crawler stationing with
        /// the crawler as master exists and the last crawler stationing save is older than the last
        /// image loss. Afterwards the 96 V supply is switched on.
        /// </summary>
        private void InitFwKlein() {
            fahrwagenRenveno = new FahrwagenRenvenoKlein(this);

            if ((this.Stationierung != null) && (this._lastStationierungFahrwagen < this._lastBildWeg)) {
                StationierungRenvenoFahrwagen fahrwagen = this.Stationierung as StationierungRenvenoFahrwagen;
                if ((fahrwagen != null) && (fahrwagen.Master == StationierungMaster.Fahrwagen)) {
                    fahrwagen.StationierungOffset = this._lastOffsetValue + this._lastStationierungHaspel;
                }
            }

            this.SendToCan(CanMessageProvider.Get96VStromMessage(true));
        }

        /// <summary>
        /// The crawler is stored in both fields. IsInitialized is cleared when a drum version is
        /// known, but it is set to true again before the speed reset, so it always ends up true.
        /// The speed is zeroed before the offset is restored and the 96 V supply is switched on.
        /// </summary>
        private void InitCamRover() {
            FahrwagenRenveno camrover = new FahrwagenRenveno(this);
            fahrwagenRenveno = camrover;
            this.KameraRenveno = camrover;

            if (VersionsInfoKabeltrommel != null) {
                camrover.IsInitialized = false;
            }

            camrover.HasOrtungssonde = HasFahrwagenOrtungssonde;

            if ((this.CamRoverMainPlatineVersion != null) &&
                (this.CamRoverMainPlatineVersion >= new DateTime(2012, 6, 20))) {
                camrover.Version = 2;
            }

            camrover.IsInitialized = true;
            camrover.SetMillimeterProSekundeStudio(0, 0);

            if ((this.Stationierung != null) && (this._lastStationierungFahrwagen < this._lastBildWeg)) {
                StationierungRenvenoFahrwagen fahrwagen = this.Stationierung as StationierungRenvenoFahrwagen;
                if ((fahrwagen != null) && (fahrwagen.Master == StationierungMaster.Fahrwagen)) {
                    fahrwagen.StationierungOffset = this._lastOffsetValue + this._lastStationierungHaspel;
                }
            }

            this.SendToCan(CanMessageProvider.Get96VStromMessage(true));
        }

        /// <summary>
        ///     Event wird geworfen wenn der Magnet Sensor für den Gradwinkel einen Wert geliefert hat.
        /// </summary>
        public event Action<int?> GradMagnetSensorChanged;

        /// <summary>
        /// Stores the value only when it differs, but raises the event on every call, including for
        /// null.
        /// </summary>
        public void SendGradMagnetSensorChanged(int? val) {
            if (this.GradMagnetSensor != val) {
                this.GradMagnetSensor = val;
            }

            GradMagnetSensorChanged?.Invoke(val);
        }

        /// <summary>
        ///     Event wird geworfen wenn der Magnet Sensor für den Gradwinkel einen Wert geliefert hat.
        /// </summary>
        public event Action<int?> StatusMagnetSensorChanged;

        /// <summary>
        /// Same pattern as the angle sensor: the value is stored only on change, and the event
        /// fires every time.
        /// </summary>
        public void SendeStatusMagnetSensorChanged(int? statusMagnetSensor) {
            if (this.StatusMagnetSensor != statusMagnetSensor) {
                this.StatusMagnetSensor = statusMagnetSensor;
            }

            StatusMagnetSensorChanged?.Invoke(statusMagnetSensor);
        }

        /// <summary>
        /// Records the time of the loss, stops the crawler, clears all capabilities and device
        /// types, drops the camera (kept for IPeripherieFremdhersteller implementations), the
        /// crawler and the probe, and empties the board list.
        /// </summary>
        public void BearbeiteBildWeg() {
            this._lastBildWeg = DateTime.Now;
            if (this.fahrwagenRenveno != null) {
                this.fahrwagenRenveno.SetMillimeterProSekundeStudio(0, 0);
            }

            this._isHD = false;
            CanLaserMessung = false;
            this.CanAbbiegen = false;
            this.CanWeißabgleich = false;
            this.LastFwArtNr = RenvenoFahrwägen.NONE;
            this.LastKameraArtNr = RenvenoKameras.UNKNOWN;
            if (!(this is IPeripherieFremdhersteller)) {
                this.KameraRenveno = null;
            }

            this.fahrwagenRenveno = null;

            this.DisposeOrtungssonde();

            if (this.PlatinenSoftwareNummern != null) {
                this.PlatinenSoftwareNummern.Clear();
            }
        }

        /// <summary>
        /// Throttles the version query. It is sent only when more than one second has passed since
        /// the previous call, because _updateKamera is refreshed on every call. Calls at 0, 0.5,
        /// 1.0 and 1.6 s therefore send just once, at 0. A following call at 3.0 s sends again.
        /// </summary>
        public void BearbeiteBildDa() {
            var jetzt = DateTime.Now;

            if (_lastKameraArtNr != RenvenoKameras.MS_SURFACE) {
                //Die Kamera-Art nicht bei jeder Meterzählung neu abfragen, sonst kommt je Meterzählung eine Platinen Version.
                if (this._updateKamera != null) {
                    if ((jetzt - this._updateKamera)?.TotalSeconds > 1) //nur jede Sekunde das updaten auslösen ;-)
                    {
                        this.SendeVersionsAbfrage();
                    }
                }
                else {
                    this.SendeVersionsAbfrage();
                }

                this._updateKamera = jetzt;
            }
        }

        /// <summary>
        /// Empties the old answers at once and sends the query after 200 ms on a one-shot timer,
        /// which stops and disposes itself. Message 1943 handling then refills _versionsInfos.
        /// </summary>
        protected void SendeVersionsAbfrage() {
            ClearVersionsInfos();
            var timer = new Timer(200);
            timer.Elapsed += (sender, args) => {
                timer.Stop();

                if (CanMessageProvider != null) {
                    this.SendToCan(CanMessageProvider.GetAbfrageGruppeTypVersion());
                }

                timer.Dispose();
            };
            timer.Start();
        }

        /// <summary>
        /// Unsubscribes before dropping the probe, so the old probe can no longer send mode
        /// messages through this bus.
        /// </summary>
        public void DisposeOrtungssonde() {
            if (ortungssonde != null) {
                ortungssonde.ModusChanged -= this.ortungssonde_ModusChanged;
                ortungssonde = null;
            }
        }

        /// <summary>
        /// Creates a new probe, forwards its mode changes to the bus and raises OrtungChanged.
        /// </summary>
        public void InitOrtungssonde() {
            ortungssonde = new Ortungssonde(this);
            ortungssonde.ModusChanged += this.ortungssonde_ModusChanged;

            OrtungChanged?.Invoke();
        }

        /// <summary>
        /// Same message as PeripherieBus_SetCamLicht. The non-articulated camera models use this
        /// one.
        /// </summary>
        private void KameraLicht_SetCamLicht(short value) {
            this.SendToCan(CanMessageProvider.GetLichtChanged(value));
        }

        private void KameraFocus_SetCamFocus(short proz) {
            this.SendToCan(CanMessageProvider.GetFocusChanged(proz));
        }

        public event Action OrtungChanged;

        /// <summary>
        /// Requires a running Makro. A macro that no longer waits is finished; a cancelled macro
        /// also empties the queue. Otherwise the wait step is counted, and AutoPause is reset when
        /// the count before the increment is 0, 4, 8 and so on.
        /// </summary>
        protected void UpdateMakro() {
            if (!Makro.Wait) {
                Makro = null;
                return;
            }

            if (Makro.IsAbbruch) {
                Makro = null;
                _makroBefehle.Clear();
                return;
            }

            if ((Makro.WaitCount % 4) == 0) {
                OnResetAutoPause();
            }


            Makro.WaitCount++;
        }

        /// <summary>
        /// Dequeues and starts macros one after another and stops at the first one that has to
        /// wait. Example: for the queue A (no wait), B (wait), C, this sends A and B, keeps B as
        /// Makro and leaves C queued until UpdateMakro clears B and this method runs again.
        /// </summary>
        protected void VerarbeiteMakro() {
            while (_makroBefehle.Count > 0) {
                IMakroBefehl temp = null;
                var success = _makroBefehle.TryDequeue(out temp);
                if (success) {
                    Makro = temp;
                    this.Makro.SendeCanBefehle();

                    // A head-positioning macro also carries a focus value. It is applied to the
                    // camera after the macro's messages have been sent.
                    if ((this.Makro as KameraK70PositioniereKameraKopf) != null) {
                        KameraK70PositioniereKameraKopf makroTemp = (KameraK70PositioniereKameraKopf)this.Makro;
                        if (this.KameraFocus != null) {
                            KameraFocus.Focus = makroTemp.Fokus;
                        }
                    }

                    // An alignment macro for the crawler also switches its high beam off.
                    if ((this.Makro as FahrwagenPositioniereKameraKopf) != null) {
                        FahrwagenPositioniereKameraKopf makroTemp =
                            (FahrwagenPositioniereKameraKopf)this.Makro;
                        if (makroTemp.IsAusrichten && this.FahrwagenRenveno != null) {
                            FahrwagenRenveno fahrwagenRenveno = this.FahrwagenRenveno as FahrwagenRenveno;
                            if (fahrwagenRenveno != null && fahrwagenRenveno.IsFernlicht) {
                                fahrwagenRenveno.IsFernlicht = false;
                            }
                        }
                    }

                    // A waiting macro stays as Makro and blocks the rest of the queue.
                    if (Makro.Wait) {
                        break;
                    }
                }
                else {
                    // If TryDequeue finds nothing, Makro is cleared and the loop checks Count
                    // again.
                    Makro = null;
                }
            }
        }

        /// <summary>
        ///     Löscht alle Makros.
        /// </summary>
        public void ClearMakros() {
            // Marks the running macro as cancelled before dropping it, so any code still holding
            // the object sees IsAbbruch.
            if (Makro != null) {
                Makro.IsAbbruch = true;
            }

            Makro = null;
            _makroBefehle.Clear();
        }

        /// <summary>
        ///     Fügt ein Makro hinzu.
        /// </summary>
        /// <param name="befehl">Der Makrobefehl</param>
        public virtual void AddMakro(IMakroBefehl befehl) {
            // A vertical-circle macro is dropped if one of the same kind is already running or
            // queued. Any other macro is bound to this bus and both providers and queued. Nothing
            // runs until VerarbeiteMakro is called.
            if (CheckMakroCancel(befehl)) {
                return;
            }

            befehl.SetPeripherie(this, CanMessageProvider, CanMessageProviderHD);
            this._makroBefehle.Enqueue(befehl);
        }

        /// <summary>
        ///     Fügt ein NoopMakro hinzu. Verwendung für Simulatorpanels.
        /// </summary>
        /// <param name="action">Aktion die nach den Makros durchgeführt wird</param>
        public virtual void DoAfterMakros(Action action) {
            // Queues a no-op macro that carries the action, so the action runs after every macro
            // queued before it.
            if (action == null) {
                throw new ArgumentNullException("action");
            }

            this.AddMakro(new NoopMakroBefehl(action));
        }

        /// <summary>
        /// Returns true only for the two vertical-circle macro kinds, and only when one of the same
        /// kind is current or queued. Enumerating the concurrent queue reads a snapshot of it.
        /// </summary>
        protected bool CheckMakroCancel(IMakroBefehl befehl) {
            if (befehl is KameraK70VertikalerKreis) {
                if (Makro is KameraK70VertikalerKreis) {
                    return true;
                }

                foreach (var item in _makroBefehle) {
                    if (item is KameraK70VertikalerKreis) {
                        return true;
                    }
                }
            } else if (befehl is FahrwagenVertikalerKreis) {
                if (Makro is FahrwagenVertikalerKreis) {
                    return true;
                }

                foreach (var item in _makroBefehle) {
                    if (item is FahrwagenVertikalerKreis) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The defaults do nothing and report failure. Transport subclasses override them.
        /// </summary>
        public virtual void Close() {
        }

        public virtual bool Open() {
            return false;
        }

        public virtual bool Open(bool remoteOpen, string ip, int port, bool sendJoystickOverEthernet,
                bool sendUsbToCanOverEthernet) {
            return false;
        }

        public AkkuRenveno AkkuRenveno {
            get {
                return this._akkuRenveno;
            }
            // Ignores an assignment of the same instance. Otherwise it stores the object and
            // raises PropertyChanged.
            set {
                if (_akkuRenveno == value) {
                    return;
                }

                _akkuRenveno = value;
                OnPropertyChanged("AkkuRenveno");
            }
        }

        /// <summary>
        /// Read-only view of the crawler field. Only the init methods and BearbeiteBildWeg change
        /// it.
        /// </summary>
        public FahrwagenRenvenoBase FahrwagenRenveno {
            get {
                return this.fahrwagenRenveno;
            }
        }

        /// <summary>
        /// Raises ReceivedCanMsgEx when someone is subscribed.
        /// </summary>
        protected void OnReceivedCanMsgEx(CANMsgEx cANMsgEx) {
            if (ReceivedCanMsgEx != null) {
                ReceivedCanMsgEx(cANMsgEx);
            }
        }

        /// <summary>
        /// Decodes a single message by ID. Most cases act only on an object of the matching type
        /// and ignore the message otherwise. Handlers for unknown IDs do not exist, so such
        /// messages are dropped silently.
        /// </summary>
        public void ProcessMsg(CANMsg aMsg) {
            if (!DoProcessMessage) {
                return;
            }

            // The parameters default to 0 and are read only when LEN covers their two bytes. With
            // LEN 4, p0 and p1 are filled and p2 and p3 stay 0. Several cases below read aMsg.P0
            // to P3 directly and so bypass this guard.
            short p0 = 0;
            short p1 = 0;
            short p2 = 0;
            short p3 = 0;
            if (aMsg.LEN >= 2) {
                p0 = aMsg.P0;
            }

            if (aMsg.LEN >= 4) {
                p1 = aMsg.P1;
            }

            if (aMsg.LEN >= 6) {
                p2 = aMsg.P2;
            }

            if (aMsg.LEN >= 8) {
                p3 = aMsg.P3;
            }

            // During flashing only IDs 0, 7 and 8 are forwarded. Everything else, device detection
            // included, is dropped until IsFlashing is reset.
            if (IsFlashing) {
                if (aMsg.ID == 0 || aMsg.ID == 7 || aMsg.ID == 8) {
                    if (ReceivedCanBus != null) {
                        ReceivedCanBus(aMsg);
                    }
                }

                return;
            }

            switch (aMsg.ID) {
                // Raw forwarding for listeners of ReceivedCanBus, the same IDs that pass during
                // flashing.
                case 0:
                case 7:
                case 8: {
                    if (ReceivedCanBus != null) {
                        ReceivedCanBus(aMsg);
                    }

                    break;
                }

                case 1: {
                    if (CanReset != null) {
                        CanReset();
                    }

                    break;
                }

                // Decoding of the operating hours is left to BetriebsstundenInfo.
                case 6: {
                    var info = new BetriebsstundenInfo(aMsg);
                    if (BetriebsstundenInfoReceived != null) {
                        BetriebsstundenInfoReceived(info);
                    }

                    break;
                }

                // Passes all four raw words to a crawler stationing regardless of LEN.
                case 19: {
                    var fahrwagen = this.Stationierung as StationierungRenvenoFahrwagen;
                    if (fahrwagen != null) {
                        fahrwagen.SetLastLeistung(aMsg.P0, aMsg.P1, aMsg.P2, aMsg.P3);
                    }

                    break;
                }

                // Data for one wheel, accepted only from full 8-byte messages. A CamRover stores
                // speed, voltage, current and stationing word and notifies. The small crawler
                // stores its stationing word negated. In both cases the crawler stationing
                // receives p3/100, so p3 = 250 gives 2.50.
                case 20: {
                    if (this.fahrwagenRenveno != null) {
                        if (aMsg.LEN == 8) {
                            var camRover = this.fahrwagenRenveno as FahrwagenRenveno;
                            if (camRover != null) {
                                camRover.VL_Drehzahl = p0;
                                camRover.VL_Spannung = p1;
                                camRover.VL_Strom = p2;
                                camRover.VL_Stationierung = p3;
                                camRover.SendVLChanged();

                                if (this.Stationierung is StationierungRenvenoFahrwagen) {
                                    decimal stationierungVL = ((decimal)p3 / 100);
                                    ((StationierungRenvenoFahrwagen)this.Stationierung).SetStationierungRadVL(
                                        stationierungVL);
                                }
                            }
                            else {
                                var fwKlein = this.fahrwagenRenveno as FahrwagenRenvenoKlein;
                                if (fwKlein != null) {
                                    fwKlein.L_Drehzahl = p0;
                                    fwKlein.L_Spannung = p1;
                                    fwKlein.L_Strom = p2;
                                    fwKlein.L_Stationierung = (short)-p3;

                                    if (this.Stationierung is StationierungRenvenoFahrwagen) {
                                        decimal stationierungL = ((decimal)p3 / 100);
                                        ((StationierungRenvenoFahrwagen)this.Stationierung).SetStationierungRadL(
                                            stationierungL);
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                // For the small crawler, speed, voltage and stationing word are negated while
                // current is not, and the speed is recomputed after this wheel. Its stationing
                // receives -p3/100, so p3 = -150 gives 1.50.
                case 21: {
                    if (this.fahrwagenRenveno != null) {
                        if (aMsg.LEN == 8) {
                            var camRover = this.fahrwagenRenveno as FahrwagenRenveno;
                            if (camRover != null) {
                                camRover.VR_Drehzahl = p0;
                                camRover.VR_Spannung = p1;
                                camRover.VR_Strom = p2;
                                camRover.VR_Stationierung = p3;
                                camRover.SendVRChanged();

                                if (this.Stationierung is StationierungRenvenoFahrwagen) {
                                    decimal stationierungVR = ((decimal)p3 / 100);
                                    ((StationierungRenvenoFahrwagen)this.Stationierung).SetStationierungRadVR(
                                        stationierungVR);
                                }
                            }
                            else {
                                var fwKlein = this.fahrwagenRenveno as FahrwagenRenvenoKlein;
                                if (fwKlein != null) {
                                    fwKlein.R_Drehzahl = (short)-p0;
                                    fwKlein.R_Spannung = (short)-p1;
                                    fwKlein.R_Strom = p2;
                                    fwKlein.R_Stationierung = (short)-p3;
                                    fwKlein.BerechneIstGeschwindigkeit();

                                    if (this.Stationierung is StationierungRenvenoFahrwagen) {
                                        decimal stationierungR = ((decimal)-p3 / 100);
                                        ((StationierungRenvenoFahrwagen)this.Stationierung).SetStationierungRadR(
                                            stationierungR);
                                    }
                                }
                            }
                        }
                    }

                    break;
                }

                // CamRover only. It stores the wheel data and forwards p3/100 to a crawler
                // stationing.
                case 23: {
                    if (this.fahrwagenRenveno != null) {
                        if (aMsg.LEN == 8) {
                            var camRover = this.fahrwagenRenveno as FahrwagenRenveno;
                            if (camRover != null) {
                                camRover.HR_Drehzahl = p0;
                                camRover.HR_Spannung = p1;
                                camRover.HR_Strom = p2;
                                camRover.HR_Stationierung = p3;
                                camRover.SendHRChanged();

                                if (this.Stationierung is StationierungRenvenoFahrwagen) {
                                    decimal stationierungHR = ((decimal)p3 / 100);
                                    ((StationierungRenvenoFahrwagen)this.Stationierung).SetStationierungRadHR(
                                        stationierungHR);
                                }
                            }
                        }
                    }

                    break;
                }

                // CamRover only. The speed is recomputed after this wheel's data has been stored.
                case 27: {
                    if (this.fahrwagenRenveno != null) {
                        if (aMsg.LEN == 8) {
                            var camRover = this.fahrwagenRenveno as FahrwagenRenveno;
                            if (camRover != null) {
                                camRover.HL_Drehzahl = p0;
                                camRover.HL_Spannung = p1;
                                camRover.HL_Strom = p2;
                                camRover.HL_Stationierung = p3;
                                camRover.SendHLChanged();

                                camRover.BerechneIstGeschwindigkeit();

                                if (this.Stationierung is StationierungRenvenoFahrwagen) {
                                    decimal stationierungHL = ((decimal)p3 / 100);
                                    ((StationierungRenvenoFahrwagen)this.Stationierung).SetStationierungRadHL(
                                        stationierungHL);
                                }
                            }
                        }
                    }

                    break;
                }

                // A crawler stationing flags overload only for 4-byte messages with both words
                // zero.
                case 102: {
                    if ((stationierung is StationierungRenvenoFahrwagen) && (aMsg.LEN == 4)) {
                        if ((p0 == 0) && (p1 == 0)) {
                            var fahrwagen = ((StationierungRenvenoFahrwagen)stationierung);
                            fahrwagen.SetÜberlastDetected();
                        }
                    }

                    break;
                }

                // Resets the crawler's joystick values only for an 8-byte message with p0 = 1 and
                // all other words zero.
                case 514: {
                    if ((aMsg.LEN == 8) && (p0 == 1) && (p1 == 0) && (p2 == 0) && (p3 == 0)) {
                        if (fahrwagenRenveno != null) {
                            fahrwagenRenveno.ResetJoystickValues();
                        }
                    }

                    break;
                }

                // The same word p0 is passed as the angle and stored as the diameter.
                case 526: {
                    if (fahrwagenRenveno != null) {
                        var fwTemp = fahrwagenRenveno as FahrwagenRenveno;
                        if (fwTemp != null) {
                            fwTemp.SetzeWinkel(p0);
                            fwTemp.Durchmesser = p0;
                        }
                        else {
                            var fwhdTemp = fahrwagenRenveno as FahrwagenRenvenoHD;
                            if (fwhdTemp != null) {
                                fwhdTemp.SetzeWinkel(p0);
                                fwhdTemp.Durchmesser = p0;
                            }
                        }
                    }
                    break;
                }

                case 534: {
                    _counter534++;
                    break;
                }
                // Values in tenths: p0 = 125 gives 12.5. Only the HD crawler uses this message.
                case 540: {
                    var fw = fahrwagenRenveno as FahrwagenRenvenoHD;
                    if (fw != null) {
                        fw.IstKippWinkelGrad = (float)p0 / 10;
                        fw.IstDrehWinkelGrad = (float)p1 / 10;
                        fw.HubWinkelIst = (double)p2 / 10;
                    }
                    break;
                }
                // p0 in tenths per second: p0 = 35 gives 3.5.
                case 555: {
                    var fw = this.Stationierung as StationierungRenvenoFahrwagen;
                    if (fw != null) {
                        fw.GeschwindigkeitProSekunde = (double)p0 / 10;
                    }

                    break;
                }

                // CamRover only. The four words are stored as light, focus, analogue zoom and
                // digital zoom.
                case 594: {
                    if (fahrwagenRenveno != null) {
                        var newStyle = fahrwagenRenveno as FahrwagenRenveno;
                        if (newStyle != null) {
                            newStyle.AktLicht = p0;
                            newStyle.Focus = p1;
                            newStyle.AktAnalogZoom = p2;
                            newStyle.AktDigitalZoom = p3;
                        }
                    }

                    break;
                }

                // Only p0 = 1 starts the alignment macro of the HD crawler.
                case 600: {
                    if (p0 == 1) {
                        var fwHd = fahrwagenRenveno as FahrwagenRenvenoHD;
                        if (fwHd != null) {
                            fwHd.MakroAusrichten();
                        }
                    }

                    break;
                }

                // Raw tilt is stored as it comes and also in tenths, so p0 = -35 gives Neigung
                // -3.5. The HD crawler reads p2 and p3 as further tenths. The other crawler kinds
                // read them as voltage and current.
                case 769: {
                    if (fahrwagenRenveno != null) {
                        fahrwagenRenveno.Chassis_Neigung = p0;
                        fahrwagenRenveno.Neigung = ((decimal)p0) / 10;
                        var fw = fahrwagenRenveno as FahrwagenRenvenoHD;
                        if (fw != null) {
                            fw.Chassis_Druck = p1;
                            fw.Chassis_Neigung_Bno = ((decimal)p2) / 10;
                            fw.Chassis_Horizont_Bno = ((decimal)p3) / 10;
                            fw.SendChassisChanged();
                        }
                        else {
                            var kk = fahrwagenRenveno;
                            kk.Chassis_Druck = p1;
                            kk.Chassis_Spannung = p2;
                            kk.Chassis_Strom = p3;
                            kk.SendChassisChanged();
                        }
                    }

                    break;
                }

                // Builds a 3D point from three raw words without scaling. Words beyond LEN are 0.
                case 772: {
                    if (fahrwagenRenveno != null) {
                        var newHorizont = new Point3D(p0, p1, p2);
                        var kk = fahrwagenRenveno;
                        if (kk != null) {
                            kk.Horizont = newHorizont;
                        }
                    }

                    break;
                }

                // CamRover only. The exposure is stored in tenths: p1 = 125 gives 12.5.
                case 773: {
                    if (fahrwagenRenveno != null) {
                        var newCamRover = this.fahrwagenRenveno as FahrwagenRenveno;
                        if (newCamRover != null) {
                            newCamRover.KopfTemperatur = p0;
                            newCamRover.Belichtungszeit = ((double)p1) / 10;
                            newCamRover.AnalogMode = p2;
                            newCamRover.AktBildHelligkeit = p3;
                        }
                    }

                    break;
                }

                // The HD crawler reads the raw P0 to P2 directly. A CamRover uses only p0, as
                // camera temperature.
                case 774: {
                    if (fahrwagenRenveno != null) {
                        var fwHd = this.fahrwagenRenveno as FahrwagenRenvenoHD;
                        if (fwHd != null) {
                            fwHd.LichtBelichtungszeit = aMsg.P0;
                            fwHd.LichtFernlicht = aMsg.P1;
                            fwHd.LichtNahlicht = aMsg.P2;
                        }
                        else {
                            var newStyle = fahrwagenRenveno as FahrwagenRenveno;
                            if (newStyle != null) {
                                newStyle.KameraTemperatur = p0;
                            }
                        }
                    }

                    break;
                }

                // The first battery message creates the battery object and raises AkkuChanged
                // once. The remaining three values are always passed as -1.
                case 790: {
                    if (this.AkkuRenveno == null) {
                        this.AkkuRenveno = new AkkuRenveno();
                        AkkuChanged?.Invoke(this, null);
                    }

                    this.AkkuRenveno.SetAkkuChanged(p0, p1, p2, -1, -1, -1);
                    break;
                }
                // Ignored until a battery message (790) has created the battery object.
                case 795: {
                    this.AkkuRenveno?.SetMaxAkkuCapazität(p0);
                    break;
                }

                // Handles four combinations. (1,0) and (1,2) raise SystemHerunterfahren with false
                // or true in the sender slot; (3,0) shows a battery warning and (3,2) a battery
                // error. Any other pair is ignored.
                case 800: {
                    if ((p0 == 1) && (p1 == 0)) {
                        SystemHerunterfahren?.Invoke(false, null);
                    }
                    else if ((p0 == 1) && (p1 == 2)) {
                        SystemHerunterfahren?.Invoke(true, null);
                    }
                    else if ((p0 == 3) && (p1 == 0)) {
                        if (this.AkkuRenveno != null) {
                            this.AkkuRenveno.SetAkkuShowWarnung();
                        }
                    }
                    else if ((p0 == 3) && (p1 == 2)) {
                        if (this.AkkuRenveno != null) {
                            this.AkkuRenveno.SetAkkuShowError();
                        }
                    }

                    break;
                }

                // Temperature comes in tenths. The drift is p1 relative to p0 in percent and needs
                // LEN of at least 4 and a positive p0, for example p0 = 250 and p1 = 5 give 2.
                case 1302: {
                    if (KameraKreiselsensor != null) {
                        this.KameraKreiselsensor.Temperatur = ((double)p0) / 10;
                    }

                    if ((aMsg.LEN >= 4) && (p0 > 0)) {
                        double value = (((double)p1) / ((double)p0) * 100);
                        TemperaturDriftValueChanged?.Invoke((int)value);
                    }

                    break;
                }

                // Applies the minimum, standard and maximum focus plus the brightness to HD
                // cameras that support focus calibration, then notifies once.
                case 1402: {
                    var fokusKalibriert = this.KameraRenveno as IKameraHDFokusKalibriert;
                    if (fokusKalibriert != null) {
                        fokusKalibriert.MinFokus = aMsg.P0;
                        fokusKalibriert.StandardFokus = aMsg.P1;
                        fokusKalibriert.MaxFokus = aMsg.P2;
                        fokusKalibriert.Helligkeit = aMsg.P3;
                        fokusKalibriert.SendFokusMinMaxStandardChanged();
                    }

                    break;
                }

                // Passes p0 and p1 raw and p2 in tenths.
                case 1424: {
                    if (KameraKreiselsensor != null) {
                        KameraKreiselsensor.KreiselInfo = new KreiselInfo(p0, p1, ((double)p2) / 10);
                    }

                    break;
                }

                // Digital reel reading. Without a stationing one is created with the kind
                // HASPEL_CAMEASY and neu is false, so this first reading only seeds the usage
                // baseline and is not counted as movement.
                case 1536:
                case 1811: {
                    bool neu = true;
                    if (this.Stationierung == null) {
                        LastHaspelArtNr = RenvenoMeterzählungen.HASPEL_CAMEASY;
                        this.CreateStationierung();

                        StationierungRenvenoDigital haspelVorschubDigital =
                            this.Stationierung as StationierungRenvenoDigital;
                        if (haspelVorschubDigital != null) {
                            haspelVorschubDigital.IPAdresse =
                                (IP_Devices)aMsg.IP_ADDRESS;
                        }

                        neu = false;
                    }

                    // The reading is P1 in hundredths, or P0 for the K28HD camera. P1 = 1234 gives
                    // 12.34.
                    decimal stationierungDigital = (((decimal)aMsg.P1) / (decimal)100);
                    if (this.KameraRenveno is KameraRenvenoK28HD) {
                        stationierungDigital = (((decimal)aMsg.P0) / (decimal)100);
                    }

                    AddToUsageStatistic(neu, stationierungDigital);

                    _lastStationierung = (double)stationierungDigital;
                    if (this.Stationierung != null) {
                        this.Stationierung.SetStationierungHaspel(stationierungDigital);
                    }

                    // The reel configuration is updated only after Init_HD_Haspel_Konfig has
                    // created it.
                    var digitalKonfig = HdHaspelKonfig;
                    digitalKonfig?.Update(aMsg);

                    break;
                }

                // Climate values: temperature in tenths, pressure raw and humidity in tenths.
                case 1790: {
                    short p0Version = aMsg.P0;
                    short p1Version = aMsg.P1;
                    short p2Version = aMsg.P2;

                    if (KameraTemperatur != null) {
                        double convP0 = ((double)p0Version) / 10;
                        // Above 20 the K61 temperature is lowered by 0.375 per unit over 20. A raw
                        // 300 gives 30.0, minus 3.75, which makes 26.25.
                        if (this.KameraTemperatur is KameraRenvenoK61HD && convP0 > 20) {
                            double dif = 0.375 * (convP0 - 20);
                            convP0 -= dif;
                        }

                        this.KameraTemperatur.Temperatur = convP0;
                    }

                    if (KameraInnendruck != null) {
                        this.KameraInnendruck.InnendruckMBarAkt = p1Version;
                    }

                    if (KameraFeuchtigkeit != null) {
                        this.KameraFeuchtigkeit.Feuchtigkeit = (((double)p2Version) / 10);
                    }

                    break;
                }

                // Older counter message. It is ignored while meter messages are switched off, once
                // message 1798 or 1799 has been seen, or exactly once when
                // IgnoriereErsteMeterzählung is set.
                case 1793: {
                    if (!this._ignoreAllCanBusMeter && !this._benutzteNeueMeterzählung) {
                        if (!IgnoriereErsteMeterzählung) {
                            if (this.Stationierung != null) {
                                decimal aktMeter;
                                // Four bytes hold a 32-bit value with its 16-bit words swapped, in
                                // thousandths. DATA 00 00 39 30 becomes 39 30 00 00, that is
                                // 12345, which gives 12.345.
                                if (aMsg.LEN == 4) {
                                    aktMeter =
                                        (((decimal)
                                            BitConverter.ToInt32(
                                                new byte[] { aMsg.DATA[2], aMsg.DATA[3], aMsg.DATA[0], aMsg.DATA[1] }, 0)) /
                                                (decimal)1000);
                                }
                                else {
                                    // Two bytes are read big-endian in hundredths. DATA 04 D2
                                    // gives 1234, which is 12.34.
                                    aktMeter =
                                        (((decimal)BitConverter.ToInt16(new byte[] { aMsg.DATA[1], aMsg.DATA[0] }, 0)) /
                                            (decimal)100);
                                }

                                this.Stationierung.SetStationierungHaspel(aktMeter);
                            }
                            else {
                                // No stationing yet. LEN decides between drum and standard
                                // counting. The reading itself is dropped, and the next message
                                // fills the new stationing.
                                if (aMsg.LEN == 4) {
                                    this._connectTimeKabeltrommel = DateTime.UtcNow;
                                    LastHaspelArtNr = RenvenoMeterzählungen.FAHRWAGEN_TROMMEL;
                                }
                                else {
                                    LastHaspelArtNr = RenvenoMeterzählungen.STANDARD;
                                }

                                this._checkBildDa = true;
                                CreateStationierung();
                                SendKameraStrom(true);
                            }
                        }
                        else {
                            IgnoriereErsteMeterzählung = false;
                        }
                    }

                    break;
                }

                case 1795: {
                    if (KameraSchwenkPos != null) {
                        var schwenkPos = this.KameraRenveno as IKameraSchwenkPos;
                        if (!(KameraSchwenkPos is FahrwagenRenvenoBase)) {
                            var kk70 = this.KameraRenveno as KameraRenvenoK70;
                            if (kk70 != null) {
                                double intervall = kk70.MaxSchwenkWinkel * 10d / 100d;
                                double minZusatzBeleuchtung = intervall * -1;
                                double intervallZusatzLicht = kk70.MaxSchwenkWinkel - intervall;
                                if (p0 > intervall || p0 < minZusatzBeleuchtung) {
                                    short absSchwenk = Math.Abs(p0);
                                    double schwenkLicht = ((kk70.MaxSchwenkWinkel - absSchwenk) * 100 /
                                                           intervallZusatzLicht);
                                    if (schwenkLicht < 0) {
                                        schwenkLicht = 0;
                                    }

                                    kk70.SetZusatzBeleuchtung(schwenkLicht);
                                }

                                KameraSchwenkPos.SchwenkWinkel = p0;
                            }
                            else if (schwenkPos != null) {
                                schwenkPos.SchwenkWinkel = p0;
                            }
                        }
                    }

                    if (this.FahrwagenRenveno != null) {
                        var fwTemp = this.FahrwagenRenveno as FahrwagenRenveno;
                        if (fwTemp != null) {
                            fwTemp.SendKopfRichtung(p0, p1, p2, p3);
                        }
                    }

                    break;
                }

                case 1796: {
                    if (KameraSchwenkPos != null) {
                        KameraSchwenkPos.DrehWinkel = p0;
                    }

                    var schwenkkopfHD = this.KameraRenveno as KameraRenvenoSchwenkkopfHD;
                    if (schwenkkopfHD != null) {
                        schwenkkopfHD.MotorSteigungZehntelGrad = p1;
                        schwenkkopfHD.MotorRotationGrad = p0;
                        schwenkkopfHD.DrehWinkelBeiWechselInFallrohr = p2;
                    }
                    else {
                        var fwHd = this.KameraRenveno as FahrwagenRenvenoHD;
                        if (fwHd != null) {
                            fwHd.Kopf_Neigung_Bno = (decimal)p2 / 10;
                        }
                    }

                    break;
                }

                case 1797: {
                    if (KameraInnendruck != null) {
                        this.KameraInnendruck.InnendruckMBarAkt = p0;
                    }

                    break;
                }

                // Newer counter message. It marks the new counting as used, which turns message
                // 1793 off. While a digital feed is connected it is ignored.
                case 1798: {
                    if (!this._ignoreAllCanBusMeter && !this._digitalVorschubAngeschlossen) {
                        this._benutzteNeueMeterzählung = true;

                        if (this.Stationierung != null) {
                            this.LastStationierungChange = DateTime.Now;
                            decimal stationierung_MeterGesamt;
                            switch (aMsg.LEN) {
                                // Unlike message 1793, two bytes are read little-endian here. DATA
                                // D2 04 gives 1234, which is 12.34.
                                case 2: {
                                    stationierung_MeterGesamt =
                                        (((decimal)BitConverter.ToInt16(new byte[] { aMsg.DATA[0], aMsg.DATA[1] }, 0)) /
                                            (decimal)100);
                                    break;
                                }

                                case 4: {
                                    stationierung_MeterGesamt =
                                        (((decimal)
                                            BitConverter.ToInt32(
                                                new byte[] { aMsg.DATA[2], aMsg.DATA[3], aMsg.DATA[0], aMsg.DATA[1] }, 0)) /
                                                (decimal)1000);
                                    this._connectTimeKabeltrommel = DateTime.UtcNow;
                                    // A 4-byte reading while the kind is still STANDARD switches
                                    // to drum counting and recreates the stationing. The reading
                                    // is then applied to the new stationing.
                                    if (LastHaspelArtNr == RenvenoMeterzählungen.STANDARD) {
                                        LastHaspelArtNr = RenvenoMeterzählungen.FAHRWAGEN_TROMMEL;
                                        CreateStationierung();
                                        SendKameraStrom(true);
                                    }

                                    break;
                                }

                                case 8: {
                                    stationierung_MeterGesamt =
                                        (((decimal)
                                            BitConverter.ToInt32(
                                                new byte[] { aMsg.DATA[2], aMsg.DATA[3], aMsg.DATA[0], aMsg.DATA[1] }, 0)) /
                                                (decimal)1000);
                                    this._connectTimeKabeltrommel = DateTime.UtcNow;
                                    // An 8-byte reading while the kind is still STANDARD switches
                                    // to the HD drum.
                                    if (LastHaspelArtNr == RenvenoMeterzählungen.STANDARD) {
                                        LastHaspelArtNr = RenvenoMeterzählungen.KR_HD;
                                        CreateStationierung();
                                        SendKameraStrom(true);
                                    }

                                    break;
                                }

                                // Any other length throws out of ProcessMsg, so the caller must
                                // handle NotSupportedException.
                                default: {
                                    throw new NotSupportedException("CanID: 1798 LEN: " + aMsg.LEN);
                                }
                            }

                            // Applies the reading to the stationing that is current now, which may
                            // be the one just created above.
                            this.Stationierung.SetStationierungHaspel(stationierung_MeterGesamt);
                        }
                        else {
                            //Digitale Meterzählung kommt an.. Stationierung erstellen, wenn das Bild da ist
                            this._connectTimeKabeltrommel = DateTime.UtcNow;
                            // No stationing yet. Only the kind is chosen (HD drum for eight bytes,
                            // drum otherwise), the stationing is created and camera power is
                            // switched on. This reading is not applied.
                            this._checkBildDa = true;
                            if (aMsg.LEN == 8) {
                                this.LastHaspelArtNr = RenvenoMeterzählungen.KR_HD;
                            }
                            else {
                                this.LastHaspelArtNr = RenvenoMeterzählungen.FAHRWAGEN_TROMMEL;
                            }

                            this.CreateStationierung();
                            SendKameraStrom(true);
                        }
                    }

                    break;
                }

                // External wheel counter. It works only with an external-counter stationing and
                // adds or subtracts the distance from p0 pulses.
                case 1799: {
                    if (!this._ignoreAllCanBusMeter) {
                        this._benutzteNeueMeterzählung = true;
                        if ((this.Stationierung != null) &&
                            (this.Stationierung is StationierungExterneMeterzaehlung)) {
                            StationierungExterneMeterzaehlung stationierungExterneMeterzaehlung =
                                (StationierungExterneMeterzaehlung)this.Stationierung;
                            // Circumference is ExtMeterzRadUmfang times pi over 100. With 10, 100
                            // pulses per turn and p0 = 50: 10 × pi / 100 = 0.314, and 50 × 0.314 /
                            // 100 = 0.157, which is subtracted when IsRückwärts is set.
                            double extMeterzRadumfang =
                                (stationierungExterneMeterzaehlung.ExtMeterzRadUmfang * Math.PI / 100);
                            decimal strecke = (decimal)((p0 * extMeterzRadumfang) /
                                (double)stationierungExterneMeterzaehlung.ExtMeterzPulseProU);

                            decimal neueStationierung = this.Stationierung.StationierungMeter +
                                (this.Stationierung.IsRückwärts ? -strecke : strecke);

                            // p1 = 1 sets the stationing to zero instead of adding the pulses.
                            if (p1 == 1) {
                                neueStationierung = 0;
                            }

                            this.stationierung.SetStationierungMeter(neueStationierung);
                        }
                    }

                    break;
                }

                // Knick and view angles, all in tenths. The non-HD articulated camera needs LEN 6
                // or 8 and uses the fourth word (gyro angle) only with LEN 8.
                case 1800: {
                    if (this.KameraCamFlex != null) {
                        if ((aMsg.LEN != 6) && (aMsg.LEN != 8)) {
                            break;
                        }

                        double blickWinkel = (p0 / 10d);
                        double winkel = (p1 / 10d);
                        double neigung = (p2 / 10d);
                        double winkelKreisel = (p3 / 10d);

                        this.KameraCamFlex.BlickWinkel = blickWinkel;
                        this.KameraCamFlex.BlickwinkelBereich = this.GetBlickwinkelBereich(blickWinkel, winkel);
                        this.KameraCamFlex.Bereich = this.GetBereich(blickWinkel);
                        this.KameraCamFlex.Neigung = neigung;

                        if (aMsg.LEN == 8) {
                            this.KameraCamFlex.WinkelKreisel = winkelKreisel;
                        }

                        this.KameraCamFlex.Winkel = winkel;
                    }
                    else {
                        // Otherwise only the HD articulated camera is handled. LEN decides the
                        // layout, and any other length changes nothing.
                        var camFlexHD = this.KameraRenveno as KameraRenvenoCamFlexHD;
                        if (camFlexHD == null) {
                            break;
                        }

                        // LEN 4: one knick angle split evenly between front and back. p0 = 300
                        // gives a Winkel of 30.0 and 15.0 for each half.
                        if (aMsg.LEN == 4) {
                            double winkel = (p0 / 10d);
                            double blickWinkel = (p1 / 10d);

                            camFlexHD.BlickWinkel = blickWinkel;
                            camFlexHD.BlickwinkelBereich = GetBlickwinkelBereich(blickWinkel, winkel);
                            camFlexHD.Bereich = this.GetBereich(blickWinkel);
                            camFlexHD.Winkel = winkel;
                            camFlexHD.KnickWinkelHinten = (winkel / 2);
                            camFlexHD.BlickWinkelHinten = blickWinkel;
                            camFlexHD.KnickWinkelVorne = (winkel / 2);
                            camFlexHD.BlickWinkelVorne = blickWinkel;
                        }
                        else if (aMsg.LEN == 8) {
                            double knickVorne = (p0 / 10d);
                            double blickVorne = (p1 / 10d);
                            double knickHinten = (p2 / 10d);
                            double blickHinten = (p3 / 10d);
                            // The total knick angle is the sum of both knick values. Area and zone
                            // come from the second view and knick pair.
                            camFlexHD.Winkel = knickVorne + knickHinten;
                            camFlexHD.BlickWinkel = blickHinten;
                            camFlexHD.BlickwinkelBereich = GetBlickwinkelBereich(blickHinten, knickHinten);
                            camFlexHD.Bereich = this.GetBereich(blickHinten);
                            camFlexHD.KnickWinkelHinten = knickVorne;
                            camFlexHD.BlickWinkelHinten = blickVorne;
                            camFlexHD.KnickWinkelVorne = knickHinten;
                            camFlexHD.BlickWinkelVorne = blickHinten;
                        }

                        else if (aMsg.LEN == 6) {
                            //Hier kommt die relative Blickrichtung für die Kammmera zum Kopf
                            double blick = (p0 / 10d);
                            // LEN 6: p1 is the knick angle of the whole downpipe, split evenly.
                            // The view angle p0 is used for front and back alike.
                            double winkelGanzesFallrohr = (p1 / 10d);
                            double layerWinkel = (p2 / 10d);

                            camFlexHD.BlickWinkel = blick;
                            camFlexHD.BlickwinkelBereich = GetBlickwinkelBereich(blick, winkelGanzesFallrohr);
                            camFlexHD.Bereich = this.GetBereich(blick);

                            camFlexHD.Winkel = (winkelGanzesFallrohr);
                            camFlexHD.KnickWinkelHinten = (winkelGanzesFallrohr / 2);
                            camFlexHD.BlickWinkelHinten = blick;
                            camFlexHD.KnickWinkelVorne = (winkelGanzesFallrohr / 2);
                            camFlexHD.BlickWinkelVorne = blick;
                        }
                    }

                    break;
                }

                // Both bits 1 and 4 of p0 must be set. Then p1 = 1 enables white balance, and p1 =
                // 2 sets the type to K50 only while the type is still unknown. In that second case
                // p2 = -1 also hides the light display of the current K70 Plus object.
                case 1803: {
                    if (((p0 & 5) == 5) && (p1 == 1)) {
                        _canWeißabgleich = true;
                        if (this.KameraRenveno != null) {
                            this.KameraRenveno.CanWeißabgleich = true;
                        }
                    }
                    else if (((p0 & 5) == 5) && (p1 == 2)) {
                        //Kamera ist eine K50
                        if (_lastKameraArtNr == RenvenoKameras.UNKNOWN) {
                            LastKameraArtNr = RenvenoKameras.K50;
                        }

                        if (p2 == -1) {
                            KameraRenvenoK70Plus k70plus = this.KameraRenveno as KameraRenvenoK70Plus;
                            if (k70plus != null) {
                                k70plus.DisableLichtAnzeige = true;
                            }
                        }
                    }

                    break;
                }

                // Capability bits in p0: 1 laser, 2 articulation, 4 white balance, 8 calibration.
                // Example p0 = 5: laser and white balance on, articulation cleared if it was set.
                // Turning on laser or articulation also changes LastKameraArtNr. Calibration is
                // never switched off here.
                case 1805: {
                    bool needsUpdate = false;

                    if ((p0 & 1) == 1) {
                        if ((_canLaserMessung == false) ||
                            (_lastKameraArtNr != RenvenoKameras.K70_HR07_K70_L)) {
                            //KameraRenveno noch nicht angelegt
                            _canLaserMessung = true;
                            LastKameraArtNr = RenvenoKameras.K70_HR07_K70_L;
                            needsUpdate = true;
                        }
                    }
                    else {
                        if (_canLaserMessung) {
                            _canLaserMessung = false;
                            needsUpdate = true;
                        }
                    }

                    if ((p0 & 2) == 2) {
                        if ((_canAbbiegen == false) || (_lastKameraArtNr != RenvenoKameras.CAM_FLEX)) {
                            _canAbbiegen = true;
                            LastKameraArtNr = RenvenoKameras.CAM_FLEX;
                            needsUpdate = true;
                        }
                    }
                    else {
                        if (_canAbbiegen) {
                            _canAbbiegen = false;
                            needsUpdate = true;
                        }
                    }

                    if ((p0 & 4) == 4) {
                        if (_canWeißabgleich == false) {
                            _canWeißabgleich = true;
                            if (this.KameraRenveno != null) {
                                this.KameraRenveno.CanWeißabgleich = true;
                            }

                            needsUpdate = true;
                        }
                    }
                    else {
                        if (_canWeißabgleich) {
                            _canWeißabgleich = false;

                            if (this.KameraRenveno != null) {
                                this.KameraRenveno.CanWeißabgleich = false;
                            }

                            needsUpdate = true;
                        }
                    }

                    if ((p0 & 8) == 8) {
                        if (KameraKreiselsensor != null) {
                            KameraKreiselsensor.IsKalibrierbar = true;
                        }

                        _canKalibrieren = true;
                    }

                    // Raises KameraChanged only when a capability actually changed, so that
                    // listeners can rebuild the camera.
                    if (needsUpdate) {
                        OnKameraChanged();
                    }

                    break;
                }

                // Rotation values in tenths, taken from P0 and P3. The two middle words are not
                // read.
                case 1806: {
                    float layer10 = aMsg.P0 / 10f;
                    float rotation10 = aMsg.P3 / 10f;

                    KameraRenvenoHD kkkhd = this.KameraRenveno as KameraRenvenoHD;
                    if (kkkhd != null) {
                        kkkhd.KameraYAchseVerdrehung = layer10;
                        kkkhd.KameraRotation = rotation10;
                    }

                    break;
                }

                #region Gravitätssensoren für die Kamera

                // Gravity and magnetic values in thousandths. The HD camera ignores an all-zero
                // message. The HD crawler takes every message, including all-zero ones.
                case 1807: {
                    var xGrav = aMsg.P2 / 1000f;
                    var yGrav = aMsg.P3 / 1000f;
                    var xMagn = aMsg.P0 / 1000f;
                    var yMagn = aMsg.P1 / 1000f;

                    var kameraHD = this.KameraRenveno as KameraRenvenoHD;
                    if ((aMsg.P2 != 0 || aMsg.P3 != 0 || aMsg.P0 != 0 || aMsg.P1 != 0)) {
                        if (kameraHD != null) {
                            kameraHD.UpdateLookDirection(xGrav, yGrav, xMagn, yMagn);
                        }
                    }

                    var fw = this.KameraRenveno as FahrwagenRenvenoHD;
                    if (fw != null) {
                        //Fahrwagen braucht keine Überprüfung ob 0,0,0 , hier wird Sowohl xMagn als auch yMagn benutzt
                        fw.UpdateLookDirection(xGrav, yGrav, xMagn, yMagn);
                    }

                    break;
                }

                #endregion

                // Tilt of the HD articulated camera in tenths.
                case 1808: {
                    var camFlexHD = this.KameraRenveno as KameraRenvenoCamFlexHD;
                    if (camFlexHD != null) {
                        camFlexHD.Neigung = ((double)aMsg.P0) / 10;
                    }
                    break;
                }
                // Digital reel reading. The sender's address, with its low byte dropped, is
                // compared with three ranges to choose the counter kind. A sender outside those
                // ranges leaves LastHaspelArtNr unchanged before CreateStationierung.
                case 1809: {
                    if (this._digitalVorschubAngeschlossen == false) {
                        bool neu = true;
                        if (this.Stationierung == null) {
                            if ((aMsg.IP_ADDRESS >> 8) == 0xA0A01) {
                                LastHaspelArtNr = RenvenoMeterzählungen.HASPEL_DIGITAL;
                            }
                            else if ((aMsg.IP_ADDRESS >> 8) == 0xA0A0B) {
                                LastHaspelArtNr = RenvenoMeterzählungen.HASPELVORSCHUB_DIGITAL;
                            }
                            else if ((aMsg.IP_ADDRESS >> 8) == 0xA0A05) {
                                LastHaspelArtNr = RenvenoMeterzählungen.HASPEL_DIGITAL;
                            }

                            this.CreateStationierung();

                            StationierungRenvenoDigital haspelVorschubDigital =
                                this.Stationierung as StationierungRenvenoDigital;
                            if (haspelVorschubDigital != null) {
                                haspelVorschubDigital.IPAdresse =
                                    (IP_Devices)aMsg.IP_ADDRESS;
                            }

                            neu = false;
                        }

                        // P0 in hundredths. The first reading after creation only seeds the usage
                        // baseline.
                        decimal stationierungDigital = (decimal)aMsg.P0 / (decimal)100;
                        AddToUsageStatistic(neu, stationierungDigital);

                        _lastStationierung = (double)stationierungDigital;
                        if (this.Stationierung != null) {
                            this.Stationierung.SetStationierungHaspel(stationierungDigital);
                        }

                        HdHaspelKonfig?.Update(aMsg);
                    }
                    else {
                        // With a digital feed connected, only the sender address is copied into a
                        // digital stationing, and the reading is dropped.
                        StationierungRenvenoDigital stationierungTemp =
                            this.Stationierung as StationierungRenvenoDigital;
                        if (stationierungTemp != null) {
                            stationierungTemp.IPAdresse = (IP_Devices)aMsg.IP_ADDRESS;
                        }
                    }

                    break;
                }

                // Reads three fields at fixed byte offsets, but only the last is used. The UI
                // receives its negated tenths, so 900 becomes -90.0.
                case 1815: {
                    //Backup
                    UInt32 art = BitConverter.ToUInt32(aMsg.DATA, 0);
                    UInt16 time = BitConverter.ToUInt16(aMsg.DATA, 4);
                    short rotationZehntelGrad = BitConverter.ToInt16(aMsg.DATA, 6);

                    EventAggregator.EventAggregator.Instance.Publish<HDKameraBildRotationCANChanged>(
                        new HDKameraBildRotationCANChanged() { RotationWinkelGrad = -rotationZehntelGrad / 10f },
                        PublishThread.UIThread);
                    break;
                }

                // The three raw gravity words go to the HD camera, or otherwise to the HD crawler.
                case 1816: {
                    var kameraHD = this.KameraRenveno as KameraRenvenoHD;
                    if (kameraHD != null) {
                        kameraHD.AddGravitätsdaten(aMsg.P0, aMsg.P1, aMsg.P2);
                    }
                    else {
                        var fw = this.KameraRenveno as FahrwagenRenvenoHD;
                        if (fw != null) {
                            fw.AddGravitätsdaten(aMsg.P0, aMsg.P1, aMsg.P2);
                        }
                    }

                    break;
                }
                // Decodes LEN 16-bit little-endian distances in tenths. For the HD camera the
                // position is the index itself. For the HD crawler the position is 20 + 1.5 ×
                // index, so index 2 sits at 23.0.
                case 1927: {
                    var pixelEntfernungen = new List<PixelEntfernung>();
                    var k70HD = this.KameraRenveno as KameraRenvenoK70HD;
                    if (k70HD != null) {
                        for (var i = 0; i < aMsg.LEN; i++) {
                            var distance = BitConverter.ToInt16(aMsg.DATA, (i * 2));
                            pixelEntfernungen.Add(new PixelEntfernung((double)distance / 10, i));
                        }

                        k70HD.PixelEntfernungs = pixelEntfernungen;
                    }

                    var fw = this.KameraRenveno as FahrwagenRenvenoHD;
                    if (fw != null) {
                        for (var i = 0; i < aMsg.LEN; i++) {
                            //Fahrwagen hat abweichende Pixelentfernung
                            var pixelEntfernung = new PixelEntfernung((double)BitConverter.ToInt16(aMsg.DATA, (i * 2)) / 10,
                                20 + i * 1.5);
                            pixelEntfernungen.Add(pixelEntfernung);
                        }


                        fw.PixelEntfernungs = pixelEntfernungen;
                    }

                    break;
                }

                // The K60 HD takes the two correction values as signed bytes. The K61 HD takes
                // both as shorts plus two distances in tenths.
                case 1928: {
                    //Korrekturwerte für das Ausrichten der Kamera
                    var k60HD = this.KameraRenveno as KameraRenvenoK60HD;
                    if (k60HD != null) {
                        k60HD.AusrichtenBildshiftX = (sbyte)p0;
                        k60HD.AusrichtenBildshiftY = (sbyte)p1;
                    }
                    else {
                        //nur die K61_HD brauch die Komplette Laser Messung
                        var k61HD = this.KameraRenveno as KameraRenvenoK61HD;
                        if (k61HD != null) {
                            var p0Korrekturwert = p0;
                            var p1Korrekturwert = p1;
                            var p2Distanz = (double)p2 / 10;
                            var p3Distanz = (double)p3 / 10;

                            k61HD.SetzeLasermessungKorrekturWerte(p0Korrekturwert, p1Korrekturwert, p2Distanz,
                                p3Distanz);
                        }
                    }

                    break;
                }

                // Board software report. An entry is added only if no stored entry has the same
                // software ID and revision, and listeners are notified only when something was
                // added. Any exception inside is caught and ignored.
                case 1929: {
                    if (this.PlatinenSoftwareNummern == null) {
                        this.PlatinenSoftwareNummern = new List<PlatinenSoftwareNummer>();
                    }

                    bool found = false;
                    try {
                        foreach (var item in this.PlatinenSoftwareNummern) {
                            if ((item.SoftwareID == aMsg.P2) &&
                                (item.SoftwareRevision == aMsg.P3)) {
                                found = true;
                                break;
                            }
                        }

                        // LEN values 104, 105 and 107 select the FPGA type. With LEN 8, only the
                        // four listed sender addresses get type A5; all others keep NONE.
                        FPGA_TYP fpgaTyp = FPGA_TYP.NONE;
                        if (aMsg.LEN == 104) {
                            fpgaTyp = FPGA_TYP.CYCLONE_A4;
                        }
                        else if (aMsg.LEN == 105) {
                            fpgaTyp = FPGA_TYP.CYCLONE_A5;
                        }
                        else if (aMsg.LEN == 107) {
                            fpgaTyp = FPGA_TYP.CYCLONE_A7;
                        }
                        else if (aMsg.LEN == 8) {
                            //Sonderfälle ohne narigitonsbyte setzen wir die FPGA idR auf A5
                            if (aMsg.IP_ADDRESS == (uint)IP_Devices.K35_HD) {
                                //80h
                                fpgaTyp = FPGA_TYP.CYCLONE_A5;
                            }
                            else if (aMsg.IP_ADDRESS == (uint)IP_Devices.K50_HD) {
                                //90h
                                fpgaTyp = FPGA_TYP.CYCLONE_A5;
                            }
                            else if (aMsg.IP_ADDRESS == (uint)IP_Devices.K61_HD) {
                                //104h
                                fpgaTyp = FPGA_TYP.CYCLONE_A5;
                            }
                            else if (aMsg.IP_ADDRESS == (uint)IP_Devices.CAM_FLEX_HD) {
                                //107h
                                fpgaTyp = FPGA_TYP.CYCLONE_A5;
                            }
                        }

                        // For one fixed sender, ID and revision are stored sorted, so P2 = 7 and
                        // P3 = 3 are kept as ID 3 and revision 7.
                        if (!found) {
                            if (aMsg.IP_ADDRESS == 168428545) {
                                //F10->Bescheid weil alter Fahrwagen SWID=SWRev da immer SWID=SWRev gilt
                                short softwareID = aMsg.P2;
                                short softwareRevision = aMsg.P3;
                                var tempFw =
                                    new PlatinenSoftwareNummer() {
                                        PlatinenID = aMsg.P0,
                                        PlatinenRevision = aMsg.P1,
                                        SoftwareID = softwareID,
                                        SoftwareRevision = softwareRevision,
                                        IpAdresse = (IP_Devices)aMsg.IP_ADDRESS,
                                        FpgaTyp = fpgaTyp
                                    };

                                if (softwareID > softwareRevision) {
                                    tempFw.SoftwareID = softwareRevision;
                                    tempFw.SoftwareRevision = softwareID;
                                }

                                PlatinenSoftwareNummern.Add(tempFw);
                            }
                            else {
                                this.PlatinenSoftwareNummern.Add(new PlatinenSoftwareNummer() {
                                    PlatinenID = aMsg.P0,
                                    PlatinenRevision = aMsg.P1,
                                    SoftwareID = aMsg.P2,
                                    SoftwareRevision = aMsg.P3,
                                    IpAdresse = (IP_Devices)aMsg.IP_ADDRESS,
                                    FpgaTyp = fpgaTyp
                                });
                            }

                            PlatinenSoftwareNummernChanged?.Invoke();
                            PlatinenSoftwareNummernItemsChanged?.Invoke();
                        }
                    }
                    catch (Exception) {
                    }

                    break;
                }

                // Address message. Known HD devices set the camera type, mark the probe where
                // listed and raise KameraChanged only on a type change. The serial is applied on
                // every message.
                case 1931: {
                    IP_Devices ipDevice = (IP_Devices)aMsg.IP_ADDRESS;
                    switch (ipDevice) {
                        case IP_Devices.CAM_FLEX_HD: {
                            if (_lastKameraArtNr != RenvenoKameras.CAM_FLEX_HD) {
                                LastKameraArtNr = RenvenoKameras.CAM_FLEX_HD;
                                _hasKameraOrtungssonde = true;
                                OnKameraChanged();
                            }

                            SetzeKameraSeriennummer(aMsg);
                            break;
                        }
                        case IP_Devices.K60_HD: {
                            if (_lastKameraArtNr != RenvenoKameras.K60_HD) {
                                LastKameraArtNr = RenvenoKameras.K60_HD;
                                _hasKameraOrtungssonde = true;
                                OnKameraChanged();
                            }

                            SetzeKameraSeriennummer(aMsg);
                            break;
                        }
                        case IP_Devices.K61_HD: {
                            if (_lastKameraArtNr != RenvenoKameras.K61_HD) {
                                LastKameraArtNr = RenvenoKameras.K61_HD;
                                _hasKameraOrtungssonde = true;
                                OnKameraChanged();
                            }

                            SetzeKameraSeriennummer(aMsg);
                            break;
                        }
                        case IP_Devices.K70_HD: {
                            if (_lastKameraArtNr != RenvenoKameras.K70_HD) {
                                LastKameraArtNr = RenvenoKameras.K70_HD;
                                _hasKameraOrtungssonde = true;
                                OnKameraChanged();
                            }

                            SetzeKameraSeriennummer(aMsg);
                            break;
                        }
                        // The HD crawler sets the camera and the crawler type together and raises
                        // both change events. The camera probe flag is not set here.
                        case IP_Devices.F200: {
                            if (_lastKameraArtNr != RenvenoKameras.FW_HD) {
                                LastKameraArtNr = RenvenoKameras.FW_HD;
                                LastFwArtNr = RenvenoFahrwägen.FW_HD;
                                OnKameraChanged();
                                OnFahrwagenChanged();
                            }

                            SetzeKameraSeriennummer(aMsg);
                            break;
                        }
                        case IP_Devices.K28_HD: {
                            if (_lastKameraArtNr != RenvenoKameras.K28_HD) {
                                LastKameraArtNr = RenvenoKameras.K28_HD;
                                OnKameraChanged();
                            }

                            SetzeKameraSeriennummer(aMsg);
                            break;
                        }
                        case IP_Devices.K35_HD: {
                            if (_lastKameraArtNr != RenvenoKameras.K35_HD) {
                                LastKameraArtNr = RenvenoKameras.K35_HD;
                                _hasKameraOrtungssonde = true;
                                OnKameraChanged();
                            }

                            SetzeKameraSeriennummer(aMsg);
                            break;
                        }
                        case IP_Devices.K50_HD: {
                            if (_lastKameraArtNr != RenvenoKameras.K50_HD) {
                                LastKameraArtNr = RenvenoKameras.K50_HD;
                                _hasKameraOrtungssonde = true;
                                OnKameraChanged();
                            }

                            SetzeKameraSeriennummer(aMsg);
                            break;
                        }

                        // Marks the analogue-digital converter. The ping timer started from
                        // ChangeBildStatus then checks whether it stays reachable.
                        case IP_Devices.ANALOG_DIGITAL_WANDLER: {
                            IsDigitalAnalogWandler = true;
                            break;
                        }
                    }

                    //HDHaspelAdresse
                    if ((aMsg.IP_ADDRESS >> 8) == 0xA0A01) {
                        // Reel, feed and drum senders are recognised by their address without the
                        // low byte. InitHaspelUpdateStoss then checks the payload.
                        InitHaspelUpdateStoss(aMsg, RenvenoMeterzählungen.HASPEL_DIGITAL);
                    }
                    else if ((aMsg.IP_ADDRESS >> 8) == 0xA0A0B) {
                        InitHaspelUpdateStoss(aMsg, RenvenoMeterzählungen.HASPELVORSCHUB_DIGITAL);
                    }
                    else if ((aMsg.IP_ADDRESS >> 8) == 0xA0A02) {
                        InitHaspelUpdateStoss(aMsg, RenvenoMeterzählungen.KR_HD);
                    }

                    break;
                }

                // Passes an alignment error on to the HD articulated camera if that is the current
                // camera.
                case 1940: {
                    var camFlexHD = this.KameraRenveno as KameraRenvenoCamFlexHD;
                    camFlexHD?.SendAusrichtenError();
                    break;
                }

                // Version reply. It is stored first, then checked for the main-board date, a
                // camera or crawler probe and the drum module. Finally p1 is mapped to crawler and
                // camera types.
                case 1943: {
                    VersionsInfo versionsInfo = new VersionsInfo(aMsg);
                    this._versionsInfos.Add(versionsInfo);
                    if (versionsInfo.Artikelnummer == Artikelnummer.CAM_ROVER_MAIN) {
                        this._camRoverMainPlatineVersion = versionsInfo.VersionsDatum;
                    }

                    // Camera probe support is recorded even when no camera object exists yet.
                    // InitKameraRenvenoK35HD and its siblings read it later.
                    if (versionsInfo.Artikelnummer == Artikelnummer.ORTUNGSSONDE) {
                        var cKameraRenvenoHD = this.KameraRenveno as IKameraOrtung;
                        if (cKameraRenvenoHD != null) {
                            cKameraRenvenoHD.HasOrtung = true;
                            _hasKameraOrtungssonde = true;
                        }
                        else {
                            _hasKameraOrtungssonde = true;
                        }
                    }

                    if (versionsInfo.Artikelnummer == Artikelnummer.F200_Ortung) {
                        if (this.FahrwagenRenveno != null) {
                            var fwkHD = this.FahrwagenRenveno as FahrwagenRenveno;
                            if (fwkHD != null) {
                                fwkHD.HasOrtungssonde = true;
                                HasFahrwagenOrtungssonde = true;
                            }
                        }
                        else {
                            HasFahrwagenOrtungssonde = true;
                        }
                    }
                    else if (versionsInfo.ArtNr == 13297 /*Kameramodul für camrover*/) {
                        this._versionsInfoKabeltrommel = versionsInfo;
                    }

                    // Only three crawler numbers are accepted. The field is written directly, so
                    // only KameraChanged is raised.
                    switch (p1) {
                        case (short)RenvenoFahrwägen.CAMROVER:
                        case (short)RenvenoFahrwägen.FWKLEIN:
                        case (short)RenvenoFahrwägen.FWKLEIN_NEU: {
                            RenvenoFahrwägen fwAsEnum = (RenvenoFahrwägen)p1;
                            if (_lastFwArtNr != fwAsEnum) {
                                _lastFwArtNr = fwAsEnum;
                                OnKameraChanged();
                            }

                            break;
                        }
                    }

                    // Camera numbers. An unchanged type is skipped, and so is a K70 Plus that also
                    // reports the plain K70 number; it keeps its Plus type.
                    RenvenoKameras kameraAsEnum = (RenvenoKameras)p1;
                    switch (p1) {
                        case (short)RenvenoKameras.K70_HR07_K70_L:
                        case (short)RenvenoKameras.K50:
                        case (short)RenvenoKameras.CAM_FLEX:
                        case (short)RenvenoKameras.K50_V2:
                        case (short)RenvenoKameras.CAMROVER:
                        case (short)RenvenoKameras.K28:
                        case (short)RenvenoKameras.KM50:
                        case (short)RenvenoKameras.KM50_V2: {
                            //Kamera 
                            if ((_lastKameraArtNr == kameraAsEnum) ||
                                ((_lastKameraArtNr == RenvenoKameras.K70_PLUS ||
                                  _lastKameraArtNr == RenvenoKameras.K70_PLUS_2022) &&
                                 kameraAsEnum == RenvenoKameras.K70_HR07_K70_L)) {
                                break;
                            }

                            LastKameraArtNr = (RenvenoKameras)p1;
                            OnKameraChanged();
                            break;
                        }

                        case (short)RenvenoKameraZubehör.ORTUNGSSONDE: {
                            //Ortungssonde
                            InitOrtungssonde();
                            break;
                        }

                        // Both K70 Plus numbers always raise KameraChanged, even when the type is
                        // unchanged.
                        case (short)RenvenoKameras.K70_PLUS:
                        case (short)RenvenoKameras.K70_PLUS_2022: {
                            //K70 PLUS
                            LastKameraArtNr = (RenvenoKameras)p1;
                            OnKameraChanged();
                            break;
                        }
                    }

                    break;
                }

                // Reel counterpart of message 1929, without FPGA typing. It uses the same
                // deduplication key and the same swap for the fixed sender.
                case 1944: {
                    if (PlatinenSoftwareNummernHaspel == null) {
                        PlatinenSoftwareNummernHaspel = new List<PlatinenSoftwareNummer>();
                    }

                    bool found = false;
                    try {
                        foreach (var item in this.PlatinenSoftwareNummernHaspel) {
                            if ((item.SoftwareID == aMsg.P2) &&
                                (item.SoftwareRevision == aMsg.P3)) {
                                found = true;
                                break;
                            }
                        }

                        if (!found) {
                            if (aMsg.IP_ADDRESS == 168428545) {
                                //F10->Bescheid weil alter Fahrwagen SWID=SWRev da immer SWID=SWRev gilt
                                short softwareID = aMsg.P2;
                                short softwareRevison = aMsg.P3;
                                var tempFw = new PlatinenSoftwareNummer() {
                                    PlatinenID = aMsg.P0,
                                    PlatinenRevision = aMsg.P1,
                                    SoftwareID = softwareID,
                                    SoftwareRevision = softwareRevison,
                                    IpAdresse = (IP_Devices)aMsg.IP_ADDRESS
                                };

                                if (softwareID > softwareRevison) {
                                    tempFw.SoftwareID = softwareRevison;
                                    tempFw.SoftwareRevision = softwareID;
                                }

                                PlatinenSoftwareNummernHaspel.Add(tempFw);
                            }
                            else {
                                this.PlatinenSoftwareNummernHaspel.Add(new PlatinenSoftwareNummer() {
                                    PlatinenID = aMsg.P0,
                                    PlatinenRevision = aMsg.P1,
                                    SoftwareID = aMsg.P2,
                                    SoftwareRevision = aMsg.P3,
                                    IpAdresse = (IP_Devices)aMsg.IP_ADDRESS
                                });
                            }

                            PlatinenSoftwareNummernChanged?.Invoke();
                            PlatinenSoftwareNummernItemsChanged?.Invoke();
                        }
                    }
                    catch (Exception) {
                    }

                    break;
                }

                // HD crawler wheel data. It is stored and notified, and p3/100 goes to a crawler
                // stationing, so p3 = 250 gives 2.50.
                case 2010: {
                    var fwHd = this.fahrwagenRenveno as FahrwagenRenvenoHD;
                    if (fwHd != null) {
                        fwHd.VL_Drehzahl = p0;
                        fwHd.VL_Spannung = p1;
                        fwHd.VL_Strom = p2;
                        fwHd.VL_Stationierung = p3;
                        fwHd.SendVLChanged();

                        var fahrwagen = this.Stationierung as StationierungRenvenoFahrwagen;
                        if (fahrwagen != null) {
                            decimal stationierungVL = ((decimal)p3 / 100);
                            fahrwagen.SetStationierungRadVL(stationierungVL);
                        }
                    }

                    break;
                }

                case 2011: {
                    var fwHd = this.fahrwagenRenveno as FahrwagenRenvenoHD;
                    if (fwHd != null) {
                        fwHd.VR_Drehzahl = p0;
                        fwHd.VR_Spannung = p1;
                        fwHd.VR_Strom = p2;
                        fwHd.VR_Stationierung = p3;
                        fwHd.SendVRChanged();

                        var fahrwagen = this.Stationierung as StationierungRenvenoFahrwagen;
                        if (fahrwagen != null) {
                            decimal stationierungVR = ((decimal)p3 / 100);
                            fahrwagen.SetStationierungRadVR(stationierungVR);
                        }
                    }

                    break;
                }

                // Besides storing the wheel data, this one recomputes the HD crawler's speed.
                case 2012: {
                    var fwHd = this.fahrwagenRenveno as FahrwagenRenvenoHD;
                    if (fwHd != null) {
                        fwHd.HL_Drehzahl = p0;
                        fwHd.HL_Spannung = p1;
                        fwHd.HL_Strom = p2;
                        fwHd.HL_Stationierung = p3;
                        fwHd.SendHLChanged();
                        fwHd.BerechneIstGeschwindigkeit();

                        var fahrwagen = this.Stationierung as StationierungRenvenoFahrwagen;
                        if (fahrwagen != null) {
                            decimal stationierungHL = ((decimal)p3 / 100);
                            fahrwagen.SetStationierungRadHL(stationierungHL);
                        }
                    }

                    break;
                }

                case 2013: {
                    var fwHd = this.fahrwagenRenveno as FahrwagenRenvenoHD;
                    if (fwHd != null) {
                        fwHd.HR_Drehzahl = p0;
                        fwHd.HR_Spannung = p1;
                        fwHd.HR_Strom = p2;
                        fwHd.HR_Stationierung = p3;
                        fwHd.SendHRChanged();

                        var fahrwagen = this.Stationierung as StationierungRenvenoFahrwagen;
                        if (fahrwagen != null) {
                            decimal stationierungHR = ((decimal)p3 / 100);
                            fahrwagen.SetStationierungRadHR(stationierungHR);
                        }
                    }

                    break;
                }

                // Replaces the camera directly. This bypasses UpdateKamera, its lock and the event
                // wiring of the init methods.
                case 9866: {
                    this.KameraRenveno = new KameraRenvenoK70L(this);
                    break;
                }

                case 9867: {
                    this.KameraRenveno = new KameraRenvenoK35(this);
                    break;
                }
            }
        }


        /// <summary>
        /// Reports movement only in steps of at least 0.1. With a baseline of 12.34, a reading of
        /// 12.40 (difference 0.06) is not reported and keeps the baseline; 12.50 reports 0.16 and
        /// becomes the new baseline. With addDif false, the reading only sets the baseline.
        /// </summary>
        private void AddToUsageStatistic(bool addDif, decimal stationierungDigital) {
            if (addDif) {
                if (_lastNewMovedMeterStationierung.HasValue) {
                    var dif = _lastNewMovedMeterStationierung.Value - stationierungDigital;
                    if (Math.Abs(dif) >= 0.1m) {
                        NewMovedMeter?.Invoke(Math.Abs(dif));
                        _lastNewMovedMeterStationierung = stationierungDigital;
                    }
                }
                else {
                    _lastNewMovedMeterStationierung = stationierungDigital;
                }
            }
            else {
                _lastNewMovedMeterStationierung = stationierungDigital;
            }
        }

        /// <summary>
        /// Überprüft und erstellt ggf. die haupt-stationierungs objekte. Wird bei einer aankommende stoss nachricht mit dem update-typ gewzungen.
        /// </summary>
        /// <param name="aMsg"></param>
        private void InitHaspelUpdateStoss(CANMsg aMsg, RenvenoMeterzählungen haspelArt) {
            // Only payloads whose first two bytes are both 10 are handled. DATA[3] selects the
            // branch: 1 digital stationing, 6 Stoss, 2 crawler stationing. The stationing is
            // recreated when it is missing or of the wrong kind.
            if ((aMsg.DATA[0] == 10) && (aMsg.DATA[1] == 10) && (aMsg.DATA[3] == 1)) {
                LastHaspelArtNr = haspelArt;
                if ((this.Stationierung == null) || !(this.Stationierung is StationierungRenvenoDigital)) {
                    CreateStationierung();
                    OnKameraChanged();
                }

                // Serial from bytes 4 to 7: DATA[5] is the top byte, then DATA[4], DATA[7] and
                // DATA[6]. With DATA[4] = 1, DATA[6] = 2 and the others 0, this gives 65538.
                var seriennummer = (aMsg.DATA[7] << 8) + aMsg.DATA[6] + (aMsg.DATA[4] << 16) +
                                   (aMsg.DATA[5] << 24);
                if (this.Stationierung is StationierungRenvenoDigital) {
                    StationierungRenvenoDigital stationierungTemp = this.Stationierung as StationierungRenvenoDigital;
                    // An address that is already set is kept. Only IP_Devices.NONE is replaced by
                    // the sender's address.
                    if (stationierungTemp.IPAdresse == IP_Devices.NONE) {
                        stationierungTemp.IPAdresse = (IP_Devices)aMsg.IP_ADDRESS;
                    }

                    stationierungTemp.Seriennummer = seriennummer;
                }
            }
            else if ((aMsg.DATA[0] == 10) && (aMsg.DATA[1] == 10) && (aMsg.DATA[3] == 6)) {
                if (Stoss == null) {
                    // A new Stoss is built only when none exists, using a value from the first
                    // four bytes cast to IP_Devices.
                    var seriennummer1 = (aMsg.DATA[3] << 8) + aMsg.DATA[2] + (aMsg.DATA[0] << 16) +
                                        (aMsg.DATA[1] << 24);
                    IP_Devices ipDevice = IP_Devices.NONE;
                    try {
                        ipDevice = (IP_Devices)seriennummer1;
                        this.Stoss = new Stoss(ipDevice);
                    }
                    catch (Exception) { }
                }


                // An existing Stoss gets its serial refreshed from bytes 4 to 7 on every such
                // message.
                var seriennummer = (aMsg.DATA[7] << 8) + aMsg.DATA[6] + (aMsg.DATA[4] << 16) +
                                   (aMsg.DATA[5] << 24);
                this.Stoss.Seriennummer = seriennummer;
            }
            else if ((aMsg.DATA[0] == 10) && (aMsg.DATA[1] == 10) && (aMsg.DATA[3] == 2)) {
                LastHaspelArtNr = haspelArt;
                if ((this.Stationierung == null) || !(this.Stationierung is StationierungRenvenoFahrwagen)) {
                    CreateStationierung();
                    OnKameraChanged();
                }

                var seriennummer = (aMsg.DATA[7] << 8) + aMsg.DATA[6] + (aMsg.DATA[4] << 16) +
                                   (aMsg.DATA[5] << 24);
                if (this.Stationierung is StationierungRenvenoFahrwagen) {
                    StationierungRenvenoFahrwagen stationierungTemp =
                        this.Stationierung as StationierungRenvenoFahrwagen;
                    // As in the digital branch, the address is filled only while it is still NONE.
                    if (stationierungTemp.IpAdresse == IP_Devices.NONE) {
                        stationierungTemp.IpAdresse = (IP_Devices)aMsg.IP_ADDRESS;
                    }

                    stationierungTemp.Seriennummer = seriennummer;
                }
            }
        }

        /// <summary>
        /// Null until Init_HD_Haspel_Konfig is called. Messages 1536, 1811 and 1809 update it only
        /// when it exists.
        /// </summary>
        public HDHaspelKonfig HdHaspelKonfig {
            get {
                return _hdHaspelKonfig;
            }
        }

        /// <summary>
        /// Uses the same byte order as InitHaspelUpdateStoss. The serial goes to an HD camera,
        /// otherwise to the HD crawler, and is dropped if neither is current.
        /// </summary>
        private void SetzeKameraSeriennummer(CANMsg canMsg) {
            var kameraHD = this.KameraRenveno as KameraRenvenoHD;
            int seriennummer;
            if (kameraHD != null) {
                seriennummer = (canMsg.DATA[7] << 8) + canMsg.DATA[6] + (canMsg.DATA[4] << 16) +
                               (canMsg.DATA[5] << 24);
                kameraHD.Seriennummer = seriennummer;
                return;
            }

            var fw = this.KameraRenveno as FahrwagenRenvenoHD;
            if (fw != null) {
                int sn = (canMsg.DATA[7] << 8) + canMsg.DATA[6] + (canMsg.DATA[4] << 16) + (canMsg.DATA[5] << 24);
                fw.Seriennummer = sn;
            }
        }

        private HDHaspelKonfig _hdHaspelKonfig;
        private IStoss _stoss;

        public virtual void CloseStudioJoystick() {
        }

        /// <summary>
        /// Maps a view angle to one of eight zones and reports straight ahead when the knick is
        /// zero. Negative angles are wrapped first: -45 becomes 315, which is UNTEN_RECHTS. The
        /// ranges are checked in order, so exactly 80 falls into OBEN_RECHTS and 350 into RECHTS.
        /// </summary>
        private BlickwinkelBereiche GetBlickwinkelBereich(double blickWinkel, double knickwinkel) {
            //damit uns keine Floating Poitfehler reinziehen, muss 0 aber wirklich 0 sein ;oD
            if (blickWinkel < 0) {
                blickWinkel = 360 + blickWinkel;
            }

            BlickwinkelBereiche retVal = BlickwinkelBereiche.GERADE_AUS;
            if (Math.Abs(knickwinkel - 0) < EPSILON) {
                retVal = BlickwinkelBereiche.GERADE_AUS;
            }
            else if ((blickWinkel <= 10) || (blickWinkel >= 350)) {
                retVal = BlickwinkelBereiche.RECHTS;
            }
            else if ((blickWinkel > 10) && (blickWinkel <= 80)) {
                retVal = BlickwinkelBereiche.OBEN_RECHTS;
            }
            else if ((blickWinkel >= 80) && (blickWinkel <= 100)) {
                retVal = BlickwinkelBereiche.OBEN;
            }
            else if ((blickWinkel < 170) && (blickWinkel > 100)) {
                retVal = BlickwinkelBereiche.OBEN_LINKS;
            }
            else if ((blickWinkel >= 170) && (blickWinkel <= 190)) {
                retVal = BlickwinkelBereiche.LINKS;
            }
            else if ((blickWinkel > 190) && (blickWinkel < 260)) {
                retVal = BlickwinkelBereiche.UNTEN_LINKS;
            }
            else if ((blickWinkel >= 260) && (blickWinkel <= 280)) {
                retVal = BlickwinkelBereiche.UNTEN;
            }
            else if ((blickWinkel > 280) && (blickWinkel < 350)) {
                retVal = BlickwinkelBereiche.UNTEN_RECHTS;
            }

            return retVal;
        }

        /// <summary>
        /// Rotates the slope direction about the Y axis in one-degree steps from 0 to 90. It keeps
        /// the step whose atan2(X, Y) view angle is closest to blickWinkel and returns the angle
        /// between that vector and the drop direction. The first closest step wins on ties.
        /// blickwinkelBereich is not read.
        /// </summary>
        internal double GetKnickwinkel(double steigung, double vorgefälle, double blickWinkel,
                BlickwinkelBereiche blickwinkelBereich) {
            Vector3D richtungsVektor = new Vector3D(0, Math.Sin(steigung / 180 * Math.PI),
                Math.Cos(steigung / 180 * Math.PI));
            Vector3D richtungsVektorV = new Vector3D(0, Math.Sin(vorgefälle / 180 * Math.PI),
                Math.Cos(vorgefälle / 180 * Math.PI));
            //Wir drehen den Steigungs-Vektor um die Y-Achse um den angenommenen Blickwinkel
            AxisAngleRotation3D axisAngleRotation3D = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
            RotateTransform3D rotateTransform = new RotateTransform3D(axisAngleRotation3D);
            double min = double.MaxValue;
            double retVal = 0;
            for (double i = 0; i <= 90; i++) {
                axisAngleRotation3D.Angle = i;
                Vector3D newRichtungsVektor = rotateTransform.Transform(richtungsVektor);
                double newBlickWinkel = (Math.Atan2(newRichtungsVektor.X, newRichtungsVektor.Y) * 180 / Math.PI);
                double knickwinkel = Vector3D.AngleBetween(richtungsVektorV, newRichtungsVektor);
                if (Math.Abs(blickWinkel - newBlickWinkel) >= min) {
                    continue;
                }

                min = Math.Abs(blickWinkel - newBlickWinkel);
                retVal = knickwinkel;
            }

            return retVal;
        }

        /// <summary>
        /// Returns 0 for angles from 80 to 100 or from -80 to -100, 1 strictly between -80 and 80,
        /// and 2 for everything else. So 90 gives 0, 45 gives 1 and 135 gives 2.
        /// </summary>
        private int GetBereich(double blickWinkel) {
            var retVal = 0;
            if ((blickWinkel >= 80) && (blickWinkel <= 100)) {
                retVal = 0;
            }
            else if ((blickWinkel <= -80) && (blickWinkel >= -100)) {
                retVal = 0;
            }
            else if ((blickWinkel < 80) && (blickWinkel > -80)) {
                retVal = 1;
            }
            else {
                retVal = 2;
            }

            return retVal;
        }

        public virtual void SimulateBild(bool vorhanden) {
        }


        #region Eventhandling für changed Anzeigen

        /// <summary>
        /// Empty hooks that subclasses may override.
        /// </summary>
        protected virtual void OnBildDa(Object obj, EventArgs e) {
        }

        protected virtual void OnBildWeg(Object obj, EventArgs e) {
        }

        /// <summary>
        /// Raises FahrwagenChanged when someone is subscribed.
        /// </summary>
        protected virtual void OnFahrwagenChanged() {
            if (FahrwagenChanged != null) {
                FahrwagenChanged();
            }
        }

        /// <summary>
        /// The converter timer is started or stopped only on a real change. Every call with true
        /// repeats BearbeiteBildDa, which throttles itself. Every call with false tears the device
        /// state down again and resets the stationing, except for the digital reel kinds.
        /// </summary>
        public void ChangeBildStatus(bool isBildDa) {
            if (_isBildDa != isBildDa) {
                _isBildDa = isBildDa;
                this.StartStopCheckDigitalAnalogAdapterAvailable();
            }

            if (isBildDa) {
                this.BearbeiteBildDa();
            }
            else {
                this._versionsInfoKabeltrommel = null;
                this._canKalibrieren = false;
                this._hasFahrwagenOrtungssonde = false;
                this._hasKameraOrtungssonde = false;
                this.BearbeiteBildWeg();

                if ((this.LastHaspelArtNr != RenvenoMeterzählungen.HASPEL_DIGITAL) &&
                    (this.LastHaspelArtNr != RenvenoMeterzählungen.HASPELVORSCHUB_DIGITAL)) {
                    ResetStationierung();
                    _benutzteNeueMeterzählung = false;
                }
            }
        }

        /// <summary>
        /// Synchrone Meldung, deklariert den DigitalAnalogAdapter als vorhanden. 
        /// </summary>
        private void StartStopCheckDigitalAnalogAdapterAvailable() {
            // Starts the ping timer only without an image and with a known converter. In every
            // other case the timer is disposed and dropped, and it is built again the next time.
            if (!_isBildDa && this.IsDigitalAnalogWandler) {
                if (_timerCheckDigitalAnalogAdapterAvailable == null) {
                    _timerCheckDigitalAnalogAdapterAvailable = new Timer(1000);
                    _timerCheckDigitalAnalogAdapterAvailable.Elapsed += this._timerCheckDigitalAnalogAdapterAvailable_Elapsed;
                }

                _timerCheckDigitalAnalogAdapterAvailable.Start();
            }
            else {
                _timerCheckDigitalAnalogAdapterAvailable?.Dispose();
                _timerCheckDigitalAnalogAdapterAvailable = null;
            }
        }

        /// <summary>
        /// Sends one ping. Only PingException is turned into false, and the pinger is disposed in
        /// every case.
        /// </summary>
        private bool PingHost(string nameOrAddress) {
            bool pingable = false;
            System.Net.NetworkInformation.Ping pinger = null;

            try {
                pinger = new System.Net.NetworkInformation.Ping();
                pingable = pinger.Send(nameOrAddress).Status == System.Net.NetworkInformation.IPStatus.Success;
            }
            catch (System.Net.NetworkInformation.PingException) {
                // Discard PingExceptions and return false;
            }
            finally {
                pinger?.Dispose();
            }

            return pingable;
        }

        /// <summary>
        /// Address of the analogue-digital converter (10.10.4.1); a transport maps it onto its own
        /// device network.
        /// </summary>
        protected virtual string DigitalAnalogWandlerPingAdresse => "10.10.4.1";

        /// <summary>
        /// Stops while pinging. If the ping fails, it marks the converter as gone, switches camera
        /// power off on the UI dispatcher and does not restart the timer. If it succeeds, it checks
        /// again a second later.
        /// </summary>
        private void _timerCheckDigitalAnalogAdapterAvailable_Elapsed(object sender, ElapsedEventArgs e) {
            _timerCheckDigitalAnalogAdapterAvailable?.Stop();

            if (!PingHost(DigitalAnalogWandlerPingAdresse)) {
                this.IsDigitalAnalogWandler = false;
                SendKameraStromAusImUIThread();
            }
            else {
                _timerCheckDigitalAnalogAdapterAvailable?.Start();
            }
        }

        // Own method so that the watchdog above also compiles where WPF is absent (Mono).
        private void SendKameraStromAusImUIThread() {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                SendKameraStrom(false)));
        }

        /// <summary>
        /// Saves offsets so that counting can resume, then removes the counter. A crawler
        /// stationing is kept and only saves its reading when the crawler is master. A digital
        /// stationing is dropped only when its reel is gone, together with the watchdog and the 48
        /// V supply. Any other counter is always dropped, and the kind falls back to STANDARD. The
        /// 96 V supply is switched off at the end, and twice for a crawler.
        /// </summary>
        public void ResetStationierung() {
            StationierungRenvenoFahrwagen fahrwagenStationierung = this.Stationierung as StationierungRenvenoFahrwagen;
            if (fahrwagenStationierung != null) {
                if (fahrwagenStationierung.Master == StationierungMaster.Fahrwagen) {
                    this._lastOffsetValue = fahrwagenStationierung.StationierungMeter;
                    this._lastStationierungHaspel = 0;
                }

                Send96VStrom(false);
            }
            else {
                StationierungRenveno stationierungRenveno = this.Stationierung as StationierungRenveno;
                if (stationierungRenveno != null) {
                    this._lastOffsetValue = stationierungRenveno.StationierungOffset;
                    this._lastStationierungMeterGesamt = stationierungRenveno.StationierungMeterGesamt;

                    if (this.Stationierung is StationierungRenvenoDigital) {
                        var statDigital = (StationierungRenvenoDigital)this.Stationierung;
                        if (!statDigital.CheckHaspelVerfügbar(_isBildDa)) {
                            if (this._timer != null) {
                                this._timer.Stop();
                                this._timer.Dispose();
                                this._timer = null;
                            }

                            this.Stationierung.Send48VAusschalten();

                            this.Stationierung = null;
                            this.Stoss = null;
                        }
                    }
                    else {
                        this.Stationierung = null;
                        this.Stoss = null;
                    }

                    if (this.Stationierung == null) {
                        //Zurücksetzen
                        LastHaspelArtNr = RenvenoMeterzählungen.STANDARD;
                    }
                }
            }

            Send96VStrom(false);
        }

        /// <summary>
        /// Raises ChangeStrom48V for subclasses to call.
        /// </summary>
        protected void SendChangeStrom48V(bool an) {
            if (ChangeStrom48V != null) {
                ChangeStrom48V(an);
            }
        }

        /// <summary>
        /// Transport defaults that do nothing. Every outgoing message in this class only reaches
        /// the bus through a subclass's SendToCan.
        /// </summary>
        public virtual void Send96VStrom(bool value) {
        }

        public virtual void SendKameraStrom(bool value) {
        }

        public virtual void SendDigitalHaspelStrom(bool stromAn, IP_Devices ipDevice) {
        }

        public virtual void SendShutdown() {
        }

        public virtual void Send(CANMsg canMsg) {
        }

        public virtual void SendToCan(CANMsg canMsg) {
        }

        public virtual void SendVersionsInfo() {
        }

        //Wenn das änderns, bitte diese methode auf protected machen, wir raufen uns die Haare mit dem Status.
        public virtual void SetAkkuChanged() {
            if (AkkuChanged != null) {
                AkkuChanged(this, null);
            }
        }

        /// <summary>
        ///     Methode dient um Filter für Überlast einzufügen
        /// </summary>
        public void OnStationierungObjektChanged() {
            // Lets listeners react when the stationing object has been exchanged.
            StationierungObjectChanged?.Invoke();
        }

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual IKameraDrehPosOffset KameraDrehPosOffset {
            get {
                return null;
            }
        }

        /// <summary>
        /// Only subclasses set the time of the last macro update.
        /// </summary>
        public DateTime LastUpdateMakro {
            get {
                return _lastUpdateMakro;
            }
            protected set {
                _lastUpdateMakro = value;
            }
        }

        /// <summary>
        ///     Ist ein Digital Analog Wandler vorhanden
        /// </summary>
        public bool IsDigitalAnalogWandler {
            get {
                return _isDigitalAnalogWander;
            }
            // Stores the value only on change and raises no notification.
            set {
                if (_isDigitalAnalogWander != value) {
                    _isDigitalAnalogWander = value;
                }
            }
        }

        /// <summary>
        /// Read by the joystick handler. While true, single clicks on the swivel-head cameras do
        /// nothing.
        /// </summary>
        public bool IsLasermessungAktiv { get; set; }
        public int? GradMagnetSensor { get; set; }
        public int? StatusMagnetSensor { get; set; }
        /// <summary>
        /// Always false. The setter ignores the value.
        /// </summary>
        public bool IsCompactPlus { get { return false; } set { } }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        ///     Raises this object's PropertyChanged event.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) {
            // Raises PropertyChanged with the given name when someone is subscribed.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        ///     Sendet die Information an den Akku.
        /// </summary>
        /// <param name="spannung">Info</param>
        /// <param name="strom">Info</param>
        /// <param name="kapazitätGesamt">Info</param>
        /// <param name="kapazitätRest">Info</param>
        /// <param name="füllstand">Info</param>
        /// <param name="status">Info</param>
        public void SetAkkuValuesChanged(int spannung, int strom, int kapazitätGesamt, int kapazitätRest, int füllstand,
                int status) {
            // Requires a battery object, which exists only after message 790 or an assignment to
            // AkkuRenveno.
            this.AkkuRenveno.SetAkkuChanged(spannung, strom, kapazitätGesamt, kapazitätRest, füllstand, status);
        }

        /// <summary>
        ///     Sendet die Info an das Studio zu updaten
        /// </summary>
        public void SetAkkuChangedToProfi4() {
            // Raises AkkuChanged so that the connected device gets the update.
            if (AkkuChanged != null) {
                AkkuChanged(this, null);
            }
        }

        /// <summary>
        ///     Setzt aktuelle KameraArt (MiniRol) vom MS Surface und InsightControl
        /// </summary>
        /// <param name="mode"></param>
        public void SendKameraChanged(int mode) {
            // 1 selects MS_SURFACE and any other value UNKNOWN. KameraChanged is raised even when
            // the value did not change.
            if (mode == 1) {
                LastKameraArtNr = RenvenoKameras.MS_SURFACE;
            }
            else {
                LastKameraArtNr = RenvenoKameras.UNKNOWN;
            }

            OnKameraChanged();
        }

        public event Action<float> KameraHDZoomChanged;
        public event Action<int> TranslationEndRingeChanged;
        public event Action FotoErzeugen;

        /// <summary>
        /// The next three methods only forward their input to the matching event.
        /// </summary>
        public void SetHDZoom(float hdZoom) {
            KameraHDZoomChanged?.Invoke(hdZoom);
        }
        public void ChangeTranslationEndRinge(int value) {
            TranslationEndRingeChanged?.Invoke(value);
        }

        public void TabletFotoButton() {
            FotoErzeugen?.Invoke();
        }

        /// <summary>
        /// Replaces any earlier configuration with a new, empty one.
        /// </summary>
        public void Init_HD_Haspel_Konfig() {
            this._hdHaspelKonfig = new HDHaspelKonfig();
        }

        /// <summary>
        /// Wir setzen die digital Vorschub Stationierung von Außen "digital"
        /// </summary>
        /// <param name="newSationierung"></param>
        public virtual void SetDigitalVorschubStationierung(decimal newSationierung) {
        }

        /// <summary>
        /// Empty default. Subclasses override it, presumably to set _digitalVorschubAngeschlossen.
        /// </summary>
        public virtual void SetDigitalVorschub(bool digitalVorschubAngeschlossen) {

        }

        /// <summary>
        /// Value 0 is a press. The first press starts the 300 ms timer, and a second press while it
        /// runs marks a double click. Values from 1 to 619 do nothing, and 620 or more triggers the
        /// immediate action below. Requires the timer from the parameterised constructor.
        /// </summary>
        public void JoystickPressed(int value) {
            if (value == 0) {
                if (_timerJoystickPressed.Enabled) {
                    _joystickPressedAgain = true;
                }
                else {
                    _joystickPressedAgain = false;
                    _timerJoystickPressed.Start();
                }
            }
            else if (value >= 620) {
                //standard joystick = 512  - Daumen auf dem Joystick = 512-622 (S1527K4L)
                var camFlexHD = this.KameraRenveno as KameraRenvenoCamFlexHD;
                // The HD articulated camera switches to relief mode and sends the histogram
                // message with 10 and mode 0 to its own address.
                if (camFlexHD != null) {
                    camFlexHD.IsHaltebetrieb = false;
                    camFlexHD.IsSchwenkbetrieb = false;
                    camFlexHD.IsEntlasten = true;

                    var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, 10, 0);
                    canMsg.IP_ADDRESS = (uint)camFlexHD.IPAdresse;
                    this.SendToCan(canMsg);
                }
                else {
                    // Swivel-head HD cameras switch to purely mechanical rotation instead.
                    var schwenkkopfHD = this.KameraRenveno as KameraRenvenoSchwenkkopfHD;
                    if (schwenkkopfHD != null) {
                        schwenkkopfHD.IsNurMechanischDrehen = true;
                    }
                }
            }
        }


        /// <summary>
        /// Runs once per window. It stops the timer and decides between a double and a single click
        /// by whether a second press arrived.
        /// </summary>
        private void _timerJoystickPressed_Elapsed(object sender, ElapsedEventArgs e) {
            _timerJoystickPressed.Stop();

            if (_joystickPressedAgain) {
                _joystickPressedAgain = false;
                JoystickPressedDoppelklick();
            }
            else {
                JoystickPressedNormal();
            }
        }

        /// <summary>
        /// A double click aligns an HD camera that supports the alignment macro. Otherwise it
        /// aligns an HD crawler.
        /// </summary>
        private void JoystickPressedDoppelklick() {
            var kameraHD = this.KameraRenveno as KameraRenvenoHD;
            if (kameraHD != null) {
                var makro = kameraHD as IMakroAusrichten;
                if (makro != null) {
                    makro.MakroAusrichten();
                }
            }
            else {
                var fwHd = this.KameraRenveno as FahrwagenRenvenoHD;
                if (fwHd != null) {
                    fwHd.MakroAusrichten();
                }
            }
        }

        /// <summary>
        /// A single click advances the mode of the current camera. The first match in this chain
        /// decides, and each HD camera sends its new mode to its own address.
        /// </summary>
        private void JoystickPressedNormal() {
            var camFlex = this.KameraRenveno as IKameraCamFlex; //CamFlex
            if (camFlex != null) {
                // Advances from normal to hold. A click while already in both states changes
                // nothing.
                if (camFlex.IsNormal == false) {
                    camFlex.IsNormal = true;
                }
                else if (camFlex.IsHaltebetrieb == false) {
                    camFlex.IsHaltebetrieb = true;
                }
            }
            else {
                var camFlexHD = this.KameraRenveno as KameraRenvenoCamFlexHD;
                if (camFlexHD != null) {
                    // HD articulated camera cycle: hold goes to swivel, relief goes to hold, and
                    // swivel goes back to hold.
                    if (camFlexHD.IsHaltebetrieb) {
                        camFlexHD.IsSchwenkbetrieb = true;
                    }
                    else if (camFlexHD.IsEntlasten) {
                        camFlexHD.IsHaltebetrieb = true;
                    }
                    else if (camFlexHD.IsSchwenkbetrieb) {
                        camFlexHD.IsHaltebetrieb = true;
                    }

                    // Sends the zoom in tenths with mode 0 for hold or 1 for swivel. Zoom 2.5 is
                    // sent as 25.
                    if (camFlexHD.IsHaltebetrieb) {
                        var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0,
                            (short)(camFlexHD.Zoom * 10), 0);
                        canMsg.IP_ADDRESS = (uint)camFlexHD.IPAdresse;
                        this.SendToCan(canMsg);
                    }
                    else if (camFlexHD.IsSchwenkbetrieb) {
                        var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0,
                            (short)(camFlexHD.Zoom * 10), 1);
                        canMsg.IP_ADDRESS = (uint)camFlexHD.IPAdresse;
                        this.SendToCan(canMsg);
                    }
                }
                else {
                    var k60HD = this.KameraRenveno as KameraRenvenoK60HD;
                    if (k60HD != null) {
                        // The click is ignored while a laser measurement is active.
                        if (IsLasermessungAktiv) {
                            return;
                        }

                        // Toggles between normal and swivel, sending 10 with mode 1 or 0.
                        if (k60HD.IsNormal) {
                            k60HD.IsSchwenken = true;
                            var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, 10, 1);
                            canMsg.IP_ADDRESS = (uint)k60HD.IPAdresse;
                            this.SendToCan(canMsg);
                        }
                        else if (k60HD.IsSchwenken) {
                            k60HD.IsNormal = true;
                            var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, 10, 0);
                            canMsg.IP_ADDRESS = (uint)k60HD.IPAdresse;
                            this.SendToCan(canMsg);
                        }
                    }
                    else {
                        var k70K = this.KameraRenveno as KameraRenvenoSchwenkkopfHD;
                        if (k70K != null) {
                            if (IsLasermessungAktiv) {
                                return;
                            }

                            // Normal and swivel toggle. The purely mechanical mode from a long
                            // press returns to normal.
                            switch (k70K.Modus) {
                                case KameraRenvenoSchwenkkopfHD.SchwenkkopfHDModus.NORMAL: {
                                    k70K.Modus = KameraRenvenoSchwenkkopfHD.SchwenkkopfHDModus.SCHWENKBETRIEB;
                                    break;
                                }

                                case KameraRenvenoSchwenkkopfHD.SchwenkkopfHDModus.SCHWENKBETRIEB: {
                                    k70K.Modus = KameraRenvenoSchwenkkopfHD.SchwenkkopfHDModus.NORMAL;
                                    break;
                                }

                                case KameraRenvenoSchwenkkopfHD.SchwenkkopfHDModus.NURMECHANISCHDREHEN: {
                                    k70K.Modus = KameraRenvenoSchwenkkopfHD.SchwenkkopfHDModus.NORMAL;
                                    break;
                                }
                            }
                        }
                        else {
                            var fwTemp = this.KameraRenveno as FahrwagenRenvenoHD;
                            if (fwTemp != null) {
                                // The HD crawler toggles its measuring mode on every click.
                                fwTemp.IsVermessenModusAktiv = !fwTemp.IsVermessenModusAktiv;
                            }
                            else {
                                var k50HD = this.KameraRenveno as KameraRenvenoK50HD;
                                if (k50HD != null) {
                                    // Toggles between normal and hold, sending 10 with mode 1 for
                                    // hold and 0 for normal.
                                    if (k50HD.IsNormal) {
                                        k50HD.IsHaltebetrieb = true;
                                        var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, 10, 1);
                                        canMsg.IP_ADDRESS = (uint)k50HD.IPAdresse;
                                        this.SendToCan(canMsg);
                                    }
                                    else {
                                        k50HD.IsNormal = true;
                                        var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, 10, 0);
                                        canMsg.IP_ADDRESS = (uint)k50HD.IPAdresse;
                                        this.SendToCan(canMsg);
                                    }
                                }
                                else {
                                    var k35HD = this.KameraRenveno as KameraRenvenoK35HD;
                                    if (k35HD != null) {
                                        // Same toggle as the K50 HD, sent to this camera's
                                        // address.
                                        if (k35HD.IsNormal) {
                                            k35HD.IsHaltebetrieb = true;
                                            var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, 10, 1);
                                            canMsg.IP_ADDRESS = (uint)k35HD.IPAdresse;
                                            this.SendToCan(canMsg);
                                        }
                                        else {
                                            k35HD.IsNormal = true;
                                            var canMsg = this.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, 10, 0);
                                            canMsg.IP_ADDRESS = (uint)k35HD.IPAdresse;
                                            this.SendToCan(canMsg);
                                        }
                                    }
                                    else {
                                        // For any other camera, the alignment macro is used if
                                        // available, and otherwise plain alignment.
                                        var makro = this.KameraRenveno as IMakroAusrichten;
                                        if (makro != null) {
                                            makro.MakroAusrichten();
                                        }
                                        else {
                                            var kameraAusrichten = this.KameraRenveno as IKameraAusrichten;
                                            if (kameraAusrichten != null) {
                                                kameraAusrichten.Ausrichten();
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
