/*
 * Decodes the hand controller's HID input reports and builds the short output reports that switch
 * its outputs. GetAxisButtonValues runs once per report. Report 0x02 yields thirteen axis values
 * in the order of Axes, passes battery figures and board identifiers to Peripherie, and raises the
 * Bearbeiten events. Report 0x03 yields two orientation quaternions, the battery level and laser
 * distance digits; these become direction vectors, angles and DistanceMeasurement events. Output
 * always goes through GetMessage, which packs the switch properties into one command byte. Which
 * command each axis drives is set by SetMapping with a default mapping, chosen from the attached
 * peripherals and the control board software number read from report 0x02.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;
using System.Numerics;
using Utilities;

namespace Joystick.USB
{
    /// <summary>
    /// State carries over between reports: the Ausrichten and Entlasten latches, the board records
    /// and the laser digits all persist. Each decode therefore depends on earlier reports, and the
    /// first report 0x02 with data also sends an output report.
    /// </summary>
    public class JoystickProfi4_2023: JoystickBase, IJoystickMapped, IJoystick, INotifyPropertyChanged, IJoystickProTab
    {
        /// <summary>
        /// Speed states written by ParseFahrwagen, which sets only STOP and the two SCHNELL values;
        /// these become y = 100 and y = -100.
        /// </summary>
        public enum Geschwindigkeit
        {
            STOP = 0,
            VORWÄRTS_NORMAL = 1,
            VORWÄRTS_SCHNELL = 2,
            RÜCKWÄRTS_NORMAL = 3,
            RÜCKWÄRTS_SCHNELL = 4
        }

        /// <summary>
        /// Sideways state from ParseFahrwagen; when both side bits are set the result is KEINE.
        /// </summary>
        public enum Richtung
        {
            KEINE = 0,
            LINKS = 1,
            RECHTS = 2
        }

        private byte _minTemperatur;
        private byte _maxTemperatur;
        private uint _akkufüllstand;
        private byte _temperaturTablet;
        /// <summary>
        /// Written at the end of every ParseFahrwagen call; they are protected, so derived classes
        /// can read the last decoded carriage state.
        /// </summary>
        protected Geschwindigkeit _lastGeschwindigkeit;
        protected Richtung _lastRichtung;
        private uint _seriennummerSteuer;
        private uint _seriennummerPower;
        /// <summary>
        /// Set by the first report 0x02 that holds data; that same report switches on the charging
        /// and 48 V bits and sends them.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Latch driven by the shifted Z value with hysteresis. While it is set, axes 0 to 4 report
        /// 0 instead of their stick and wheel values.
        /// </summary>
        private bool _isAusrichten;

        private int? _gradMagnetSensor;
        private int? _statusMagnetSensor;
        private int? _statusMagnet;
        private int? _statusAcceleration;
        private int? _statusGyroskop;
        private int? _statusSystem;

        private double _steigung;
        private double _richtung2D;
        private double _richtung2DRotation;

        private PlatinenSoftwareNummer _platinenSoftwareNummerSteuer;
        private PlatinenSoftwareNummer _platinenSoftwareNummerPower;

        private readonly IAxis _axisX;
        private readonly IAxis _axisY;
        private readonly IAxis _axisZ;
        private readonly IAxis _axisA;
        private readonly IAxis _axisB;
        private readonly IAxis _axisC;
        private readonly IAxis _axis_Links_Oben;
        private readonly IAxis _axis_Links_Unten;
        private readonly IAxis _axis_Rechts_Oben;
        private readonly IAxis _axis_Rechts_Unten;
        private readonly IAxis _drehRadLinks;
        private readonly IAxis _drehRadRechts;
        private readonly IAxis _joystickAnalogObenLinks;

        /// <summary>
        /// Characters of the previous laser reading. A new DistanceMeasurement is raised only when
        /// one of them changes, so the same distance measured twice in a row is reported once.
        /// </summary>
        private char _lastLaserMM;
        private char _lastLaserCM;
        private char _lastLaserDM;
        private char _lastLaserM;
        private char _lastLaserZ_m;
        private char _lastLaserH_m;
        /// <summary>
        /// Gets the value of key pair four's upper key: 128 when bit 7 of data[12] is set and bit 6
        /// is not, otherwise 0. When bit 6 is set the pair reports 64 and this stays 0.
        /// </summary>
        private int _last_taster_Unten_Rechts_Minus;
        /// <summary>
        /// Control board software revision from data[28..29] of report 0x02. Report 0x03 reads the
        /// tablet temperature only when this is at least 2244. It starts at 0, so the temperature
        /// stays 0 until a report 0x02 has arrived.
        /// </summary>
        private ushort _softwareRevSteuer;

        /// <summary>
        /// The Bearbeiten events come from the Beeinflussungen block of report 0x02 and fire only
        /// for non-zero values. DistanceMeasurementRichtungsVectorChanged fires on every report
        /// 0x03 whose orientation decodes without an exception.
        /// </summary>
        public event Action<Vector3, Vector3> DistanceMeasurementRichtungsVectorChanged;
        public event Action<uint> SeriennummerPowerChanged;
        public event Action<int> BearbeitenDrehenY;
        public event Action<int> BearbeitenAusrichten;
        public event Action<int> BearbeitenZoom;
        public event Action<int, int, int> BearbeitenBewegen2D;
        public event Action<int> BearbeitenMultiScaleImageOpacity;
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Battery level byte data[22] of report 0x03; the private setter raises PropertyChanged
        /// only when the value differs.
        /// </summary>
        public uint Akkufüllstand
        {
            get { return _akkufüllstand; }
            private set
            {
                if (_akkufüllstand != value)
                {
                    _akkufüllstand = value;
                    OnPropertyChanged("Akkufüllstand");
                }
            }
        }

        /// <summary>
        /// Takes data[23] of report 0x03, or 0 when the control board revision is below 2244; it
        /// notifies only on change.
        /// </summary>
        public byte TemperaturTablet
        {
            get { return _temperaturTablet; }
            private set
            {
                if (_temperaturTablet != value)
                {
                    _temperaturTablet = value;
                    OnPropertyChanged("TemperaturTablet");
                }
            }
        }

        private bool _isEntlasten;
        private bool _nullWerteBewegenGesendet;
        private bool _nullWerteDrehenGesendet;
        private bool _nullWerteZoomGesendet;
        private bool _laserModulAn;
        private bool _ledZusatzbeleuchtung;
        private bool _laserMessung;
        private string _lastError;
        private bool _tabletLaden;
        private bool _strom48V;
        /// <summary>
        /// Both are raised only from report 0x03: DistanceMeasurement with the parsed distance,
        /// DistanceMeasurementError with a message when the digits do not parse.
        /// </summary>
        public event Action<float> DistanceMeasurement;
        public event Action<string> DistanceMeasurementError;

        /// <summary>
        /// Receives the full text of any exception thrown while decoding report 0x03. Unlike the
        /// other properties, it notifies on every assignment, even when the text is the same.
        /// </summary>
        public string LastError
        {
            get { return _lastError; }
            set
            {
                _lastError = value;
                OnPropertyChanged(nameof(LastError));
            }
        }

        /// <summary>
        /// Heading in degrees of LastRichtungsVector, set to minus (atan2(Z, X) in degrees plus
        /// 90); worked numbers are at its assignment in GetAxisButtonValues.
        /// </summary>
        public double Richtung2D
        {
            get { return _richtung2D; }
            private set
            {
                if (_richtung2D != value)
                {
                    _richtung2D = value;
                    OnPropertyChanged(nameof(Richtung2D));
                }
            }
        }

        public double Richtung2DRotation
        {
            get { return _richtung2DRotation; }
            private set
            {
                if (_richtung2DRotation != value)
                {
                    _richtung2DRotation = value;
                    OnPropertyChanged(nameof(Richtung2DRotation));
                }
            }
        }


        /// <summary>
        /// Slope in degrees, the arcsine of the Y part of the normalized distance vector; it keeps
        /// its old value when that part is NaN.
        /// </summary>
        public double Steigung
        {
            get { return _steigung; }
            private set
            {
                if (_steigung != value)
                {
                    _steigung = value;
                    OnPropertyChanged(nameof(Steigung));
                }
            }
        }

        /// <summary>
        /// Set to true at the start of every report 0x03 and never cleared, even when decoding that
        /// report throws.
        /// </summary>
        public bool LaserVorhanden { get; private set; }

        /// <summary>
        /// These four have public setters that notify only on change; GetAxisButtonValues never
        /// writes them.
        /// </summary>
        public int? StatusMagnet
        {
            get { return _statusMagnet; }
            set
            {
                if (_statusMagnet != value)
                {
                    _statusMagnet = value;
                    OnPropertyChanged(nameof(StatusMagnet));
                }
            }
        }

        public int? StatusAcceleration
        {
            get { return _statusAcceleration; }
            set
            {
                if (_statusAcceleration != value)
                {
                    _statusAcceleration = value;
                    OnPropertyChanged(nameof(StatusAcceleration));
                }
            }
        }

        public int? StatusGyroskop
        {
            get { return _statusGyroskop; }
            set
            {
                if (_statusGyroskop != value)
                {
                    _statusGyroskop = value;
                    OnPropertyChanged(nameof(StatusGyroskop));
                }
            }
        }

        public int? StatusSystem
        {
            get { return _statusSystem; }
            set
            {
                if (_statusSystem != value)
                {
                    _statusSystem = value;
                    OnPropertyChanged(nameof(StatusSystem));
                }
            }
        }

        /// <summary>
        /// Neither TabletLaden nor Strom48V notifies or sends anything. A new value reaches the
        /// controller only with the next GetMessage, for example when LaserModulAn changes or
        /// WriteUSBReport is called.
        /// </summary>
        public bool TabletLaden
        {
            get { return _tabletLaden; }
            set
            {
                if (_tabletLaden != value)
                {
                    _tabletLaden = value;
                }
            }
        }

        public bool Strom48V
        {
            get { return _strom48V; }
            set
            {
                if (_strom48V != value)
                {
                    _strom48V = value;
                }
            }
        }

        /// <summary>
        /// A change sends a full output report at once, with all current bits; setting the same
        /// value again sends nothing.
        /// </summary>
        public bool LaserModulAn
        {
            get { return _laserModulAn; }
            set
            {
                if (_laserModulAn != value)
                {
                    _laserModulAn = value;
                    WriteUSBReport();
                }
            }
        }

        /// <summary>
        /// Same pattern as LaserModulAn: only a real change sends a report, carrying the LED bit 4.
        /// </summary>
        public bool LedZusatzbeleuchtung
        {
            get { return _ledZusatzbeleuchtung; }
            set
            {
                if (_ledZusatzbeleuchtung != value)
                {
                    _ledZusatzbeleuchtung = value;
                    WriteUSBReport();
                }
            }
        }

        /// <summary>
        /// Sends on every assignment, even an unchanged one. GetMessage copies the flag into bit 6
        /// and then clears it, so setting true sends one request and the property reads false
        /// afterwards.
        /// </summary>
        public bool LaserMessung
        {
            get { return _laserMessung; }
            set
            {
                _laserMessung = value;
                WriteUSBReport();
            }
        }

        /// <summary>
        /// Returns -1 until the first report 0x02 with data, which stores data[23..24] here once.
        /// </summary>
        public int GetProduktId()
        {
            return _produktIDProfi4;
        }


        /// <summary>
        /// Returns -1 until the first report 0x02 with data, which stores data[25] once.
        /// </summary>
        public int GetRevisionID()
        {

            return _revisionID;
        }


        public Vector3 LastRichtungsVector
        {
            get { return _lastRichtungsVector; }
            private set
            {
                if (_lastRichtungsVector != value)
                {
                    _lastRichtungsVector = value;
                    OnPropertyChanged("LastRichtungsVector");
                }
            }
        }

        public Vector3 LastRichtungsVectorRotation
        {
            get { return _lastRichtungsVectorRotation; }
            private set
            {
                if (_lastRichtungsVectorRotation != value)
                {
                    _lastRichtungsVectorRotation = value;
                    OnPropertyChanged("LastRichtungsVectorRotation");
                }
            }
        }

        /// <summary>
        /// Sends the normal command message with bytes 5 to 8 replaced by the two 16-bit values in
        /// BitConverter order, which is little-endian on x86 and x64. For example, steuerId 0x1234
        /// gives bytes 0x34, 0x12. Because it uses GetMessage, it also clears a pending
        /// LaserMessung.
        /// </summary>
        public void WriteIds(Int16 steuerId, Int16 steuerRev)
        {
            var bytes = GetMessage();

            byte[] steuerIdbytes = null;
            steuerIdbytes = BitConverter.GetBytes(steuerId);

            byte[] steuerRevbytes = null;
            steuerRevbytes = BitConverter.GetBytes(steuerRev);

            bytes[5] = steuerIdbytes[0];
            bytes[6] = steuerIdbytes[1];
            bytes[7] = steuerRevbytes[0];
            bytes[8] = steuerRevbytes[1];

            if (HidDevice != null)
            {
                HidDevice.Write(bytes);
            }
        }
        private Vector3 _lastRichtungsVector;
        private Vector3 _lastRichtungsVectorRotation;

        /// <summary>
        /// Holds (0, -1, 0) transformed by the rotation matrix, with X and Z negated like the other
        /// vectors. It replaces LastRichtungsVectorRotation for the heading once the rotation slope
        /// exceeds 45 degrees.
        /// </summary>
        public Vector3 LastRichtungsVectorRotationLiegend
        {
            get { return _lastRichtungsVectorRotationLiegend; }
            private set
            {
                if (_lastRichtungsVectorRotationLiegend != value)
                {
                    _lastRichtungsVectorRotationLiegend = value;
                    OnPropertyChanged("LastRichtungsVectorRotationLiegend");
                }
            }
        }
        private Vector3 _lastRichtungsVectorRotationLiegend;

        public uint SeriennummerSteuer => _seriennummerSteuer;

        /// <summary>
        /// Power board serial number, taken from data[46..49] of each report 0x02 when it differs
        /// from the stored value.
        /// </summary>
        public uint SeriennummerPower
        {
            get { return _seriennummerPower; }
            private set
            {
                _seriennummerPower = value;
                OnSeriennummerPowerChanged(value);
            }
        }

        /// <summary>
        /// Heading in tenths of a degree, written from Richtung2DRotation. A change notifies both
        /// this property and GradMagnetSensorGrad and is passed to Peripherie when one is attached.
        /// </summary>
        public int? GradMagnetSensor
        {
            get { return _gradMagnetSensor; }
            set
            {
                if (_gradMagnetSensor != value)
                {
                    _gradMagnetSensor = value;
                    OnPropertyChanged(nameof(GradMagnetSensor));
                    OnPropertyChanged(nameof(GradMagnetSensorGrad));

                    Peripherie?.SendGradMagnetSensorChanged(_gradMagnetSensor);
                }
            }
        }

        /// <summary>
        /// Converts tenths back to degrees: 1234 gives 123.4, and null gives 0.
        /// </summary>
        public double GradMagnetSensorGrad
        {
            get
            {
                double grad = 0;

                if (GradMagnetSensor != null)
                {
                    grad = GradMagnetSensor.Value / 10d;
                }

                return grad;
            }
        }


        /// <summary>
        /// Passed to Peripherie on change in the same way as GradMagnetSensor; the report decoding
        /// never writes it.
        /// </summary>
        public int? StatusMagnetSensor
        {
            get { return _statusMagnetSensor; }
            set
            {
                if (_statusMagnetSensor != value)
                {
                    _statusMagnetSensor = value;
                    OnPropertyChanged(nameof(StatusMagnetSensor));

                    Peripherie?.SendeStatusMagnetSensorChanged(_statusMagnetSensor);
                }
            }
        }

        /// <summary>
        /// -1 marks a value not yet read. Each is filled once by the first report 0x02 with data,
        /// and later reports do not overwrite it.
        /// </summary>
        private int _produktIDProfi4 = -1;
        private int _revisionID = -1;


        /// <summary>
        /// USB product and vendor IDs, supplied to JoystickBase through these overrides.
        /// </summary>
        protected override int ProductId
        {
            get { return 0xffcd; }
        }

        protected override int VendorId
        {
            get { return 0x483; }
        }

        /// <summary>
        /// Yields the axes in index order 0 to 12. This is the order in which GetAxisButtonValues
        /// fills axisValues, so the n-th value matches the axis built with Axis(n).
        /// </summary>
        public override IEnumerable<IAxis> Axes
        {
            get
            {
                yield return _axisX;
                yield return _axisY;
                yield return _axisZ;
                yield return _axisA;
                yield return _axisB;
                yield return _axisC;
                yield return _axis_Links_Oben;
                yield return _axis_Links_Unten;
                yield return _axis_Rechts_Oben;
                yield return _axis_Rechts_Unten;
                yield return _drehRadLinks;
                yield return _drehRadRechts;
                yield return _joystickAnalogObenLinks;
            }
        }

        public override IEnumerable<IButton> Buttons
        {
            get
            {
                yield return null;
            }
        }

        public override IEnumerable<IGesture> Gestures
        {
            get
            {
                yield return null;
            }
       
        }

        /// <summary>
        /// JoystickX takes the Y Hell value and JoystickY the X Hell value, both as computed for
        /// the axis list; JoystickZ holds Z after the +350 shift.
        /// </summary>
        public short JoystickX { get; private set; }

        public short JoystickY { get; private set; }

        public short JoystickZ { get; private set; }

        /// <summary>
        /// Signed data[52] of report 0x02, set to 0 when its magnitude is below 16.
        /// </summary>
        public int JoystickObenLinks { get; private set; }

        /// <summary>
        /// Replaced as a whole by every report 0x02; report 0x03 leaves it unchanged.
        /// </summary>
        public IList<int> AxisValues { get; set; }

        /// <summary>
        /// Creates the thirteen axes with the indices that GetAxisButtonValues fills, then applies
        /// the default camera mapping. No board record exists yet, so axis 5 gets
        /// InputCommandPeripherieCameraAusrichten until a report leads to a remap.
        /// </summary>
        public JoystickProfi4_2023(IMakro makro)
            : base(makro)
        {
            _axisX               = new Axis(0);
            _axisY               = new Axis(1);
            _axisZ               = new Axis(2);
            _axisA               = new Axis(3);
            _axisB               = new Axis(4);
            _axisC               = new Axis(5);
            _axis_Links_Oben     = new Axis(6);
            _axis_Links_Unten    = new Axis(7);
            _axis_Rechts_Oben    = new Axis(8);
            _axis_Rechts_Unten   = new Axis(9);
            _drehRadLinks        = new Axis(10);
            _drehRadRechts       = new Axis(11);
            _joystickAnalogObenLinks = new Axis(12);

            SetMapping(GetDefaultMappingPeripherie(true));
        }

        private void OnSeriennummerPowerChanged(uint seriennummer)
        {
            SeriennummerPowerChanged?.Invoke(seriennummer);
        }

        protected override void DeviceRemovedHandler()
        {
        }

        /// <summary>
        /// Always returns new lists, and buttonValues is always empty. axisValues stays empty for a
        /// null report, an unknown report number and report 0x03.
        /// </summary>
        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues,
                                                    out IList<bool> buttonValues)
        {
            axisValues = new List<int>();
            buttonValues = new List<bool>();

            if (report != null)
            {
                var data = report.Data;

                // Report 0x02 carries sticks, wheels, keys, battery figures and board identifiers;
                // BitConverter reads each multi-byte field little-endian on x86 and x64.
                if (report.ReportNr == 0x02)
                {
                    if (data.Length >= 4)
                    {
                        // 4 Joystick Achsen,1 Verfahreinheit Achse, 4 Rad Achsen, Alle absolut von -200 bis 200
                        short joystickZvalueHell = BitConverter.ToInt16(new byte[] { data[2], data[3] }, 0);

                        // Shifts Z from data[2..3] so that rest position 0 becomes 350. Raw -340
                        // gives 10 and sets _isAusrichten; raw 330 gives 680 and sets
                        // _isEntlasten.
                        joystickZvalueHell = (short)(joystickZvalueHell + 350);

                        // Both latches use hysteresis. Ausrichten is set at 10 or below and
                        // cleared only at 350 or above. Entlasten is set at 680 or above and
                        // cleared only at 350 or below. Jitter near a threshold therefore does not
                        // toggle them.
                        if (joystickZvalueHell <= 10)
                        {
                            _isAusrichten = true;
                        }
                        else if (_isAusrichten)
                        {
                            if (joystickZvalueHell >= 350) _isAusrichten = false;
                        }

                        if (joystickZvalueHell >= 680)
                        {
                            _isEntlasten = true;
                        }
                        else if (_isEntlasten)
                        {
                            if (joystickZvalueHell <= 350) _isEntlasten = false;
                        }

                        #region Eventwerte verarbeiten

                        // Axis 0 is Y Gelb/Schwarz from data[0..1] with a dead zone of 50. Values
                        // beyond it move 50 toward zero: raw 350 gives 300, raw -80 gives -30 and
                        // raw -30 gives 0.
                        short joystickYvalueGelbSchwarz = 0;
                        double tot = 50; // Toterkennung
                        double n = (350 - tot) / 100;

                        joystickYvalueGelbSchwarz = BitConverter.ToInt16(new byte[] { data[0], data[1] }, 0);
                        if (joystickYvalueGelbSchwarz < -tot)
                        {
                            joystickYvalueGelbSchwarz = (short)(joystickYvalueGelbSchwarz + tot);
                        }
                        else if (joystickYvalueGelbSchwarz > tot)
                        {
                            joystickYvalueGelbSchwarz = (short)(joystickYvalueGelbSchwarz - tot);
                        }
                        else
                        {
                            joystickYvalueGelbSchwarz = 0;
                        }

                        // While Ausrichten holds, axes 0 to 4 get 0, so their commands see a stick
                        // at rest.
                        if (_isAusrichten)
                            axisValues.Add(0);
                        else
                            axisValues.Add(joystickYvalueGelbSchwarz);

                        // Axis 1 is X Gelb/Schwarz from data[4..5], handled the same way as axis
                        // 0.
                        short joystickXvalueGelbSchwarz = 0;
                        tot = 50; // Toterkennung
                        n = (350 - tot) / 100;

                        joystickXvalueGelbSchwarz = BitConverter.ToInt16(new byte[] { data[4], data[5] }, 0);
                        if (joystickXvalueGelbSchwarz < -tot)
                        {
                            joystickXvalueGelbSchwarz = (short)(joystickXvalueGelbSchwarz + tot);
                        }
                        else if (joystickXvalueGelbSchwarz > tot)
                        {
                            joystickXvalueGelbSchwarz = (short)(joystickXvalueGelbSchwarz - tot);
                        }
                        else
                        {
                            joystickXvalueGelbSchwarz = 0;
                        }


                        if (_isAusrichten)
                            axisValues.Add(0);
                        else
                            axisValues.Add(joystickXvalueGelbSchwarz);

                        // Axis 2 is X Hell from data[6..7]. It gets a dead zone of 25 and is then
                        // divided by n = 3.25 and truncated, which maps the remaining 325 to 100.
                        // For example, raw 120 becomes 95, 95 / 3.25 = 29.2, stored as 29.
                        short joystickXvalueHell = 0;
                        joystickXvalueHell = BitConverter.ToInt16(new byte[] { data[6], data[7] }, 0);

                        if (_isAusrichten)
                        {
                            joystickXvalueHell = 0;
                            axisValues.Add(0);
                        }
                        else
                        {
                            tot = 25; // Toterkennung
                            n = (350 - tot) / 100;
                            if (joystickXvalueHell < -tot)
                            {
                                joystickXvalueHell = (short)(joystickXvalueHell + tot);
                            }
                            else if (joystickXvalueHell > tot)
                            {
                                joystickXvalueHell = (short)(joystickXvalueHell - tot);
                            }
                            else
                            {
                                joystickXvalueHell = 0;
                            }

                            joystickXvalueHell = (short)(joystickXvalueHell / n);

                            axisValues.Add(joystickXvalueHell);
                        }
                        
                        
                        short joystickFreierparameter = 0;
                        joystickFreierparameter = BitConverter.ToInt16(new byte[] { data[8], data[9] }, 0);

                        if (_isAusrichten)
                        {
                            axisValues.Add(0);
                        }
                        else
                        {
                            // Axis 3 sets magnitudes below 150 to 0 and divides larger ones by n =
                            // 2 without first subtracting the dead zone. So raw 149 gives 0, raw
                            // 150 gives 75 and raw 350 gives 175.
                            tot = 150; // Toterkennung
                            n = (350 - tot) / 100;

                            if (Math.Abs(joystickFreierparameter) < tot) joystickFreierparameter = 0;

                            joystickFreierparameter = (short)(joystickFreierparameter / n);
                            axisValues.Add(joystickFreierparameter);
                        }
                        
                        
                        // Axis 4 is Y Hell from data[10..11], with the same 25 dead zone and 3.25
                        // scaling as axis 2.
                        short joystickYvalueHell = 0;
                        joystickYvalueHell = BitConverter.ToInt16(new byte[] { data[10], data[11] }, 0);
                        if (_isAusrichten)
                        {
                            joystickYvalueHell = 0;
                            axisValues.Add(0);
                        }
                        else
                        {
                            tot = 25; // Toterkennung
                            n = (350 - tot) / 100;
                            if (joystickYvalueHell < -tot)
                            {
                                joystickYvalueHell = (short)(joystickYvalueHell + tot);
                            }
                            else if (joystickYvalueHell > tot)
                            {
                                joystickYvalueHell = (short)(joystickYvalueHell - tot);
                            }
                            else
                            {
                                joystickYvalueHell = 0;
                            }

                            joystickYvalueHell = (short)(joystickYvalueHell / n);

                            axisValues.Add(joystickYvalueHell);
                        }
                        
                        JoystickX = joystickYvalueHell;
                        JoystickY = joystickXvalueHell;
                        JoystickZ = joystickZvalueHell;

                        // Axis 5 is the shifted Z value, added even during Ausrichten, so the
                        // command on axis 5 still sees the stick position that drives the latch.
                        axisValues.Add(joystickZvalueHell);

                        int d4 = 0;
                        int d5 = 0;
                        int d6 = 0;
                        int d7 = 0;
                        int d8 = 0;
                        int d9 = 0;
                        int d10 = 0;
                        int d11 = 0;

                        // Axes 6 to 9 come from data[12], which holds four key pairs in bits 0-1,
                        // 2-3, 4-5 and 6-7. Each axis gets the masked bit of the lower key if it
                        // is pressed, else that of the upper key, else 0. For example, 0x06 gives
                        // 2 for axis 6, 4 for axis 7 and 0 for axes 8 and 9.
                        if ((data[12] & (1 << 0)) == (1 << 0))
                        {
                            d4 = (( (sbyte)data[12] ) & 0x01); 
                            axisValues.Add(d4);

                        }
                        else if ((data[12] & (1 << 1)) == (1 << 1))
                        {
                            d5 = (((sbyte)data[12]) & 0x02); 
                            axisValues.Add(d5);
                        }
                        else
                        {
                            axisValues.Add(0);
                        }

                        if ((data[12] & (1 << 2)) == (1 << 2))
                        {
                            d6 = (((sbyte)data[12]) & 0x04); 
                            axisValues.Add(d6);
                        }
                        else if ((data[12] & (1 << 3)) == (1 << 3))
                        {
                            d7 = (((sbyte)data[12]) & 0x08); 
                            axisValues.Add(d7);
                        }
                        else
                        {
                            axisValues.Add(0);
                        }

                        if ((data[12] & (1 << 4)) == (1 << 4))
                        {
                            d8 = (((sbyte)data[12]) & 0x10); 
                            axisValues.Add(d8);
                        }
                        else if ((data[12] & (1 << 5)) == (1 << 5))
                        {
                            d9 = (((sbyte)data[12]) & 0x20); 
                            axisValues.Add(d9);
                        }
                        else
                        {
                            axisValues.Add(0);
                        }

                        if ((data[12] & (1 << 6)) == (1 << 6))
                        {
                            d10 = (((sbyte)data[12]) & 0x40); 
                            axisValues.Add(d10);
                        }
                        else if ((data[12] & (1 << 7)) == (1 << 7))
                        {
                            // The sbyte cast sign-extends to int, and the 0x80 mask removes the
                            // extension again, so this yields 128, not -128.
                            d11 = (((sbyte)data[12]) & 0x80); 
                            axisValues.Add(d11);
                        }
                        else
                        {
                            axisValues.Add(0);
                        }

                        _last_taster_Unten_Rechts_Minus = d11;

                        // Battery block: charge in, signed draw, two pack voltages, and minimum
                        // and maximum temperature as signed bytes. All are passed unchanged to
                        // Peripherie on every report; without Peripherie they are dropped.
                        UInt16 akkuAnlage = BitConverter.ToUInt16(new byte[] { data[13], data[14] }, 0);
                        Int16 akkuEntnahme = BitConverter.ToInt16(new byte[] { data[15], data[16] }, 0);
                        UInt16 spannungAkku1 = BitConverter.ToUInt16(new byte[] { data[17], data[18] }, 0);
                        UInt16 spannungAkku2 = BitConverter.ToUInt16(new byte[] { data[19], data[20] }, 0);
                        int minTemperatur = (SByte)data[21];
                        int maxTemperatur = (SByte)data[22];

                        if (Peripherie != null)
                        {
                            // On first use Peripherie gets an AkkuRenveno and is switched to this
                            // controller's battery data; later reports only update the values.
                            if (Peripherie.AkkuRenveno == null)
                            {
                                Peripherie.AkkuRenveno = new AkkuRenveno();
                                Peripherie.SetAkkuChangedToProfi4();
                            }

                            Peripherie.SetAkkuValuesChanged(akkuAnlage, akkuEntnahme, spannungAkku1, spannungAkku2, minTemperatur, maxTemperatur);
                        }

                        #endregion

                        #region Diagnoseinfos verarbeiten

                        if (_produktIDProfi4 == -1)
                        {
                            UInt16 produktID1 = BitConverter.ToUInt16(new byte[] { data[23], data[24] }, 0);
                            _produktIDProfi4 = produktID1;
                        }

                        if (_revisionID == -1)
                        {
                            _revisionID = data[25];
                        }

                        // Control board identifiers follow in data[26..37]: software number,
                        // software revision, board ID, board revision and a 32-bit serial number.
                        UInt16 steuerungSoftwareNummer = BitConverter.ToUInt16(new byte[] { data[26], data[27] },0);

                        byte[] test = new byte[] { data[28], data[29] }; 
                        _softwareRevSteuer = BitConverter.ToUInt16(test, 0); 
                        
                        UInt16 platinenId;
                        platinenId = BitConverter.ToUInt16(new byte[] { data[30], data[31] }, 0);

                        UInt16 platinenRevision = 0;
                        test = new byte[] { data[32], data[33] };
                        platinenRevision = BitConverter.ToUInt16(test, 0);

                        test = new byte[] { data[34], data[35], data[36], data[37] };
                        _seriennummerSteuer = BitConverter.ToUInt32(test, 0);

                        // Power board identifiers occupy data[38..49] in the same layout as the
                        // control board block.
                        UInt16 powerSoftwareNummer = BitConverter.ToUInt16(new byte[] { data[38], data[39] }, 0); 
                        UInt16 powerSoftwareRevisionNummer = 0;
                        test = new byte[] { data[40], data[41] };
                        powerSoftwareRevisionNummer = BitConverter.ToUInt16(test, 0);
                        UInt16 powerPlatinenId = BitConverter.ToUInt16(new byte[] { data[42], data[43] }, 0);
                        UInt16 powerPlatinenRevision = 0;
                        test = new byte[] { data[44], data[45] };
                        powerPlatinenRevision = BitConverter.ToUInt16(test, 0);

                        test = new byte[] { data[46], data[47], data[48], data[49] };
                        if (BitConverter.ToUInt32(test, 0) != SeriennummerPower)
                        {
                            SeriennummerPower = BitConverter.ToUInt32(test, 0);
                        }
                        
                        // Axes 10 and 11 are the two wheels as signed bytes, passed through
                        // without a dead zone. The same values also drive BearbeitenZoom and
                        // BearbeitenMultiScaleImageOpacity below.
                        SByte inkLinksMC2 = 0;
                        SByte inkRechtsMC2 = 0;

                        inkLinksMC2 = (SByte)data[50];
                        axisValues.Add(inkLinksMC2);
                        inkRechtsMC2 = (SByte)data[51];
                        axisValues.Add(inkRechtsMC2);

                        // Axis 12 is signed data[52] with a dead zone of 16: 15 gives 0, while -20
                        // stays -20.
                        int joystickZvalueOben = (SByte)data[52];
                        if (Math.Abs(joystickZvalueOben) < 16)
                        {
                            axisValues.Add(0);
                            JoystickObenLinks = 0;
                        }
                        else
                        {
                            axisValues.Add(joystickZvalueOben);
                            JoystickObenLinks = joystickZvalueOben;
                        }

                        // On the first decoded report the charging and 48 V bits are switched on
                        // and sent. If no LED or laser bit is set, the command byte is 0x03.
                        if (!_isInitialized)
                        {
                            _isInitialized = true;
                            TabletLaden = true;
                            Strom48V = true;
                            WriteUSBReport();
                        }

                        if(Peripherie != null)
                        {
                            if (Peripherie.PlatinenSoftwareNummern == null)
                            {
                                Peripherie.PlatinenSoftwareNummern = new List<PlatinenSoftwareNummer>();
                            }

                            // The two board records persist across reports. The previous instance
                            // is taken out of Peripherie.PlatinenSoftwareNummern, updated and
                            // added back, so no new object is created per report.
                            if (_platinenSoftwareNummerSteuer == null)
                            {
                                _platinenSoftwareNummerSteuer = new PlatinenSoftwareNummer();
                            }
                            else
                            {
                                Peripherie.PlatinenSoftwareNummern.Remove(_platinenSoftwareNummerSteuer);
                            }

                            // The comparison runs before SoftwareID is updated, so the remap below
                            // happens only when the number changes to 34 or 52, not on every report.
                            // The remap then reads the SoftwareID just set.
                            if(_platinenSoftwareNummerSteuer.SoftwareID != steuerungSoftwareNummer)
                            {
                                _platinenSoftwareNummerSteuer.SoftwareID = steuerungSoftwareNummer;

                                // Software ist Mac001, dann Mapping aktualisieren
                                if(steuerungSoftwareNummer == 34 || steuerungSoftwareNummer == 52)
                                {
                                    SetJoystickMappingPeripherie(false);
                                }
                            }
                            _platinenSoftwareNummerSteuer.SoftwareRevision = _softwareRevSteuer;
                            _platinenSoftwareNummerSteuer.PlatinenID = platinenId;
                            _platinenSoftwareNummerSteuer.PlatinenRevision = platinenRevision;
                            Peripherie.PlatinenSoftwareNummern.Add(_platinenSoftwareNummerSteuer);

                            if (_platinenSoftwareNummerPower == null)
                            {
                                _platinenSoftwareNummerPower = new PlatinenSoftwareNummer();
                            }
                            else
                            {
                                Peripherie.PlatinenSoftwareNummern.Remove(_platinenSoftwareNummerPower);
                            }

                            _platinenSoftwareNummerPower.SoftwareID = powerSoftwareNummer;
                            _platinenSoftwareNummerPower.SoftwareRevision = powerSoftwareRevisionNummer;
                            _platinenSoftwareNummerPower.PlatinenID = powerPlatinenId;
                            _platinenSoftwareNummerPower.PlatinenRevision = powerPlatinenRevision;
                            Peripherie.PlatinenSoftwareNummern.Add(_platinenSoftwareNummerPower);
                        }

                        #endregion

                        #region Beeinflussungen verarbeiten

                        // Re-reads the raw stick values and scales them separately for the
                        // Bearbeiten events. All use a dead zone of 25 and ignore the axis list
                        // and _isAusrichten.
                        var YvalueGelbSchwarz = BitConverter.ToInt16(new byte[] { data[2], data[3] }, 0); //vorwärts/rückwärts
                        var XvalueGelbSchwarz = BitConverter.ToInt16(new byte[] { data[0], data[1] }, 0); //Rechts/links
                        var XvalueHell        = joystickXvalueHell; //Richtanpassung
                        var Y2valueGelbSchwarz = BitConverter.ToInt16(new byte[] { data[4], data[5] }, 0); //Höhenverstellung
                        var FreierParameter   = BitConverter.ToInt16(new byte[] { data[8], data[9] }, 0);

                        tot = 25; // Toterkennung

                        if (YvalueGelbSchwarz < -tot)
                        {
                            YvalueGelbSchwarz = (short)(YvalueGelbSchwarz + tot);
                        }
                        else if (YvalueGelbSchwarz > tot)
                        {
                            YvalueGelbSchwarz = (short)(YvalueGelbSchwarz - tot);
                        }
                        else
                        {
                            YvalueGelbSchwarz = 0;
                        }

                        // n = 3.25 maps the remaining 325 to 100. For example, raw 350 on
                        // data[2..3] gives zoom 100, and raw -100 gives -75 / 3.25 = -23 after
                        // truncation.
                        n = (350 - tot) / 100;

                        YvalueGelbSchwarz = (short)(YvalueGelbSchwarz / n);

                        // XvalueGelbSchwarz gets only the dead zone and no scaling, so raw 200
                        // gives 175.
                        if (XvalueGelbSchwarz < -tot)
                        {
                            XvalueGelbSchwarz = (short)(XvalueGelbSchwarz + tot);
                        }
                        else if (XvalueGelbSchwarz > tot)
                        {
                            XvalueGelbSchwarz = (short)(XvalueGelbSchwarz - tot);
                        }
                        else
                        {
                            XvalueGelbSchwarz = 0;
                        }

                        if (Y2valueGelbSchwarz < -tot)
                        {
                            Y2valueGelbSchwarz = (short)(Y2valueGelbSchwarz + tot);
                        }
                        else if (Y2valueGelbSchwarz > tot)
                        {
                            Y2valueGelbSchwarz = (short)(Y2valueGelbSchwarz - tot);
                        }
                        else
                        {
                            Y2valueGelbSchwarz = 0;
                        }

                        n = (350 - tot) / 100;

                        Y2valueGelbSchwarz = (short)(Y2valueGelbSchwarz / n);

                        n = (350 - tot) / 100;

                        // Magnitudes below 25 become 0; others are divided by 3.25 without
                        // subtracting the dead zone, so raw 325 gives 100.
                        if (Math.Abs(FreierParameter) < tot) FreierParameter = 0;

                        FreierParameter = (short)(FreierParameter / n);

                        // Each event fires only for a non-zero value, so nothing is raised at
                        // rest. BearbeitenZoom can fire twice in one report: once from the left
                        // wheel and once from data[2..3].
                        if (FreierParameter != 0)
                        {
                            BearbeitenDrehenY?.Invoke(FreierParameter);
                        }

                        if (inkLinksMC2 != 0)
                        {
                            BearbeitenZoom?.Invoke(inkLinksMC2);
                        }

                        if (inkRechtsMC2 != 0)
                        {
                            BearbeitenMultiScaleImageOpacity?.Invoke(inkRechtsMC2);
                        }

                        // The 2D move carries X Gelb/Schwarz, the scaled Y2 from data[4..5], and
                        // the X Hell value computed for axis 2.
                        if (XvalueGelbSchwarz != 0 || Y2valueGelbSchwarz != 0 || XvalueHell != 0)
                        {
                            BearbeitenBewegen2D?.Invoke(XvalueGelbSchwarz, Y2valueGelbSchwarz, XvalueHell);
                        }

                        if (YvalueGelbSchwarz != 0)
                        {
                            BearbeitenZoom?.Invoke(YvalueGelbSchwarz);
                        }
                        #endregion
                    }

                    // Assigned for every report 0x02; when the data is shorter than 4 bytes the
                    // list is empty.
                    AxisValues = axisValues;
                }
                else if (report.ReportNr == 0x03)
                {
                    // Report 0x03 carries orientation, laser digits and battery. Any exception,
                    // such as an index past the end of a short report, is stored in LastError and
                    // ends decoding. Properties set before the exception keep their new values.
                    try
                    {
                        LaserVorhanden = true;
                        var bytesDist0 = new[] { data[0], data[1] };
                        var bytesDist1 = new[] { data[2], data[3] };
                        var bytesDist2 = new[] { data[4], data[5] };
                        var bytesDist3 = new[] { data[6], data[7] };

                        // Two quaternions in signed 16-bit fixed point, ordered x, y, z, w in the
                        // data. The distance quaternion has 14 fraction bits (16384 = 1.0); the
                        // rotation quaternion has 12 (4096 = 1.0).
                        float distW = (float) (BitConverter.ToInt16(new[] { data[6], data[7] }, 0) * Math.Pow(2d, -14d));
                        float distX = (float) (BitConverter.ToInt16(bytesDist0, 0) * Math.Pow(2d, -14d));
                        float distY = (float) (BitConverter.ToInt16(bytesDist1, 0) * Math.Pow(2d, -14d));
                        float distZ = (float) (BitConverter.ToInt16(bytesDist2, 0) * Math.Pow(2d, -14d));

                        var bytesRot0 = new[] { data[8], data[9] };
                        var bytesRot1 = new[] { data[10], data[11] };
                        var bytesRot2 = new[] { data[12], data[13] };
                        var bytesRot3 = new[] { data[14], data[15] };

                        float rotW = (float) (BitConverter.ToInt16(bytesRot3, 0) * Math.Pow(2d, -12d));
                        float rotX = (float) (BitConverter.ToInt16(bytesRot0, 0) * Math.Pow(2d, -12d));
                        float rotY = (float) (BitConverter.ToInt16(bytesRot1, 0) * Math.Pow(2d, -12d));
                        float rotZ = (float) (BitConverter.ToInt16(bytesRot2, 0) * Math.Pow(2d, -12d));

                        // Laser distance as six single characters, from millimetres upward. They
                        // are compared and formatted as characters, not as numbers.
                        char p0mm = (char)data[16];
                        char p0cm = (char)data[17];
                        char p0dm = (char)data[18];
                        char p0m  = (char)data[19];
                        char p1z_m= (char)data[20];
                        char p1h_m= (char)data[21];

                        byte batterie1 = data[22];
                        Akkufüllstand = batterie1;
                        // Below revision 2244 the temperature is set to 0 rather than read from
                        // data[23].
                        if (_softwareRevSteuer >= 2244)
                        {
                            TemperaturTablet = data[23];
                        }
                        else
                        {
                            TemperaturTablet = 0;
                        }


                        // The quaternion's Y and Z are negated, it is normalized, and it is
                        // wrapped between fixed turns. System.Numerics uses row vectors, so a
                        // vector passes the factors left to right: 90 degrees about Z, then the
                        // quaternion, then 180 degrees about Y, then -90 degrees about X.
                        Matrix4x4 oriDistMat = Matrix4x4.CreateFromAxisAngle(new Vector3(0, 0, 1), (float)Math.PI / 2) *
                                               Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(distX, -distY, -distZ, distW))) *
                                               Matrix4x4.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)Math.PI) *
                                               Matrix4x4.CreateFromAxisAngle(new Vector3(1, 0, 0), -(float)Math.PI / 2);

                        // The forward direction (0, 0, -1) carried through that frame.
                        Vector3 normalDistVector = Vector3.Transform(new Vector3(0, 0, -1), oriDistMat).AsNormalized();


                        Matrix4x4 oriRotMat = Matrix4x4.CreateFromAxisAngle(new Vector3(0, 0, 1), (float) Math.PI / 2) *
                                              Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(rotX, -rotY, -rotZ, rotW))) *
                                              Matrix4x4.CreateFromAxisAngle(new Vector3(0, 1, 0), (float) Math.PI) *
                                              Matrix4x4.CreateFromAxisAngle(new Vector3(1, 0, 0), -(float) Math.PI / 2);

                        Vector3 normalRotVector = Vector3.Transform(new Vector3(0, 0, -1), oriRotMat).AsNormalized();

                        Matrix4x4 oriRotMatLiegend = Matrix4x4.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)Math.PI / 2) *
                                                     Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(rotX, -rotY, -rotZ, rotW))) *
                                                     Matrix4x4.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)Math.PI) *
                                                     Matrix4x4.CreateFromAxisAngle(new Vector3(1, 0, 0), -(float)Math.PI / 2);

                        Vector3 normalRotVectorLiegend = Vector3.Transform(new Vector3(0, -1, 0), oriRotMat).AsNormalized();

                        // Negating X and Z turns each vector 180 degrees about the Y axis. Y is
                        // kept, and with it the slope.
                        LastRichtungsVector = new Vector3(-normalDistVector.X, normalDistVector.Y, -normalDistVector.Z);
                        LastRichtungsVectorRotation = new Vector3(-normalRotVector.X, normalRotVector.Y, -normalRotVector.Z);
                        LastRichtungsVectorRotationLiegend = new Vector3(-normalRotVectorLiegend.X, normalRotVectorLiegend.Y, -normalRotVectorLiegend.Z);

                        // Worked numbers: vector (1, 0, 0) gives atan2 0, winkel 90, Richtung2D -90.
                        // Vector (0, 0, 1) gives 90 + 90 = 180, Richtung2D -180. Vector (0, 0, -1)
                        // gives -90 + 90 = 0.
                        var winkel = (Math.Atan2(LastRichtungsVector.Z, LastRichtungsVector.X) / Math.PI * 180) + 90;

                        Richtung2D = -winkel;

                        var lastRichtungsVectorNorm = Vector3.Normalize(LastRichtungsVector);

                        // Normalizing a zero vector yields NaN components, and then Steigung keeps
                        // its previous value. Y = 0.5 gives asin = 30 degrees.
                        if (!float.IsNaN(lastRichtungsVectorNorm.Y))
                        {
                            var radSteigung = Math.Asin(lastRichtungsVectorNorm.Y);

                            Steigung = radSteigung / Math.PI * 180;
                        }

                        var lastRichtungsVectorRotationNorm = Vector3.Normalize(LastRichtungsVectorRotation);

                        // Stays 0 when the slope cannot be computed, which selects the +90 branch
                        // below.
                        double steigungRotation = 0;

                        if (!float.IsNaN(lastRichtungsVectorRotationNorm.Y))
                        {
                            steigungRotation = Math.Asin(lastRichtungsVectorRotationNorm.Y) / Math.PI * 180;
                        }

                        // Past 45 degrees of slope the heading comes from
                        // LastRichtungsVectorRotationLiegend with an offset of -180 instead of
                        // +90. For example, (1, 0, 0) gives 0 - 180 = -180, so Richtung2DRotation
                        // becomes 180.
                        if (Math.Abs(steigungRotation) > 45)
                        {
                            var winkelRotation = (Math.Atan2(LastRichtungsVectorRotationLiegend.Z, LastRichtungsVectorRotationLiegend.X) / Math.PI * 180) - 180;

                            Richtung2DRotation = -winkelRotation;

                            DistanceMeasurementRichtungsVectorChanged?.Invoke(LastRichtungsVector,
                                                                              LastRichtungsVectorRotation);
                        }
                        else
                        {
                            var winkelRotation = (Math.Atan2(LastRichtungsVectorRotation.Z, LastRichtungsVectorRotation.X) / Math.PI * 180) + 90;

                            Richtung2DRotation = -winkelRotation;

                            DistanceMeasurementRichtungsVectorChanged?.Invoke(LastRichtungsVector,
                                                                              LastRichtungsVectorRotation);
                        }

                        // Stores tenths of a degree, truncated toward zero: 123.47 gives 1234, and
                        // -45.06 gives -450.
                        GradMagnetSensor = (int) (Richtung2DRotation * 10);

                        // Only a change in any digit updates the stored digits and can raise an
                        // event.
                        if (_lastLaserMM != p0mm || _lastLaserCM != p0cm || _lastLaserDM != p0dm || _lastLaserM != p0m ||
                            _lastLaserZ_m != p1z_m || _lastLaserH_m != p1h_m)
                        {
                            _lastLaserMM  = p0mm;
                            _lastLaserCM  = p0cm;
                            _lastLaserDM  = p0dm;
                            _lastLaserM   = p0m;
                            _lastLaserZ_m = p1z_m;
                            _lastLaserH_m = p1h_m;

                            // All six characters zero means no reading, so no event is raised.
                            if(p0mm != 0 || p0cm != 0 || p0dm != 0 || p0m != 0 || p1z_m != 0 || p1h_m != 0)
                            {
                                // Digits run from highest place to lowest, with the point after
                                // the metre digit. Characters '0','1','2','3','4','5' for h, z, m,
                                // dm, cm, mm give "012.345", which the invariant culture parses as
                                // 12.345. When parsing fails, DistanceMeasurementError is raised
                                // instead.
                                var floatString = $"{p1h_m}{p1z_m}{p0m}.{p0dm}{p0cm}{p0mm}";

                                float floatEntfernung = 0;

                                if (float.TryParse(floatString, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out floatEntfernung))
                                {
                                    DistanceMeasurement?.Invoke(floatEntfernung);
                                }
                                else
                                {
                                    DistanceMeasurementError?.Invoke($"Float Parse Error: {floatString}");
                                }
                            }
                            
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        LastError = ex.ToString();
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends a 13-byte report starting with 0x02 whose command byte has bits 0 and 1 set, plus
        /// bit 2 when kalibrieren is true. Bits 0 and 1 are the TabletLaden and Strom48V positions
        /// in GetMessage, so they go out set regardless of those properties, while the LED and
        /// laser bits go out cleared.
        /// </summary>
        public void KalibriereJoystick(bool kalibrieren)
        {
            byte[] commandbytes3 = new byte[1];
            BitArray arraybits3 = new BitArray(commandbytes3);
            arraybits3.Set(0, true);
            arraybits3.Set(1, true);
            arraybits3.Set(2, kalibrieren);
            arraybits3.Set(3, false);
            arraybits3.Set(4, false);
            arraybits3.Set(5, false);
            arraybits3.Set(6, false);
            arraybits3.Set(7, false);
            // BitArray index 0 is the least significant bit of the byte, so the command byte is
            // 0x07 when calibrating and 0x03 otherwise.
            arraybits3.CopyTo(commandbytes3, 0);

            int leerbyte = 0;

            byte[] positionBytes = null;
            positionBytes = BitConverter.GetBytes((short)0);


            var kommandBytes =
            new byte[] { 0x02, commandbytes3[0], (byte)leerbyte, positionBytes[0], positionBytes[1],
                                      0x00, 0x00, 0x00,
                                      0x00, 0x00, 0x00, 0x00, 0x00};


            WriteUSBReport(kommandBytes);
        }

        /// <summary>
        /// Writes nothing while no device is open.
        /// </summary>
        public void WriteUSBReport(byte[] bytesToSend)
        {
            if (HidDevice != null)
            {
                HidDevice.Write(bytesToSend);
            }
        }

        /// <summary>
        /// Builds a fresh message from the current properties on each call, so it also consumes a
        /// pending LaserMessung.
        /// </summary>
        public void WriteUSBReport()
        {
            if (HidDevice != null)
            {
                HidDevice.Write(GetMessage());
            }
        }

        /// <summary>
        /// Packs the switch properties into the second byte of a 13-byte report starting with 0x02;
        /// the remaining bytes are zero. For example, TabletLaden, Strom48V and LaserModulAn true
        /// with the rest false gives 0x23.
        /// </summary>
        private byte[] GetMessage()
        {
            byte[] commandbytes = new byte[1];
            BitArray arraybits = new BitArray(commandbytes);
            arraybits.Set(0, TabletLaden);
            arraybits.Set(1, Strom48V);
            arraybits.Set(2, false); // Keine USB Datenweiterleitung Hinten/Links
            arraybits.Set(3, false); // Keine USB Datenweiterleitung Vorne/Rechts
            arraybits.Set(4, LedZusatzbeleuchtung);
            arraybits.Set(5, LaserModulAn);
            arraybits.Set(6, LaserMessung);
            arraybits.Set(7, false);
            arraybits.CopyTo(commandbytes, 0);
            // Clearing the flag after copying it makes the measurement request one-shot. Any later
            // message, including one from WriteIds or an LED change, goes out with bit 6 cleared.
            _laserMessung = false;

            int leerbyte = 0;

            byte[] positionBytes = null;
            positionBytes = BitConverter.GetBytes((short)0);

            byte[] bufferBytes = null;
            bufferBytes = new byte[]
            {
                0x02, commandbytes[0], (byte)leerbyte, positionBytes[0], positionBytes[1],
                0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00
            };

            return bufferBytes;
        }

        /// <summary>
        /// Decodes a carriage key byte into x and y values of -100, 0 or 100 plus the side button
        /// flags. Bit 0x1 is forward and 0x2 backward, with backward winning when both are set; bit
        /// 0x4 is left and 0x8 right. Both side bits give x = 0 but leave both button flags true,
        /// and tempomat is always false. For example, 0x05 gives x = -100, y = 100.
        /// </summary>
        private void ParseFahrwagen(byte arg, out int x, out int y, out bool tempomat, out bool buttonLinks,
                                    out bool buttonRechts)
        {
            x = 0;
            y = 0;
            buttonLinks = false;
            buttonRechts = false;
            tempomat = false;

            Richtung richtung = Richtung.KEINE;
            Geschwindigkeit geschwindigkeit = Geschwindigkeit.STOP;
            if ((arg & 0x4) == 0x4)
            {
                richtung = Richtung.LINKS;
                buttonLinks = true;
            }

            if ((arg & 0x8) == 0x8)
            {
                richtung = richtung == Richtung.LINKS ? Richtung.KEINE : Richtung.RECHTS;
                buttonRechts = true;
            }

            if ((arg & 0x1) == 0x1)
            {
                geschwindigkeit = Geschwindigkeit.VORWÄRTS_SCHNELL;
            }

            if ((arg & 0x2) == 0x2)
            {
                geschwindigkeit = Geschwindigkeit.RÜCKWÄRTS_SCHNELL;
            }

            if (geschwindigkeit == Geschwindigkeit.VORWÄRTS_SCHNELL)
            {
                y = 100;
            }
            else if (geschwindigkeit == Geschwindigkeit.RÜCKWÄRTS_SCHNELL)
            {
                y = -100;
            }

            if (richtung == Richtung.LINKS)
            {
                x = -100;
            }
            else if (richtung == Richtung.RECHTS)
            {
                x = 100;
            }

            _lastRichtung = richtung;
            _lastGeschwindigkeit = geschwindigkeit;
        }

        /// <summary>
        /// Axis numbers in every mapping are positions in axisValues: 4 and 2 are the Hell stick
        /// values, 5 the shifted Z, 3 the axis with the 150 dead zone, 6 to 9 the key pairs, 10 and
        /// 11 the wheels, and 12 the analog value from data[52].
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            return new JoystickMapping()
                   {
                       AxisMappings =
                       {
                           new AxisMapping(4, new InputCommands.InputCommandZalvoDorMoveX().CommandId),
                           new AxisMapping(2, new InputCommands.InputCommandZalvoDorMoveY().CommandId),
                           new AxisMapping(5, new InputCommands.InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),
                           new AxisMapping(3, new InputCommands.InputCommandZalvoDorMoveResize().CommandId),
                           new AxisMapping(6, new InputCommands.InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                           new AxisMapping(8, new InputCommands.InputCommandVorschubEinheit().CommandId),
                           new AxisMapping(9, new InputCommands.InputCommandTabletFotoButton().CommandId),
                       }
                   };
        }

        /// <summary>
        /// Default camera mapping, used by the constructor and as the last choice in
        /// SetJoystickMappingPeripherie.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
        {
            JoystickMapping mapping = new JoystickMapping();

            mapping.AxisMappings.Add(new AxisMapping(4,  new InputCommands.InputCommandPeripherieCameraMoveXExponential().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(2,  new InputCommands.InputCommandPeripherieCameraMoveYExponential().CommandId));
            
            // SoftwareID 34 or 52 selects the Makro variant for axis 5. The record is null before
            // the first report 0x02, so the constructor always gets the plain variant.
            if (_platinenSoftwareNummerSteuer?.SoftwareID == 34 || _platinenSoftwareNummerSteuer?.SoftwareID == 52)
            {
                mapping.AxisMappings.Add(new AxisMapping(5,  new InputCommands.InputCommandPeripherieCameraMakroAusrichten().CommandId));
            }
            else
            {
                mapping.AxisMappings.Add(new AxisMapping(5,  new InputCommands.InputCommandPeripherieCameraAusrichten().CommandId));
            }
            
            mapping.AxisMappings.Add(new AxisMapping(3,  new InputCommands.InputCommandPeripherieCameraFocusProfi4().CommandId)); // Achse C
            // Key pairs on axes 6, 7 and 8 all drive InputCommandVorschubEinheit, and axis 9 the
            // photo button. Wheels 10 and 11 drive zoom and light, and the analog value on axis 12
            // drives the stepless Vorschub command.
            mapping.AxisMappings.Add(new AxisMapping(6, new InputCommands.InputCommandVorschubEinheit().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(7, new InputCommands.InputCommandVorschubEinheit().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(8, new InputCommands.InputCommandVorschubEinheit().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(9,  new InputCommands.InputCommandTabletFotoButton().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(10, new InputCommands.InputCommandPeripherieCameraZoomProfi4().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(11, new InputCommands.InputCommandPeripherieCameraLichtRelativProfi4().CommandId));
            
            mapping.AxisMappings.Add(new AxisMapping(12, new InputCommands.InputCommandVorschubEinheitStufenlos().CommandId));
            return mapping;
        }
        /// <summary>
        /// Differs from the default camera mapping on two axes: axis 5 toggles CamFlex
        /// Haltebetrieb, and axis 3 uses InputCommandPeripherieCameraFocus instead of the Profi4
        /// focus command.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
        {
            return new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(4,  new InputCommands.InputCommandPeripherieCameraMoveXExponential().CommandId),  // Achse X
                    new AxisMapping(2,  new InputCommands.InputCommandPeripherieCameraMoveYExponential().CommandId),  // Achse Y
                    new AxisMapping(5,  new InputCommands.InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),  // Achse Y
                    new AxisMapping(3,  new InputCommands.InputCommandPeripherieCameraFocus().CommandId), // Achse C
                    new AxisMapping(6, new InputCommands.InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(7, new InputCommands.InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(8, new InputCommands.InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(9,  new InputCommands.InputCommandTabletFotoButton().CommandId),
                    new AxisMapping(10, new InputCommands.InputCommandPeripherieCameraZoomProfi4().CommandId),
                    new AxisMapping(11, new InputCommands.InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                    new AxisMapping(12, new InputCommands.InputCommandVorschubEinheitStufenlos().CommandId),
                }
            };
        }
        /// <summary>
        /// For the carriage, camera moves use the linear MoveX and MoveY commands instead of the
        /// exponential ones. Axis 8 drives light and axis 7 rover X. Axes 6 and 12 drive rover Y,
        /// with autoTempomat choosing between the auto-tempomat commands and the plain and digital
        /// ones. It is virtual, so a derived controller can replace it.
        /// </summary>
        public virtual JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
        {
            JoystickMapping mapping = new JoystickMapping();

            mapping.AxisMappings.Add(new AxisMapping(4, new InputCommands.InputCommandPeripherieCameraMoveX().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(2, new InputCommands.InputCommandPeripherieCameraMoveY().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(5, new InputCommands.InputCommandPeripherieCameraAusrichten().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(3, new InputCommands.InputCommandPeripherieCameraFocusProfi4().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(8, new InputCommands.InputCommandPeripherieCameraLichtRelativProfi4Alt().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(7, new InputCommands.InputCommandPeripherieRoverMoveXProfi4().CommandId));
            if(autoTempomat)
            {
                mapping.AxisMappings.Add(new AxisMapping(6, new InputCommands.InputCommandPeripherieRoverMoveYProfi4AutoTempomat().CommandId));
                mapping.AxisMappings.Add(new AxisMapping(12, new InputCommands.InputCommandPeripherieRoverMoveYAutoTempomat(true).CommandId));
            }
            else
            {
                mapping.AxisMappings.Add(new AxisMapping(6, new InputCommands.InputCommandPeripherieRoverMoveYProfi4().CommandId));
                mapping.AxisMappings.Add(new AxisMapping(12, new InputCommands.InputCommandPeripherieRoverMoveYDigitalProfi4().CommandId));
            }
            mapping.AxisMappings.Add(new AxisMapping(9, new InputCommands.InputCommandTabletFotoButton().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(10, new InputCommands.InputCommandPeripherieCameraZoomProfi4().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(11, new InputCommands.InputCommandPeripherieCameraLichtRelativProfi4().CommandId));

            return mapping;
        }

        /// <summary>
        /// Clears every axis command first, then applies exactly one mapping. An attached Fahrwagen
        /// wins over the camera type, and both CamFlex camera types share one mapping. Anything
        /// else, including no Peripherie, gets the default camera mapping. GetAxisButtonValues
        /// calls this with false when the control board reports SoftwareID 34.
        /// </summary>
        public void SetJoystickMappingPeripherie(bool autoTempomat)
        {
            foreach (var axis in Axes)
            {
                axis.Command = null;
            }

            if (Peripherie != null && Peripherie.FahrwagenRenveno != null)
            {
                SetMapping(GetDefaultMappingPeripherieFahrwagen(autoTempomat));
            }
            else if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlex)
            {
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlexHD)
            {
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else
            {
                SetMapping(GetDefaultMappingPeripherie(autoTempomat));
            }
        }

        public JoystickMapping GetDefaultMappingCompactPlusCamFlex()
        {
            return null;
        }

        public JoystickMapping GetDefaultMappingCompactPlusLasermessung()
        {
            return null;
        }


        public JoystickMapping GetDefaultMappingCompactPlus()
        {
            return null;
        }
    }
}
