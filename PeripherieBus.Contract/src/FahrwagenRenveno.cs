/*
 * Keeps the state of a wheeled carrier with a camera head and lift arm, and turns property sets
 * and public calls into messages built by _canMessageProvider and passed to bd.SendToCan. Readings
 * come in through property setters and the internal Send* methods, which store values and raise
 * PropertyChanged or the Action events. Zoom runs from ZoomFaktorExact through ZoomFaktor to
 * BerechneZoomAnalogDigital, which splits one factor into an analog and a digital part. Pipe
 * diameter and arm angle are linked through AngleToPipeDiameterHelper, with BerechneHubarmWinkel
 * and GetDurchmesser as geometric fallback and inverse. Camera moves are dropped while a
 * camera-move macro runs on bd.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace PeripherieBus.Contract
{
    public class FahrwagenRenveno : FahrwagenRenvenoBase,
        IInnendruckStatus, IKameraLicht, System.ComponentModel.INotifyPropertyChanged, IFahrwagenNeigung, IKameraMove,
        IKameraFocus, IKameraZoom, IKameraVektorMakro, IMakroAusrichten, IMakroSchwenken, IMakroMuffeAbfahren,
        IKameraFernlicht, IKameraSchwenkPos, IKameraAusrichten,
        IKameraMoveAbsolute, IZoomExact, IFahrwagenHubarm, IFahrwagenOrtung
    {
        /// <summary>
        /// Zoom factor in percent up to which zoom is purely analog; BerechneZoomAnalogDigital maps
        /// 100..150 onto analog 0..100 and turns anything above it into a digital percentage.
        /// </summary>
        private short _fahrwagenMaxAnalogZoom = 150;
        #region Fields
        /// <summary>
        /// Table lookup between arm angle and pipe diameter; GetWinkel and GetDurchmesser return a
        /// nullable value, and callers fall back to the geometric formulas or to 0 when it has
        /// none.
        /// </summary>
        private AngleToPipeDiameterHelper _angleToPipeDiameterHelper;
        

        /// <summary>
        /// Last joystick axis values, kept so that SetMoveX and SetMoveY can each send both axes
        /// although only one of them changes.
        /// </summary>
        private sbyte _lastX;
        private sbyte _lastY;
        #region Joystick
        private const double DREHEN = 0.2; 
        /// <summary>
        /// Joystick deflection length that maps to a 135 degree tilt in SetMoveAbsolute; a
        /// deflection of 50 gives 67.5 degrees.
        /// </summary>
        private const double VERHÄLTNIS_DREHEN_MEHR = 100d;
        private const double VERHÄLTNIS_DREHEN_WENIGER = 20d;
        #endregion Joystick

        /// <summary>
        /// Gear reduction handed to GetGeschwindigkeit for each wheel in
        /// BerechneIstGeschwindigkeit.
        /// </summary>
        private const int UNTERSETZUNG = 72;
        /// <summary>
        /// Added to half the wheel diameter to get the camera height above the wheel axis;
        /// SetHubwinkelSchritt also uses it as the 25 mm tolerance when snapping a diameter to a
        /// nominal size.
        /// </summary>
        private const double UNTERSCHIED_RADMITTE_ZU_KAMERAMITTE_IN_MM = 25;

        private System.Windows.Media.Media3D.Vector3D _altKameraVektor = new Vector3D(1, 0, 0); // Ausgangsvektor 1 0 0
        /// <summary>
        /// Side axis returned by the previous ZKameraVektorNeuBerechnen call, used to keep that
        /// axis from flipping sign between steps.
        /// </summary>
        private System.Windows.Media.Media3D.Vector3D _altzKameraVektor;

        /// <summary>
        /// Current arm angle in degrees; it starts at the lower limit SetHubarmRohrmitte clamps to,
        /// and BerechneNeuenVektor tilts its reference direction by it.
        /// </summary>
        private double _hubarmWinkel = 0.001;
        private double _bildWinkel;
        private bool _isMuffeAbfahrenInaktiv = true;
        private double _licht = 50;
        private short _kameraTemperatur;
        private int _kopfRichtungX;
        private int _kopfRichtungY;
        private int _kopfRichtungZ;
        private double _led1;
        private double _led2;

        private double _helligkeit;
        private double _beleuchtung;
        private short _zoom = 2;
        private double _kopfTemperatur;
        private double _belichtungszeit;
        /// <summary>
        /// Starts at -1 so the first AnalogMode value other than -1 raises AnalogModeChanged.
        /// </summary>
        private int _analogMode = -1;

        private double _rohrDurchmesserMM;
        private bool _zielErreicht;

        private short _aktLicht;
        private short _aktAnalogZoom;
        private short _aktDigitalZoom;
        private short _aktBildHelligkeit;

        private bool _hasOrtungssonde;
        private short _ortungFrequenz;

        private double _drehWinkel;
        private double _schwenkWinkel;

        private System.Timers.Timer _joystickValuesTimer;
        private bool _isFernlicht;
        /// <summary>
        /// Analog part last sent by the ZoomFaktor setter, together with _lastDigitalZoom; a new
        /// pair goes out only when it differs from these, and both are exposed as
        /// LastAnalogZoomSend and LastDigitalZoomSend.
        /// </summary>
        private short _lastAnalogZoom;

        private int _version = 1;
        /// <summary>
        /// Analog and digital zoom used by Zoom and both SetZoom overloads, together with
        /// _aktZoomDigital; this pair is kept apart from the ZoomFaktor pair.
        /// </summary>
        private short _aktZoom;
        private short _aktZoomDigital = 100;
        private double _hubWinkelSoll;
        private bool _isSteuerbar = true;
        private bool _isInitialized = true;

        /// <summary>
        /// Diameter in mm the arm is set for; CheckNennweitenÄnderung asks the user only when a
        /// requested diameter differs from it.
        /// </summary>
        private double _durchmesser = 150;

        private double _leistungLinks;
        private double _leistungRechts;

        /// <summary>
        /// Raw wheel voltage and current values; the matching properties write them and recompute
        /// LeistungLinks or LeistungRechts.
        /// </summary>
        public short _vr_Spannung;
        public short _vr_Strom;
        public short _vl_Spannung;
        public short _vl_Strom;
        public short _hr_Spannung;
        public short _hr_Strom;
        public short _hl_Spannung;
        public short _hl_Strom;
        /// <summary>
        /// Zoom speed from the joystick; each timer tick adds a tenth of it to ZoomFaktorExact.
        /// </summary>
        private short _lastZoomGeschwindigkeit;
        private short _zoomFaktor = 100;
        private short _lastDigitalZoom = 100;
        /// <summary>
        /// Requested zoom factor in percent, kept within 100..400 by ZoomFaktorExact.
        /// </summary>
        private short _zoomFaktorExact = 100;
        private double _focus;

        /// <summary>
        /// Arm length in mm, the hypotenuse in BerechneHubarmWinkel and GetDurchmesser.
        /// </summary>
        private const double hubarmLängeMM = 480.0;
        private double _gerundeterDurchmesser;
        #endregion Fields

        #region Properties

        public bool IsFernlicht
        {
            get { return _isFernlicht; }
            // Each set sends a message, 100 when switched on and -1 when off, even when the value
            // is unchanged.
            set
            {
                _isFernlicht = value;
                if (_isFernlicht)
                {
                    bd.SendToCan(_canMessageProvider.GetFernlichtFahrwagenMessage(100));
                }
                else
                {
                    bd.SendToCan(_canMessageProvider.GetFernlichtFahrwagenMessage(-1));
                }
                OnPropertyChanged(nameof(IsFernlicht));
            }
        }

        private System.Timers.Timer JoystickValuesTimer
        {
            // Created on first use with a 40 ms interval, so while running it adjusts
            // ZoomFaktorExact about 25 times a second; System.Timers.Timer raises Elapsed on a
            // thread-pool thread.
            get
            {
                if (_joystickValuesTimer == null)
                {
                    _joystickValuesTimer = new System.Timers.Timer();
                    _joystickValuesTimer.Elapsed += _joystickValuesTimer_Elapsed;
                    _joystickValuesTimer.Interval = 40;
                }
                return _joystickValuesTimer;
            }
        }

        public System.Windows.Media.Media3D.Vector3D RichtungAusrichten { get; set; }
        public System.Windows.Media.Media3D.Vector3D RichtungSchwenken { get; set; }
        public int LichtAusrichten { get; set; }
        public int LichtSchwenken { get; set; }
        public int FocusAusrichten { get; set; }
        public int FocusSchwenken { get; set; }
        public int ZoomAnalogAusrichten { get; set; }
        public int ZoomAnalogSchwenken { get; set; }
        public int ZoomDigitalAusrichten { get; set; }
        public int ZoomDigitalSchwenken { get; set; }

        private InnendruckStatus _innendruckStatus;
        public InnendruckStatus InnendruckStatus
        {
            get { return _innendruckStatus; }
            // Only a real change stores the value and raises InnendruckStatusChanged, then
            // PropertyChanged.
            set
            {
                if (_innendruckStatus != value)
                {
                    _innendruckStatus = value;
                    InnendruckStatusChanged?.Invoke(value);
                    OnPropertyChanged(nameof(InnendruckStatus));
                }
            }
        }
        public short LastAnalogZoomSend { get => _lastAnalogZoom; }
        public short LastDigitalZoomSend { get => _lastDigitalZoom; }

        public double SchwenkWinkel
        {
            get { return _schwenkWinkel; }
            set
            {
                _schwenkWinkel = value;
                OnPropertyChanged(nameof(SchwenkWinkel));
            }
        }

        public double DrehWinkel
        {
            get { return _drehWinkel; }
            set
            {
                if (Math.Abs(_drehWinkel - value) > double.Epsilon)
                {
                    _drehWinkel = value;
                    OnPropertyChanged(nameof(DrehWinkel));
                }
            }
        }

        public short OrtungFrequenz
        {
            get { return _ortungFrequenz; }
            // Sends the frequency on every set, also when it is unchanged.
            set
            {
                _ortungFrequenz = value;

                bd.SendToCan(_canMessageProvider.GetOrtungssondeFahrwagen(value));
                OnPropertyChanged(nameof(OrtungFrequenz));
            }
        }

        public bool HasOrtungssonde
        {
            get { return _hasOrtungssonde; }
            set
            {
                _hasOrtungssonde = value;
                OnPropertyChanged(nameof(HasOrtungssonde));
            }
        }
        public int Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public bool ZielErreicht
        {
            get { return _zielErreicht; }
            set { _zielErreicht = value; }
        }
        public short AktLicht
        {
            get { return _aktLicht; }
            set
            {
                if (_aktLicht != value)
                {
                    _aktLicht = value;
                    OnPropertyChanged(nameof(AktLicht));
                }
            }
        }
        public short AktBildHelligkeit
        {
            get { return _aktBildHelligkeit; }
            set { _aktBildHelligkeit = value; }
        }

        public short AktAnalogZoom
        {
            get { return _aktAnalogZoom; }
            set
            {
                if (_aktAnalogZoom != value)
                {
                    _aktAnalogZoom = value;
                    OnPropertyChanged(nameof(AktAnalogZoom));
                    OnPropertyChanged(nameof(AktZoom));
                }
            }
        }

        public short AktDigitalZoom
        {
            get { return _aktDigitalZoom; }
            set
            {
                if (_aktDigitalZoom != value)
                {
                    _aktDigitalZoom = value;
                    OnPropertyChanged(nameof(AktDigitalZoom));
                    OnPropertyChanged(nameof(AktZoom));
                }
            }
        }

        /// <summary>
        /// Sum of the analog and digital readings; it has no backing field, so both setters notify
        /// it.
        /// </summary>
        public int AktZoom => _aktAnalogZoom + _aktDigitalZoom;

        public int KopfRichtungX { get { return _kopfRichtungX; } }
        public int KopfRichtungY { get { return _kopfRichtungY; } }
        public int KopfRichtungZ { get { return _kopfRichtungZ; } }

        public double RohrDurchmesserMM
        {
            get { return _rohrDurchmesserMM; }
            set
            {
                if (Math.Abs(_rohrDurchmesserMM - value) > double.Epsilon)
                {
                    _rohrDurchmesserMM = value;
                    OnPropertyChanged(nameof(RohrDurchmesserMM));
                }
            }
        }
        public double KopfTemperatur
        {
            get { return _kopfTemperatur; }
            // Unchanged values return early; a change raises KopfTemperaturChanged but no
            // PropertyChanged, as AnalogMode, Belichtungszeit and KameraTemperatur do for their
            // own events.
            set
            {
                if (Math.Abs(value - _kopfTemperatur) < double.Epsilon)
                    return;
                _kopfTemperatur = value;
                KopfTemperaturChanged?.Invoke(_kopfTemperatur);
            }
        }
        public int AnalogMode
        {
            get { return _analogMode; }
            set
            {
                if (value == _analogMode)
                    return;
                _analogMode = value;
                AnalogModeChanged?.Invoke(_analogMode);
            }
        }
        public double Belichtungszeit
        {
            get { return _belichtungszeit; }
            set
            {
                if (Math.Abs(value - _belichtungszeit) < double.Epsilon)
                    return;
                _belichtungszeit = value;
                BelichtungszeitChanged?.Invoke(_belichtungszeit);
            }
        }
        public double Beleuchtung
        {
            get { return _beleuchtung; }
            // Storing sends nothing; the value goes out as the mode argument of SetLedStrom on the
            // next LED1, LED2 or Helligkeit set.
            set
            {
                _beleuchtung = value;
            }
        }
        public double LED1
        {
            get { return _led1; }
            set
            {
                _led1 = value;
                OnPropertyChanged(nameof(LED1));
                // Each LED property sends the whole LED state with all four values truncated to
                // short, so 12.7 goes out as 12.
                SetLedStrom((short)_led1, (short)_led2, (short)_beleuchtung, (short)_helligkeit);
            }
        }
        public double LED2
        {
            get { return _led2; }
            set
            {
                _led2 = value;
                OnPropertyChanged(nameof(LED2));
                SetLedStrom((short)_led1, (short)_led2, (short)_beleuchtung, (short)_helligkeit);
            }
        }
        public double Helligkeit
        {
            get { return _helligkeit; }
            set
            {
                // Clamped to 0..100 before it is stored and sent.
                if (value > 100d)
                {
                    value = 100d;
                }
                if (value < 0d)
                {
                    value = 0d;
                }
                _helligkeit = value;
                OnPropertyChanged(nameof(Helligkeit));
                SetLedStrom((short)_led1, (short)_led2, (short)_beleuchtung, (short)_helligkeit);
            }
        }
        public bool IsSteuerbar
        {
            get { return _isSteuerbar; }
            set
            {
                if (_isSteuerbar != value)
                {
                    _isSteuerbar = value;
                    OnPropertyChanged(nameof(IsSteuerbar));
                }
            }
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
            set
            {
                _isInitialized = value;

                // IsSteuerbar follows IsInitialized, and SetMove, SetMoveX and SetMoveY do nothing
                // while it is false.
                UpdateIsSteuerbar();
            }
        }

        private void UpdateIsSteuerbar()
        {
            if (IsInitialized)
            {
                IsSteuerbar = true;
            }
            else
            {
                IsSteuerbar = false;
            }
        }

        /// <summary>
        /// Aktiviert oder deaktiviert den Makro für das abfahren der Kamera für die Muffendichtheitsüberprüfung drücken sie dies Propertie um ihn zu aktualisieren. 
        /// </summary>
        public bool IsMuffeAbfahrenInaktiv
        {
            get { return _isMuffeAbfahrenInaktiv; }
        }

        /// <summary>
        /// Welchen Winkel der Bildausschnitt hat. 
        /// </summary>
        public double BildWinkel
        {
            get { return _bildWinkel; }
            set
            {
                if (_bildWinkel != value)
                {
                    _bildWinkel = value;
                    OnPropertyChanged(nameof(BildWinkel));
                }
            }
        }

        /// <summary>
        /// Zoom Stufe. 0 für Minimaler Zoom ,1 für den Standard Zoom und 2 für den maximalen Zoom (anlog aber nicht digital)
        /// </summary>
        public short Zoom
        {
            get { return _zoom; }
            set
            {
                // Only a changed value does anything. Stages 0, 2 and 4 set analog/digital to
                // 0/100, 100/100 and 100/150 and send that pair; any other value is stored and
                // notified without a message.
                if (_zoom != value)
                {
                    _zoom = value;
                    OnPropertyChanged(nameof(Zoom));
                    if (_zoom == 0)
                    {
                        _aktZoom = 0;
                        _aktZoomDigital = 100;
                        bd.SendToCan(_canMessageProvider.GetFahrwagenZoom(0, 100));
                    }
                    else if (_zoom == 2)
                    {
                        _aktZoom = 100;
                        _aktZoomDigital = 100;
                        bd.SendToCan(_canMessageProvider.GetFahrwagenZoom(100, 100));

                    }
                    else if (_zoom == 4)
                    {
                        _aktZoom = 100;
                        _aktZoomDigital = 150;
                        bd.SendToCan(_canMessageProvider.GetFahrwagenZoom(100, 150));

                    }
                }
            }
        }

        public short ZoomFaktorExact
        {
            get
            {
                return _zoomFaktorExact;
            }
            set
            {
                // Clamped to 100..400; only a change reaches ZoomFaktor, so timer ticks at a limit
                // send nothing.
                if (value < 100) value = 100;
                if (value > 400) value = 400;
                if (_zoomFaktorExact != value)
                {
                    _zoomFaktorExact = value;
                    ZoomFaktor = value;
                    OnPropertyChanged(nameof(ZoomFaktorExact));
                }
            }
        }

        public short ZoomFaktor
        {
            get
            {
                return _zoomFaktor;
            }

            private set
            {
                short analog = 100;
                short digital = 0;
                if (value < 100) value = 100;

                // The factor is split into parts, which are sent only when analog change plus
                // digital change is at least 1 in size; the factor itself is always stored and
                // notified. For 200 the split is analog 100, digital 133.
                BerechneZoomAnalogDigital(out analog, out digital, value);
                if (Math.Abs((analog - _lastAnalogZoom) + (digital - _lastDigitalZoom)) >= 1)
                {
                    _lastAnalogZoom = analog;
                    _lastDigitalZoom = digital;
                    bd.SendToCan(_canMessageProvider.GetFahrwagenZoom(analog, digital));
                }
                _zoomFaktor = value;
                OnPropertyChanged(nameof(ZoomFaktor));
                OnPropertyChanged(nameof(ZoomFaktorRound));
            }
        }

        private short RoundZoom(short zoom)
        {
            // Rounds to the nearest multiple of ten; Math.Round rounds halves to even, so 125
            // gives 120 and 135 gives 140.
            return (short)(Math.Round((double)zoom / 10d, 0) * 10d);
        }

        public short ZoomFaktorRound => RoundZoom(ZoomFaktor);

        /// <summary>
        /// Close inverse of BerechneZoomAnalogDigital: analog 0..100 maps to 100..150 and the
        /// digital percent multiplies it. Analog 40, digital 100 gives 120; analog 100, digital 133
        /// gives 199.5. With analog 0 or below the base stays 100.
        /// </summary>
        public double BerechneZoomFaktor(double analog, double digital)
        {
            double retVal = 100;
            if (analog > 0)
                retVal = 100 + ((analog * 50) / 100);
            return retVal * (digital / 100);
        }

        private void BerechneZoomAnalogDigital(out short analog, out short digital, short value)
        {
            // als erstes den Anlogen wert berechnen

            double boden = 0;
            // Analog share is the part of value above 100, capped at the analog maximum and scaled
            // to 0..100. With a maximum of 150, value 120 gives boden 20 and analog 40; value 200
            // gives analog 100.
            if (value > _fahrwagenMaxAnalogZoom)
                boden = _fahrwagenMaxAnalogZoom - 100;
            else
                boden = value - 100;
            analog = (short)((boden / (double)(_fahrwagenMaxAnalogZoom - 100)) * 100);


            // und nun den Digitalen Anteil berechnen
            short digitalAnteil = (short)(value - _fahrwagenMaxAnalogZoom);
            // Below the analog maximum the digital part stays at 100, a factor of 1. Above it the
            // excess is taken as a percentage of the maximum: value 200 gives 50/150 = 33.3, so
            // digital 133; value 400 gives 266.
            if (digitalAnteil < 0)
            {
                digital = 100;
                return;
            }
            double digitalProzent = ((double)digitalAnteil / (double)_fahrwagenMaxAnalogZoom) * 100;
            digital = (short)(digitalProzent + 100);
        }

        /// <summary>
        /// Hubarmwinkel als total rohsignal vom sensor. kommt nur von der canAnwndung . alle anderen WInkel sind vewrzeitert. Modus "FAhre anhand des Sollwinkels"
        /// </summary>
        /// <value>
        /// Winkel vom Hubarm als rohsignal.
        /// </value>
        public double HubWinkelSoll
        {
            get { return _hubWinkelSoll; }
            set
            {
                // A change also sets Durchmesser from the angle table, or to 0 when the table has
                // no entry for this angle and wheel diameter. Callers wanting another diameter
                // assign Durchmesser after this setter, as SetHubarmRohrmitte and
                // SetHubwinkelSchritt do.
                if (Math.Abs(_hubWinkelSoll - value) > double.Epsilon)
                {
                    _hubWinkelSoll = value;
                    var pipeDiameter = _angleToPipeDiameterHelper.GetDurchmesser(value, RaddurchmesserInMm);
                    if (pipeDiameter.HasValue)
                    {
                        Durchmesser = pipeDiameter.Value;
                    }
                    else
                    {
                        Durchmesser = 0;
                    }
                    OnPropertyChanged(nameof(HubWinkelSoll));
                }
            }
        }

        public double Durchmesser
        {
            get { return _durchmesser; }
            set
            {
                if (Math.Abs(_durchmesser - value) > double.Epsilon)
                {
                    _durchmesser = value;
                    OnPropertyChanged(nameof(Durchmesser));
                }
            }
        }
        /// <summary>
        /// Der Aktuelle HubarmWinkel.
        /// </summary>
        public double HubWinkel
        {
            get { return _hubarmWinkel; }
            set
            {
                // Stores, notifies and raises HubWinkelChanged on every set, with no change check
                // and no message.
                _hubarmWinkel = value;
                OnPropertyChanged(nameof(HubWinkel));
                HubWinkelChanged?.Invoke(_hubarmWinkel);
            }
        }
        /// <summary>
        /// Setzt das Licht des Fahrwagens zwischen 0-100%
        /// </summary>
        public double Licht
        {
            get { return _licht; }
            set
            {
                // Clamped to 0..100, then sent truncated to short on every set.
                if (value > 100)
                {
                    value = 100;
                }
                else if (value < 0)
                {
                    value = 0;
                }

                _licht = value;
                OnPropertyChanged(nameof(Licht));
                bd.SendToCan(_canMessageProvider.GetFahrwagenLicht((short)value));
            }
        }

        public double LichtAnzeige
        {
            // Light on a 0..10 scale; Math.Round rounds halves to even, so 55 shows 6 and 45 shows
            // 4.
            get { return Math.Round(_licht / 10); }
        }

        public double LeistungLinks
        {
            get
            {
                return _leistungLinks;
            }
            set
            {
                _leistungLinks = value;
                OnPropertyChanged(nameof(LeistungLinks));
            }
        }

        public double LeistungRechts
        {
            get
            {
                return _leistungRechts;
            }
            set
            {
                _leistungRechts = value;
                OnPropertyChanged(nameof(LeistungRechts));
            }
        }

        public short HL_Drehzahl { get; set; }
        public short HL_Spannung { get { return _hl_Spannung; } set { _hl_Spannung = value; UpdateLeistungLinks(); } }

        private void UpdateLeistungLinks()
        {
            // Power is 96 times the front and the rear current, each divided by 1000; currents 500
            // and 250 give 48 + 24 = 72. The voltages take no part in it, though their setters
            // also call this method.
            LeistungLinks = (double)((96 * _vl_Strom / 1000d) + (96 * _hl_Strom / 1000d));
            LeistungLinksAnzeige = LeistungLinks;
        }

        private void UpdateLeistungRechts()
        {
            LeistungRechts = (double)((96 * _vr_Strom / 1000d) + (96 * _hr_Strom / 1000d));
            LeistungRechtsAnzeige = LeistungRechts;
        }

        public short HL_Strom { get { return _hl_Strom; } set { _hl_Strom = value; UpdateLeistungLinks(); } }
        public short HL_Stationierung { get; set; }
        public short HR_Drehzahl { get; set; }
        public short HR_Spannung { get { return _hr_Spannung; } set { _hr_Spannung = value; UpdateLeistungRechts(); } }
        public short HR_Strom { get { return _hr_Strom; } set { _hr_Strom = value; UpdateLeistungRechts(); } }
        public short HR_Stationierung { get; set; }
        public short VR_Drehzahl { get; set; }
        public short VR_Strom { get { return _vr_Strom; } set { _vr_Strom = value; UpdateLeistungRechts(); } }
        public short VR_Spannung { get { return _vr_Spannung; } set { _vr_Spannung = value; UpdateLeistungRechts(); } }
        public short VR_Stationierung { get; set; }
        public short VL_Drehzahl { get; set; }
        public short VL_Spannung { get { return _vl_Spannung; } set { _vl_Spannung = value; UpdateLeistungLinks(); } }
        public short VL_Strom { get { return _vl_Strom; } set { _vl_Strom = value; UpdateLeistungLinks(); } }
        public short VL_Stationierung { get; set; }

        public short KameraTemperatur
        {
            get { return _kameraTemperatur; }
            set
            {
                if (_kameraTemperatur != value)
                {
                    _kameraTemperatur = value;
                    KameraTemperaturChanged?.Invoke(_kameraTemperatur);
                }
            }
        }

        public double Focus
        {
            get
            {
                return _focus;
            }

            set
            {
                if (_focus != value)
                {
                    _focus = value;
                    OnPropertyChanged(nameof(Focus));
                }
            }
        }

        public double FocusAnzeige
        {
            get
            {
                return _focus;
            }
        }
        #endregion Properties
        #region Konstruktoren
        public FahrwagenRenveno(IPeripherie peripherie) : base(peripherie)
        {
            _angleToPipeDiameterHelper = new AngleToPipeDiameterHelper();
        }
        #endregion Konstruktoren
        internal void SetKameraWinkelChanged(int x, int y, int z)
        {
            bd.SendToCan(_canMessageProvider.GetKameraSteuerModus(x, y, z));
        }

        public void SendeLichtGeschwindigkeit(short value)
        {
            bd.SendToCan(_canMessageProvider.GetLichtGeschwindigkeitMessage(value));
        }

        public void SendeLichtRelativ(sbyte relativValue)
        {
            bd.SendToCan(_canMessageProvider.GetLichtRelativMessage(relativValue));
        }

        public void SetZoom(double relativ)
        {
            SendeZoomGeschwindigkeit((short)relativ);
        }

        /// <summary>
        /// A speed of 0 stops the timer and any other value starts it; the timer then applies the
        /// stored speed on every tick until a 0 arrives.
        /// </summary>
        public void SendeZoomGeschwindigkeit(short value)
        {
            _lastZoomGeschwindigkeit = value;
            if (_lastZoomGeschwindigkeit == 0)
            {
                JoystickValuesTimer.Stop();
            }
            else
            {
                JoystickValuesTimer.Start();
            }
        }

        private void _joystickValuesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Stopping first keeps ticks from overlapping while ZoomFaktorExact sends. The
                // step is speed / 10 in integer arithmetic, so speeds from -9 to 9 change nothing
                // and 55 adds 5 per tick.
                _joystickValuesTimer.Stop();
                ZoomFaktorExact += (short)(_lastZoomGeschwindigkeit / 10);
            }
            finally
            {
                _joystickValuesTimer.Start();
            }
        }

        #region public-Funktionen

        public double SetHubarmRohrmitte(double rohrDurchmesserMM)
        {
            // The angle comes from the table for this diameter and wheel size, otherwise from
            // BerechneHubarmWinkel.
            RohrDurchmesserMM = rohrDurchmesserMM;
            double kameraHöhe = RaddurchmesserInMm / 2 + UNTERSCHIED_RADMITTE_ZU_KAMERAMITTE_IN_MM;

            var angle = _angleToPipeDiameterHelper.GetWinkel((short)rohrDurchmesserMM, RaddurchmesserInMm);
            if (!angle.HasValue)
            {
                angle = BerechneHubarmWinkel(rohrDurchmesserMM, kameraHöhe, RadAbstand);
            }
            
            // The clamp keeps the angle within 0.001..45 degrees. NaN fails both comparisons, so
            // it is caught separately and becomes 0.
            if (angle > 45)
            {
                angle = 45;
            }
            else if (angle < 0.001)
            {
                angle = 0.001;
            }
            if (Double.IsNaN(angle.Value))
                angle = 0;
            // HubWinkelSoll must come before Durchmesser: its setter writes the table diameter,
            // which the requested diameter then overwrites. GerundeterDurchmesser is set so that a
            // later UpdateHubwikelSoll works from this diameter.
            HubWinkel = angle.Value;
            HubWinkelSoll = angle.Value;
            Durchmesser = rohrDurchmesserMM;
            GerundeterDurchmesser = rohrDurchmesserMM;

            bd.SendToCan(_canMessageProvider.GetCamRoverHubeinheitWinkelSetzen(angle.Value));
            bd.SendToCan(_canMessageProvider.GetHubeinheitDurchmesser(Durchmesser));
            Ausrichten();
            SetKamera(0, 0);
            // nochmal aufgrund verzögerung bei der Hubarmfahrt und bei erstem Anzeigefehler beim kamera kopf
            bd.SendToCan(_canMessageProvider.GetCamRoverHubeinheitWinkelSetzen(angle.Value));
            bd.SendToCan(_canMessageProvider.GetHubeinheitDurchmesser(Durchmesser));
            Ausrichten();
            SetKamera(0, 0);
            return angle.Value;
        }
        public void FahreHubarmAufSollWinkel()
        {
            // Makes the target angle the current one and sends it with the current diameter, with
            // Ausrichten and SetKamera before and after the messages as in SetHubarmRohrmitte.
            HubWinkel = HubWinkelSoll;
            Ausrichten();
            SetKamera(0, 0);
            bd.SendToCan(_canMessageProvider.GetCamRoverHubeinheitWinkelSetzen(HubWinkel));
            bd.SendToCan(_canMessageProvider.GetHubeinheitDurchmesser(Durchmesser));
            Ausrichten();
            SetKamera(0, 0);
        }

        // Kameraspezifische Methoden

        internal void SetZoom(short zoom, short zoomDigital)
        {
            // Sets both zoom parts directly, without limits, and sends them.
            _aktZoom = zoom;
            _aktZoomDigital = zoomDigital;
            bd.SendToCan(_canMessageProvider.GetFahrwagenZoom(_aktZoom, _aktZoomDigital));

        }

        /// <summary>
        /// Setzt den Zoom bzw. verändert den Zoom anhand der übergebenenen Relativen Geschwindigkeit.
        /// </summary>
        /// <param name="zoomRelativ">Der Relative Wert, um den der Zoom verändert werden soll (-100 - +100)</param>
        public void SetZoom(short zoomRelativ)
        {
            // Positive steps fill the analog part up to 100 and put the rest into the digital
            // part: from analog 80 and digital 100, +30 gives 100 and 110. Negative steps first
            // take from the digital part above 100: from 100/110, -30 gives digital 100 and analog
            // 80.
            var maxWert = (short)100;
            if (zoomRelativ > 0)
            {
                // wenn der Zoom vergrößert werden soll

                // wieviel Zoom ist noch im analogen Bereich verfügbar
                short zoomFrei = (short)(maxWert - _aktZoom);
                if (zoomFrei < 0) zoomFrei = 0;

                // reicht der verbleibende analoge Zoom 
                if (zoomFrei >= zoomRelativ)
                {
                    _aktZoom = (short)(_aktZoom + zoomRelativ);
                }
                else
                {
                    // Analogen Zoom komplett ausnutzen
                    _aktZoom += zoomFrei;
                    _aktZoomDigital += (short)(zoomRelativ - zoomFrei);
                }
            }
            else
            {
                // der Zoom soll verkleinert werden, wird wohl so nicht benutzt, aber zur Sicherheit vorhanden

                // wieviel Zoom ist noch im digitalen Bereich verfügbar
                short zoomFrei = (short)(_aktZoomDigital - maxWert);
                // A step of 0 also lands in this branch and changes nothing, but the pair is still
                // sent.
                if (zoomFrei < 0) zoomFrei = 0;

                // reicht der verbleibende digitale Zoom 
                if (zoomFrei >= Math.Abs(zoomRelativ))
                {
                    _aktZoomDigital = (short)(_aktZoomDigital + zoomRelativ);
                }
                else
                {
                    // Digitalen Zoom komplett ausnutzen
                    _aktZoomDigital -= zoomFrei;
                    _aktZoom += (short)(zoomRelativ + zoomFrei);
                }


            }

            // nicht ins negative gehen
            if (_aktZoom < 0) _aktZoom = 0;

            // Minimaler wert vom Digitalzoom ist 100% (multfaktor 1)
            if (_aktZoomDigital < 100) _aktZoomDigital = 100;
            // After these limits analog is at least 0 with no upper bound, digital stays within
            // 100..200, and the pair is sent on every call.
            if (_aktZoomDigital > 200) _aktZoomDigital = 200;

            bd.SendToCan(_canMessageProvider.GetFahrwagenZoom(_aktZoom, _aktZoomDigital));
        }

        public void SetDeformationsmessung(bool p)
        {
            bd.SendToCan(_canMessageProvider.GetDeformationsmessung(p));
        }

        public void SetJoystickRohdaten(short x, short y, short z)
        {
            var makroFahrwagen = bd as IMakro;
            // Raw joystick data is dropped while bd is an IMakro whose current macro moves the
            // camera; without IMakro or without a macro it is sent.
            if (makroFahrwagen == null || makroFahrwagen.Makro == null || !makroFahrwagen.Makro.IsCameraMoveMakro)
                bd.SendToCan(_canMessageProvider.GetJoystockRohdatenMessage(x, y, z));
            else
                return;
        }

        private void OnCameraMoved()
        {
            if (CameraMoved != null)
            {
                CameraMoved?.Invoke(true);
            }
        }

        public void SetMove(sbyte x, sbyte y)
        {
            // Sends both axes as given; unlike SetMoveX and SetMoveY it leaves _lastX and _lastY
            // unchanged.
            if (IsSteuerbar)
            {
                var makroFahrwagen = bd as IMakro;
                if (makroFahrwagen == null || makroFahrwagen.Makro == null || !makroFahrwagen.Makro.IsCameraMoveMakro)
                    bd.SendToCan(_canMessageProvider.GetJoystockRohdatenMessage(x, y, 0));

                // CameraMoved is raised even when a running camera macro suppressed the message.
                OnCameraMoved();
            }
        }

        public void SetMoveX(sbyte value)
        {
            if (IsSteuerbar)
            {
                // Only the X axis changes; Y is resent with its last value and the third axis as
                // 0.
                _lastX = value;

                var makroFahrwagen = bd as IMakro;
                if (makroFahrwagen == null || makroFahrwagen.Makro == null || !makroFahrwagen.Makro.IsCameraMoveMakro)
                    bd.SendToCan(_canMessageProvider.GetJoystockRohdatenMessage(_lastX, _lastY, 0));

                OnCameraMoved();
            }
        }
        public void SetMoveY(sbyte value)
        {
            if (IsSteuerbar)
            {
                _lastY = value;

                var makroFahrwagen = bd as IMakro;
                if (makroFahrwagen == null || makroFahrwagen.Makro == null || !makroFahrwagen.Makro.IsCameraMoveMakro)
                    bd.SendToCan(_canMessageProvider.GetJoystockRohdatenMessage(_lastX, _lastY, 0));

                OnCameraMoved();
            }
        }

        public event EventSetFocus SetCamFocus;

        public void SetFocus(double relativ)
        {
            // The relative focus step is truncated to int before it is sent.
            bd.SendToCan(_canMessageProvider.GetFocusFahrwagenChanged((int)relativ));
        }

        public void SetFocusPosition(double absolut, bool showFocusÄnderung = false)
        {
            // Sends the position truncated to short with a fixed second argument of 100;
            // FocusAnzeige is only notified on request and shows _focus, which this call does not
            // change.
            bd.SendToCan(_canMessageProvider.GetFahrwagenFocusAbsolut((short)absolut, 100));
            if (showFocusÄnderung)
            {
                OnPropertyChanged(nameof(FocusAnzeige));
            }
        }

        public void SetBildFocus(int lastRealX, int lastRealY)
        {
            bd.SendToCan(_canMessageProvider.GetFocusBildausschnitt(lastRealX, lastRealY));

        }

        public void SetKamera(double xRotation, double yRotation)
        {
        }

        /// <summary>
        /// Der Ganze Peripherie Ausrichten Vorgang wird gestartet.
        /// </summary>
        public void Ausrichten()
        {
            // AusrichtenClicked subscribers run before the message is sent.
            if (AusrichtenClicked != null)
                AusrichtenClicked();

            bd.SendToCan(_canMessageProvider.GetAusrichtenMessage());
        }
        /// <summary>
        /// Setzt Hubarm fest aus Rohrdurchmesser. Die Kameraposition wird von den die zentrumsbreiten der 
        /// Laufräder abgeleitet.
        /// </summary>
        /// <param name="rohrDurchmesserINmm"></param>
        public double BerechneHubarmWinkel(double rohrDurchmesserINmm)
        {
            double kameraHöhe = RaddurchmesserInMm / 2 + UNTERSCHIED_RADMITTE_ZU_KAMERAMITTE_IN_MM;
            return BerechneHubarmWinkel(rohrDurchmesserINmm, kameraHöhe, RadAbstand);
        }
        /// <summary>
        /// Setzt Hubarm fest aus Rohrdurchmesser.
        /// </summary>
        /// <param name="rohrDurchmesserINmm"></param>
        public double BerechneHubarmWinkel(double rohrDurchmesserINmm, double kameraHöhe, double räderBreite)
        {

            // die orthogonale wird berechnet anhand des Abstandes der Räder halb durch den Radius gerechnet
            // kameraHöhe - die orthogonale = Gegenkathede von der das sin berechnet wird
            //  die Hypothenuse wird berechnet aus der Hubarmlänge

            double r = rohrDurchmesserINmm / 2;
            // sin(acos(b / 2r)) · r is the distance from the pipe centre to the line joining the
            // wheel contacts; subtracting the camera height and dividing by the arm length gives
            // the sine of the arm angle. With a 600 mm pipe, 200 mm RadAbstand and 100 mm wheels:
            // r = 300, 282.8 - 75 = 207.8, / 480 = 0.433, about 25.7 degrees.
            double d = (Math.Sin(Math.Acos(räderBreite / 2 / r)) * r - kameraHöhe) / hubarmLängeMM;
            double retVal = (Math.Asin(d)) * 180 / Math.PI;
            // A pipe narrower than RadAbstand makes Acos NaN, and a camera already at or above the
            // needed height gives a non-positive angle; both return 0. Otherwise a fixed 3.5
            // degrees is added, so the example returns about 29.2.
            if (double.IsNaN(retVal) || double.IsInfinity(retVal) || retVal <= 0)
            {
                retVal = 0;
            }
            else
            {
                retVal += 3.5;
            }
            return retVal;
        }

        public double GetDurchmesser(double winkel)
        {
            // Inverse of BerechneHubarmWinkel: the 3.5 degree offset is removed, the centre
            // distance rebuilt, and half the wheel spacing added by Pythagoras. With the numbers
            // above, 29.2 degrees gives back 282.8 and 100, so a 300 mm radius and 600 mm
            // diameter.
            winkel -= 3.5;

            double kameraHöhe = RaddurchmesserInMm / 2 + UNTERSCHIED_RADMITTE_ZU_KAMERAMITTE_IN_MM;
            double r3 = Math.Sin(winkel * Math.PI / 180) * hubarmLängeMM + kameraHöhe;
            var radAbstand = RadAbstand / 2;
            return Math.Sqrt((r3 * r3) + (radAbstand * radAbstand)) * 2;
        }

        public double GeschwindigkeitMaxZoom
        {
            get; set;
        }

        public double GeschwindigkeitMinZoom
        {
            get; set;
        }

        public event Action<bool> CameraMoved;

        /// <summary>
        /// 1 - 12 In welchem Winkel du auf den Kamerakopf schaust. -105 bedutet, dass man direkt von oben auf den Kamerakopf schaut
        /// -195 von oben nach herunter (genau so wie -15) und 180 geradeaus (von Links nach recht)
        /// 
        /// </summary>
        public int? UhrzeitKameraBlickRichtung
        {
            get
            {
                return GetUhrzeitKameraBlickRichtung(SchwenkWinkel, DrehWinkel);
            }
        }

        /// <summary>
        /// Uhrzeit der Blickrichtung aus Schwenk- und Drehwinkel eines Kamerakopfs (auch für die Kameras mit Schwenkkopf).
        /// </summary>
        internal static int? GetUhrzeitKameraBlickRichtung(double schwenkWinkel, double drehWinkel)
        {
            // Within 30 degrees of tilt either way no clock position is given.
            if (schwenkWinkel < 30 && schwenkWinkel > -30)
            {
                return null;
            }
            int rv = 0;

            double d = drehWinkel;

            // A negative tilt looks to the opposite side, so the rotation is turned by 180 degrees
            // and then brought back once into -180..180.
            if (schwenkWinkel < 0)
            {
                d += 180;
            }

            if (d < -180)
            {
                d += 360;
            }
            else if (d > 180)
            {
                d -= 360;
            }

            // Each hour covers 30 degrees, with 0 at 3 o'clock and negative values running towards
            // 12. Tilt 60 with rotation -90 gives 12; tilt -60 with rotation -90 becomes 90 and
            // gives 6. A value in no range, such as NaN, returns 0.
            if (d < 15 && d >= -15)
            {
                rv = 3;
            }
            else if (d <= -15 && d >= -45)
            {
                rv = 2;
            }
            else if (d <= -45 && d >= -75)
            {
                rv = 1;
            }
            else if (d <= -75 && d >= -105)
            {
                rv = 12;
            }
            else if (d <= -105 && d >= -135)
            {
                rv = 11;
            }
            else if (d <= -135 && d >= -165)
            {
                rv = 10;
            }
            else if ((d <= -165 && d >= -180) || (d >= 165 && d <= 180))
            {
                rv = 9;
            }
            else if (d <= 165 && d >= 135)
            {
                rv = 8;
            }
            else if (d <= 135 && d >= 105)
            {
                rv = 7;
            }
            else if (d <= 105 && d >= 75)
            {
                rv = 6;
            }
            else if (d <= 75 && d >= 45)
            {
                rv = 5;
            }
            else if (d <= 45 && d >= 15)
            {
                rv = 4;
            }

            return rv;
        }

        public int? UhrzeitKameraBlickRichtungOhneOffset
        {
            get
            {
                // Returns the same value as UhrzeitKameraBlickRichtung.
                return UhrzeitKameraBlickRichtung;
            }
        }

        public event Action<InnendruckStatus> InnendruckStatusChanged;


        public event Action<double> FocusChanged;

        /// <summary>
        /// Setzt das Licht punktuell auf eine vom Nutzer bestimmten Wert.
        /// </summary>
        /// <param name="änderung">Änderung des Lichts -100 bis 100.</param>
        public void SetLicht(double änderung, bool showLichtÄnderung)
        {
            // The value becomes the new absolute light, so the Licht setter clamps it to 0..100
            // and sends it.
            Licht = änderung;
            if (showLichtÄnderung)
            {
                OnPropertyChanged(nameof(LichtAnzeige));
            }
        }

        /// <summary>
        /// Setzt, den Focus punktuell auf einen vom Nutzer bestimmten Wert.
        /// </summary>
        /// <param name="fokusValue">Zwischen 0 für nach innen,100 nach Mitte und 200 nach außen.</param>
        public void SetFocus(double fokusValue, bool showFokusÄnderung)
        {
            // Sends the value as a relative focus step through SetFocus(double).
            SetFocus(fokusValue);
            if (showFokusÄnderung)
            {
                OnPropertyChanged(nameof(FocusAnzeige));
            }
        }
        #region Makro


        public double MaxSchwenkWinkel
        {
            get;
        }

        /// <summary>
        /// Diese Methode verfährt die Kamera so, dass sie an einer bestimmten stelle hinschaut
        /// </summary>
        public void SetMoveAbsolute(double x, double y)
        {
            // in Polarkoordinaten umwandeln
            // Polarkoordinaten(Winkel, Länge)
            Vector convert = new Vector(x, y);

            // The length of (x, y) sets the tilt, 135 degrees per 100; the Atan2 direction,
            // shifted by -90, sets the rotation. Input (0, 100) gives tilt 135 and rotation -90.
            double kippWinkel = convert.Length / VERHÄLTNIS_DREHEN_MEHR * 135;
            double winkel = Math.Atan2(x, y) * 180 / Math.PI;
            winkel -= 90;
            var richtungsVektor = WinkelToVector((float)kippWinkel, (float)winkel);

            // Axes are reordered and signed for the message, scaled by 100 and truncated; input
            // (0, 0) gives tilt 0, direction (0, 0, -1), and sends (100, 0, 0).
            var can = _canMessageProvider.GetKameraSteuerModus(
                    (int)(-(richtungsVektor.Z * 100)),
                    (int)(richtungsVektor.Y * 100),
                    (int)(-(richtungsVektor.X * 100)));
            bd.SendToCan(can);
        }

        private System.Numerics.Vector3 WinkelToVector(float kippWinkelGrad, float drehWinkelGrad)
        {
            // The cross product of (0, 0, -1) and (0, 1, 0) is (1, 0, 0), so the tilt turns the
            // forward direction (0, 0, -1) about the X axis and the rotation then turns it about
            // the forward axis; degrees are converted to radians for CreateFromAxisAngle.
            var start = new System.Numerics.Vector3(0, 1, 0);
            var neuesZiel = new System.Numerics.Vector3(0, 0, -1);
            var crossProd = System.Numerics.Vector3.Cross(neuesZiel, start);

            var matX = System.Numerics.Matrix4x4.CreateFromAxisAngle(crossProd, kippWinkelGrad / 180 * (float)Math.PI);
            var matY = System.Numerics.Matrix4x4.CreateFromAxisAngle(neuesZiel, drehWinkelGrad / 180 * (float)Math.PI);
            return System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Transform(System.Numerics.Vector3.Transform(neuesZiel, matX), matY)); //durch die Multiplikation der Matrize entsteht ein Verzerrung im Vektor, also wird der Vektor neu normalisiert                
        }

        #endregion Makro
        #endregion public-Funktionen
        #region private-Funktionen

        public event EventSetBlende		SetCamLicht;
        /// <summary>
        /// verfährt die Kamera in die ursprüngliche Postition und schwenkt sie zwischen
        /// 120° und -120° je nach dem was gerade im sichtbereich ist, damit man eventuell Fremdkörper oder abweichungen
        /// im Rohr feststellen kann.
        /// </summary>
        public event Action MuffeAbfahrenFertig;

        /// <param name="obj">Kamerawinkel zwischen 0 und 35 je höhere Zahl, je weiter schaut man nach oben.</param>
        public event Action<int> KameraSteuerModusChanged;
        public event Action<double> HubWinkelChanged;
        public event Action<short, short, short, short> VLChanged;
        public event Action<short, short, short, short> VRChanged;
        public event Action<short, short, short, short> HLChanged;
        public event Action<short, short, short, short> HRChanged;
        /// <summary>
        /// Veraltet ! da von fahrwagen kamen ganz komische werte, deswegen jetzt als Modus eingebaut
        /// </summary>
        public event Action AusrichtenClicked;
        public event Action<short, short, short> KopfRichtungChanged;
        public event Action<short> KameraTemperaturChanged;
        public event Action<double> KopfTemperaturChanged;
        public event Action<double> BelichtungszeitChanged;
        public event Action<int> AnalogModeChanged;
        #endregion private-Funktionen


        protected virtual void OnSendeZoomGeschwindigkeitChanged(short obj)
        {
            // Sends the speed only when it differs from the last sent value; that field starts at
            // 0, so a first 0 is not sent.
            if (_lastZoomGeschwindigkeitTmp != obj)
            {
                bd.SendToCan(_canMessageProvider.GetZoomGeschwindigkeitMessage(obj));
                _lastZoomGeschwindigkeitTmp = obj;
            }
        }
        private short _lastZoomGeschwindigkeitTmp;

        #region NeueFunktionen
        internal void SetzeWinkel(double durchmesser)
        {
            // Uses only the geometric formula, not the angle table, and sets both angles; the
            // HubWinkelSoll setter then takes Durchmesser from the table.
            var angle = BerechneHubarmWinkel(durchmesser);
            HubWinkel = angle;
            HubWinkelSoll = angle;
        }

        internal void BerechneIstGeschwindigkeit()
        {
            // w = Umfang des Laufrades in cm
            double w = (RaddurchmesserInMm / 10) * Math.PI;
            // Each wheel speed comes from its speed reading, the wheel circumference in cm and the
            // gear reduction; IstGeschwindigkeit gets the plain mean of the four wheels.
            int z = UNTERSETZUNG;     //eingebaute Zahnräder
            double linksHinten = this.GetGeschwindigkeit(HL_Drehzahl, w, z);
            double rechtsHinten = this.GetGeschwindigkeit(HR_Drehzahl, w, z);
            double linksVorne = this.GetGeschwindigkeit(VL_Drehzahl, w, z);
            double rechtsVorne = this.GetGeschwindigkeit(VR_Drehzahl, w, z);
            double durchschnitt = (linksHinten + rechtsHinten + linksVorne + rechtsVorne) / 4;

            IstGeschwindigkeit = durchschnitt;
        }

        #endregion NeueFunktionen

        #region Makro ausrichten
        public void MakroAusrichten()
        {
            // Does nothing unless bd is an IMakro; then it queues a head-position macro from
            // RichtungAusrichten and the light, focus and zoom settings for aligning.
            var makroFahrwagen = bd as IMakro;
            if (makroFahrwagen != null)
            {

                makroFahrwagen.AddMakro(new MakroBefehle.FahrwagenPositioniereKameraKopf(RichtungAusrichten,
                    LichtAusrichten,
                    FocusAusrichten,
                    ZoomAnalogAusrichten,
                    ZoomDigitalAusrichten));



            }
        }
        #endregion Makro ausrichten


        #region Makro schwenken
        public MakroBefehle.IMakroBefehl MakroSchwenken()
        {
            var makroFahrwagen = bd as IMakro;
            if (makroFahrwagen != null)
            {
                // Same as MakroAusrichten with the Schwenken settings, but returns the queued
                // command, or null when bd is no IMakro.
                var rv = new MakroBefehle.FahrwagenPositioniereKameraKopf(RichtungSchwenken,
                    LichtSchwenken,
                    FocusSchwenken,
                    ZoomAnalogSchwenken,
                    ZoomDigitalSchwenken);
                makroFahrwagen.AddMakro(rv);
                return rv;
            }
            return null;
        }
        #endregion Makro schwenken

        #region Makro Muffe Abfahren
        public void MakroMuffeAbfahren()
        {
            var makroFahrwagen = bd as IMakro;
            if (makroFahrwagen != null)
            {

                // Queues the circle macro with the two speed properties, both 0 until set.
                makroFahrwagen.AddMakro(new MakroBefehle.FahrwagenVertikalerKreis(GeschwindigkeitMinZoom, GeschwindigkeitMaxZoom));
            }
        }
        #endregion Makro Muffe Abfahren

        public void SetLedStrom(short led1Value, short led2Value, short mode, short helligkeit)
        {
            bd.SendToCan(_canMessageProvider.GetLedStrom(led1Value, led2Value, mode, helligkeit));
        }
        /// <summary>
        /// sendet die aktuellen Messdatan wie Spannung, Rotationszahl,... wenn sich Änderungen ergeben haben
        /// </summary>
        internal void SendVLChanged()
        {
            // Raises the event with the current properties for this wheel; the three methods below
            // do the same for their wheels.
            if (VLChanged != null)
            {
                VLChanged(VL_Drehzahl, VL_Spannung, VL_Strom, VL_Stationierung);
            }
        }
        /// <summary>
        /// sendet die aktuellen Messdatan wie Spannung, Rotationszahl,... wenn sich Änderungen ergeben haben
        /// </summary>
        internal void SendVRChanged()
        {
            if (VRChanged != null)
            {
                VRChanged(VR_Drehzahl, VR_Spannung, VR_Strom, VR_Stationierung);
            }
        }
        /// <summary>
        /// sendet die aktuellen Messdatan wie Spannung, Rotationszahl,... wenn sich Änderungen ergeben haben
        /// </summary>
        internal void SendHLChanged()
        {
            if (HLChanged != null)
            {
                HLChanged(HL_Drehzahl, HL_Spannung, HL_Strom, HL_Stationierung);
            }
        }
        /// <summary>
        /// sendet die aktuellen Messdatan wie Spannung, Rotationszahl,... wenn sich Änderungen ergeben haben
        /// </summary>
        internal void SendHRChanged()
        {
            if (HRChanged != null)
            {
                HRChanged(HR_Drehzahl, HR_Spannung, HR_Strom, HR_Stationierung);
            }
        }

        /// <summary>
        /// neue Kamera-Messages erstellt
        /// </summary>
        /// <param name="x">der aktuelle CamAnlge im Format 0,01°/bit, 0..36000</param>
        /// <param name="y">der aktuelle CamAnlge im Format 0,01°/bit, 0..36000</param>
        /// <param name="z">der aktuelle CamAnlge im Format 0,01°/bit, 0..36000</param>
        /// <param name="zielErreicht">1 wenn angefahrene Zielposition erreicht wurde</param>
        public void SendKopfRichtung(int x, int y, int z, int zielErreicht)
        {
            // Stores the raw direction; ZielErreicht is true only for the value 1.
            _kopfRichtungX = x;
            _kopfRichtungY = y;
            _kopfRichtungZ = z;
            ZielErreicht = zielErreicht == 1;

            // DrehWinkel is the signed angle of (y, -z) from (1, 0), within -180..180;
            // SchwenkWinkel is the unsigned angle of the whole vector from the X axis, 0..180. (0,
            // 0, -100) gives rotation 90 and tilt 90, which GetUhrzeitKameraBlickRichtung maps to
            // 6.
            double ang = Vector.AngleBetween(new Vector(1, 0), new Vector(y, -z));
            DrehWinkel = ang;

            double ang2 = Vector3D.AngleBetween(new Vector3D(1, 0, 0), new Vector3D(x, y, z));
            SchwenkWinkel = ang2;

            // Components are cast to short for the event.
            KopfRichtungChanged?.Invoke((short)x, (short)y, (short)z);
        }
        public void SetSchärfeFilter()
        {
            bd.SendToCan(_canMessageProvider.GetFahrwagenSchärfeFilter());
        }
        public void SetHomeSweetHome(bool valueFahrwagen, bool valueKabeltrommel)
        {
            bd.SendToCan(_canMessageProvider.GetHomeSweetHome(valueFahrwagen, valueKabeltrommel));
        }

        /// <summary>
        /// Prüft, ob eine änderung auf das gegebene Rohr zugelässig ist. Und setzt diese eventuell um. 
        /// </summary>
        /// <param name="rohrDurchmesserMM"></param>
        public bool CheckNennweitenÄnderung(double rohrDurchmesserMM, string frage, string überschrift)
        {
            Utilities.KMessageBoxResult msgBoxResult;
            bool retVal = false;
            // An equal diameter returns false without asking.
            if (Math.Abs(rohrDurchmesserMM - _durchmesser) > double.Epsilon)
            {
                msgBoxResult = Utilities.KMessageBoxResult.None;
                Action act = () =>
                {
                    msgBoxResult = Utilities.RenvenoMessageBox.Show(frage, überschrift, Utilities.KMessageBoxButton.YesNo);
                };
                // The message box runs on the application dispatcher, or on the current thread's
                // dispatcher when there is no application; from another thread Invoke blocks until
                // the user answers, so msgBoxResult is set before it is read.
                var disp = Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher;
                if (disp.CheckAccess()) act();
                else disp.Invoke(act);

                // Only Yes moves the arm through SetHubarmRohrmitte and returns true; any other
                // answer leaves everything as it was.
                if (msgBoxResult == Utilities.KMessageBoxResult.Yes)
                {
                    SetHubarmRohrmitte(rohrDurchmesserMM);
                    retVal = true;
                }
            }
            return retVal;
        }

        public System.Windows.Media.Media3D.Vector3D BerechneNeuenVektor(sbyte x, sbyte y, System.Windows.Media.Media3D.Vector3D kameraVektor)
        {
            // Builds a local frame from the current camera vector: a side axis from
            // ZKameraVektorNeuBerechnen and a third axis from their cross product.
            System.Windows.Media.Media3D.Vector3D aktZ = ZKameraVektorNeuBerechnen(kameraVektor);
            System.Windows.Media.Media3D.Vector3D aktY = System.Windows.Media.Media3D.Vector3D.CrossProduct(aktZ, kameraVektor);

            // Each joystick unit turns 0.02 degrees, so the sbyte extreme of 127 turns 2.54
            // degrees per call; y turns about the side axis, then x about the third axis.
            System.Windows.Media.Media3D.AxisAngleRotation3D aar1 = new System.Windows.Media.Media3D.AxisAngleRotation3D(
                 aktZ, y * 0.02);            //Z
            System.Windows.Media.Media3D.AxisAngleRotation3D aar2 = new System.Windows.Media.Media3D.AxisAngleRotation3D(
                aktY, x * 0.02); //Y

            System.Windows.Media.Media3D.RotateTransform3D myRotateTransform3DY = new System.Windows.Media.Media3D.RotateTransform3D(aar1);
            System.Windows.Media.Media3D.RotateTransform3D myRotateTransform3DX = new System.Windows.Media.Media3D.RotateTransform3D(aar2);

            System.Windows.Media.Media3D.Transform3DGroup transformGroup = new System.Windows.Media.Media3D.Transform3DGroup();

            // First, add the Rotate transform.

            transformGroup.Children.Add(myRotateTransform3DY);
            transformGroup.Children.Add(myRotateTransform3DX);

            var kameraNeu = transformGroup.Transform(kameraVektor);
            System.Windows.Media.Media3D.Vector3D komplettGeradeaus = new System.Windows.Media.Media3D.Vector3D(-1, 0, 0);


            // Reference direction is (-1, 0, 0) turned about Z by the current arm angle.
            System.Windows.Media.Media3D.AxisAngleRotation3D aar4 = new System.Windows.Media.Media3D.AxisAngleRotation3D(new System.Windows.Media.Media3D.Vector3D(0, 0, 1), _hubarmWinkel);
            System.Windows.Media.Media3D.RotateTransform3D myRotateTransform3DH = new System.Windows.Media.Media3D.RotateTransform3D(aar4);

            var kameraneuH = myRotateTransform3DH.Transform(komplettGeradeaus);


            // A result within 45 degrees of that direction is refused and the input vector is
            // returned unchanged.
            if (System.Windows.Media.Media3D.Vector3D.AngleBetween(kameraNeu, kameraneuH) < 45)
            {
                return kameraVektor;
            }

            return kameraNeu;
        }

        private System.Windows.Media.Media3D.Vector3D ZKameraVektorNeuBerechnen(System.Windows.Media.Media3D.Vector3D aktKameraVektor)
        {
            // Horizontal and vertical angles of the camera vector against +X; more than 90 degrees
            // in either means it points backwards.
            double gradenZ = Math.Atan2(aktKameraVektor.Y, aktKameraVektor.X) * 180 / Math.PI; //horizontal
            System.Windows.Media.Media3D.Vector3D aktZ;
            double gradenZ2 = Math.Atan2(aktKameraVektor.Z, aktKameraVektor.X) * 180 / Math.PI;//vertikal
            if (Math.Abs(gradenZ) > 90 || Math.Abs(gradenZ2) > 90)
            {
                // The side axis is camera × (0, 1, 0); when pointing backwards it is negated, but
                // negated back if that would flip it by more than 170 degrees from the previous
                // axis, so the frame does not jump between calls.
                aktZ = System.Windows.Media.Media3D.Vector3D.CrossProduct(aktKameraVektor, new System.Windows.Media.Media3D.Vector3D(0, 1, 0));
                aktZ.Negate();
                if (System.Windows.Media.Media3D.Vector3D.AngleBetween(_altzKameraVektor, aktZ) > 170)
                {
                    aktZ.Negate();
                }
            }
            else
            {
                aktZ = System.Windows.Media.Media3D.Vector3D.CrossProduct(aktKameraVektor, new System.Windows.Media.Media3D.Vector3D(0, 1, 0));
            }
            // Stored for the comparison on the next call.
            _altzKameraVektor = aktZ;

            return aktZ;
        }

        private double BerechneBildWinkel(double aktSchwenkWinkel, double aktDrehWinkel, double aktHubWinkel)
        {
            Vector3D hubarmrichtung = new Vector3D(1, 0, -0.5);
            Vector3D hubarmrichtung2 = new Vector3D(1, 0, 0.5);
            Transform3DGroup dWD = new Transform3DGroup();

            RotateTransform3D aar1 = new RotateTransform3D(new AxisAngleRotation3D(
                 new Vector3D(0, 1, 0), aktSchwenkWinkel));            //Z
            dWD.Children.Add(aar1);
            RotateTransform3D aar2 = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), aktDrehWinkel));
            RotateTransform3D aar3 = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 0, 1), aktHubWinkel)); //Z

            Transform3DGroup myTransformGroup = new Transform3DGroup();
            myTransformGroup.Children.Add(aar1);
            myTransformGroup.Children.Add(aar2);
            myTransformGroup.Children.Add(aar3);

            hubarmrichtung = myTransformGroup.Transform(hubarmrichtung);
            hubarmrichtung2 = myTransformGroup.Transform(hubarmrichtung2);
            Vector3D cross = Vector3D.CrossProduct(hubarmrichtung2, hubarmrichtung);
            var angle = Vector3D.AngleBetween(cross, new Vector3D(0, 1, 0));
            if (cross.Z <= 0)
            {
                angle = 360 - angle;
            }

            // hier die drehung des Kamerakopfes über den Schwenkwinkel einrecrhen
            // formel = aktuellerDrehWinkel * cos(aktSchwenkWinkel) = rückgängig machen
            var angle2 = angle + (aktDrehWinkel * Math.Cos((aktSchwenkWinkel) / 180 * Math.PI));

            // wenn die Kamera genau von vorn und hinten kommt, mus man noch umrechnen
            if (Math.Abs(aktSchwenkWinkel - 0) < double.Epsilon)
            {
                if (Math.Abs(aktDrehWinkel - 180) < double.Epsilon)
                {
                    return 270;
                }
                else return 90;
            }

            return angle2;
        }

        internal void SendKameraTemperatur(short kameraTemperatur)
        {
            // Goes through the property, so KameraTemperaturChanged fires only on a change.
            KameraTemperatur = kameraTemperatur;
        }

        public void SetHubwinkelSchritt(double winkel)
        {
            // Nominal diameters in mm, in steps of 50 up to 800, then 900 and 1000.
            var durchmessers = new List<double>();
            durchmessers.Add(150.0);
            durchmessers.Add(200.0);
            durchmessers.Add(250.0);
            durchmessers.Add(300.0);
            durchmessers.Add(350.0);
            durchmessers.Add(400.0);
            durchmessers.Add(450.0);
            durchmessers.Add(500.0);
            durchmessers.Add(550.0);
            durchmessers.Add(600.0);
            durchmessers.Add(650.0);
            durchmessers.Add(700.0);
            durchmessers.Add(750.0);
            durchmessers.Add(800.0);
            durchmessers.Add(900.0);
            durchmessers.Add(1000.0);
            GerundeterDurchmesser = 0.0;
            // Diameter for the given angle from GetDurchmesser; the first nominal size within 25
            // mm wins, so 612 becomes 600.
            var durchm = GetDurchmesser(winkel);


            foreach (var item in durchmessers)
            {
                if (Math.Abs(item - durchm) <= UNTERSCHIED_RADMITTE_ZU_KAMERAMITTE_IN_MM)
                {
                    GerundeterDurchmesser = item;
                    break;
                }
            }
            // Below 150 the result is 150; above 800 with no match it is 800, so 850 becomes 800
            // while 880 matches 900.
            if (durchm < 150)
            {
                GerundeterDurchmesser = 150;
            }
            else if (durchm > 800 && GerundeterDurchmesser == 0.0)
            {
                GerundeterDurchmesser = 800;
            }

            // The target angle is recomputed from the snapped diameter; Durchmesser is set
            // afterwards so the snapped value overwrites what the HubWinkelSoll setter took from
            // the table.
            UpdateHubwikelSoll(true);
            Durchmesser = GerundeterDurchmesser;
        }

        public void UpdateHubwikelSoll(bool updateHubWinkelSoll = true)
        {
            double kameraHöhe = RaddurchmesserInMm / 2 + UNTERSCHIED_RADMITTE_ZU_KAMERAMITTE_IN_MM;

            // Angle from the table for the snapped diameter, truncated to short, otherwise from
            // the geometric formula.
            var kippwinkel = _angleToPipeDiameterHelper.GetWinkel((short)GerundeterDurchmesser, RaddurchmesserInMm);
            if (!kippwinkel.HasValue)
            {
                kippwinkel = BerechneHubarmWinkel(GerundeterDurchmesser, kameraHöhe, RadAbstand);
            }
            // True goes through the HubWinkelSoll setter, which acts only on a change and also
            // rewrites Durchmesser; false writes the field and notifies without touching
            // Durchmesser.
            if (updateHubWinkelSoll)
            {
                HubWinkelSoll = kippwinkel.Value;
            }
            else
            {
                _hubWinkelSoll = kippwinkel.Value;
                OnPropertyChanged(nameof(HubWinkelSoll));
            }
        }

        /// <summary>
        /// Last snapped or requested diameter, written by SetHubarmRohrmitte and
        /// SetHubwinkelSchritt and read by UpdateHubwikelSoll.
        /// </summary>
        private double GerundeterDurchmesser
        {
            get
            {
                return _gerundeterDurchmesser;
            }
            set
            {
                _gerundeterDurchmesser = value;
            }
        }
    }
}
