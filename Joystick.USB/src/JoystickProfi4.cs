/*
 * Decodes HID input reports from a hand controller into axis values, application events and
 * bindable properties, and builds the control report that switches charging, 48 V power, the
 * auxiliary LED and the laser. GetAxisButtonValues is the entry point. Report 2 yields the ordered
 * axis value list plus battery data, board firmware data, magnet sensor status and a camera
 * orientation. Report 3 yields two orientation quaternions, the battery level, the tablet
 * temperature and a laser distance. The flag properties hold the output state, and GetMessage
 * packs all of them into one byte each time a report is written, so every write carries every
 * flag. SetJoystickMappingPeripherie rebuilds the mapping from axis numbers to input commands,
 * based on the attached peripheral and the control board's software ID, and report 2 can trigger
 * it at runtime.
 */
using HidLibrary;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using InputCommands;
using PeripherieBus.Contract;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utilities;
using System.ComponentModel;
using System.Numerics;
using System.Globalization;

namespace Joystick.USB
{
    /// <summary>
    /// Setters that raise PropertyChanged do so only when the value differs, except LastError,
    /// which notifies on every assignment.
    /// </summary>
    public class JoystickProfi4 : JoystickBase, IJoystickMapped, INotifyPropertyChanged, IJoystickProTab
    {
        /// <summary>
        /// Battery level taken unscaled from byte 22 of report 3.
        /// </summary>
        private uint _akkufüllstand;

        /// <summary>
        /// Tablet temperature byte from report 3, held at 0 while the control board software
        /// revision read from report 2 is below 2244 (and so also before any report 2 arrives).
        /// </summary>
        private byte _temperaturTablet;

        /// <summary>
        /// Raised on every report 3 with the pointing vector and the rotation vector, both already
        /// sign-adjusted into the application's axes.
        /// </summary>
        public event Action<Vector3, Vector3> DistanceMeasurementRichtungsVectorChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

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

        /// <summary>
        /// Written only by ParseFahrwagen, which stores its last decoded direction and speed here.
        /// </summary>
        protected Geschwindigkeit _lastGeschwindigkeit;

        protected Richtung _lastRichtung;

        /// <summary>
        /// ParseFahrwagen only produces STOP and the two SCHNELL values; nothing in this class sets
        /// the NORMAL values.
        /// </summary>
        public enum Geschwindigkeit : int 
        { 
            STOP = 0,
            VORWÄRTS_NORMAL = 1,
            VORWÄRTS_SCHNELL = 2,
            RÜCKWÄRTS_NORMAL = 3,
            RÜCKWÄRTS_SCHNELL = 4
        };

        public enum Richtung : int 
        { 
            KEINE = 0, 
            LINKS = 1, 
            RECHTS = 2
        };

        /// <summary>
        /// Serial numbers of the control board (report 2 bytes 32–35) and the power board (bytes
        /// 42–45), refreshed on every report 2.
        /// </summary>
        private uint _seriennummerSteuer;
        private uint _seriennummerPower;

        /// <summary>
        /// _isInitialized makes only the first report 2 switch on charging and 48 V. _isAusrichten
        /// is a latch driven by the offset Z value, and while it is set the first five axis values
        /// are reported as 0.
        /// </summary>
        private bool _isInitialized;
        private bool _isAusrichten;

        /// <summary>
        /// Sensor angle in tenths of a degree; null until the first value arrives.
        /// </summary>
        private int? _gradMagnetSensor;

        private int? _statusMagnetSensor;

        private int? _statusMagnet;

        private int? _statusAcceleration;

        private int? _statusGyroskop;

        private int? _statusSystem;

        /// <summary>
        /// Tilt in degrees, computed from the report 3 pointing vector as asin(Y), so it lies
        /// between −90 and 90.
        /// </summary>
        private double _steigung;

        /// <summary>
        /// Headings in degrees from report 3: Richtung2D comes from the pointing vector,
        /// Richtung2DRotation from the rotation vectors.
        /// </summary>
        private double _richtung2D;

        private double _richtung2DRotation;

        /// <summary>
        /// One object per board, reused for the life of the driver and re-added to the peripheral's
        /// list on every report 2 so the list shows current values.
        /// </summary>
        private PlatinenSoftwareNummer _platinenSoftwareNummerSteuer;
        private PlatinenSoftwareNummer _platinenSoftwareNummerPower;

        /// <summary>
        /// Latch set when the offset Z value reaches 680, released at 350 or below.
        /// </summary>
        private bool _isEntlasten;

        private string _lastError;

        private bool _nullWerteBewegenGesendet;
        private bool _nullWerteDrehenGesendet;
        private bool _nullWerteZoomGesendet;

        /// <summary>
        /// Output flags; each maps to one bit of the flag byte that GetMessage builds.
        /// </summary>
        private bool _laserModulAn;
        private bool _ledZusatzbeleuchtung;

        /// <summary>
        /// One-shot request bit: GetMessage packs it once and then clears it.
        /// </summary>
        private bool _laserMessung;

        private bool _tabletLaden;
        private bool _strom48V;

        /// <summary>
        /// Holds the text of the last exception caught while parsing report 3; notifies on every
        /// assignment, even when the string is equal.
        /// </summary>
        public string LastError
        {
            get { return _lastError; }
            set
            {
                _lastError = value;
                OnPropertyChanged("LastError");
            }
        }

        public double Richtung2D
        {
            get { return _richtung2D; }
            private set
            {
                if (_richtung2D != value)
                {
                    _richtung2D = value;
                    OnPropertyChanged("Richtung2D");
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
                    OnPropertyChanged("Richtung2DRotation");
                }
            }
        }

        public double Steigung
        {
            get { return _steigung; }
            private set
            {
                if (_steigung != value)
                {
                    _steigung = value;
                    OnPropertyChanged("Steigung");
                }
            }
        }

        /// <summary>
        /// Set true by the first report 3 and never reset. From then on report 2 stops writing the
        /// magnet sensor values, so report 3 alone drives GradMagnetSensor.
        /// </summary>
        public bool LaserVorhanden { get; private set; }

        /// <summary>
        /// Distance parsed from the laser digit string, e.g. "012.345" gives 12.345. Raised only
        /// when a digit changes and not all digits are zero.
        /// </summary>
        public event Action<float> DistanceMeasurement;

        public event Action<string> DistanceMeasurementError;

        /// <summary>
        /// The four status properties are set from byte 51 of report 2, each a two-bit value in the
        /// range 0–3.
        /// </summary>
        public int? StatusMagnet
        {
            get { return _statusMagnet; }
            set
            {
                if (_statusMagnet != value)
                {
                    _statusMagnet = value;
                    OnPropertyChanged("StatusMagnet");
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
                    OnPropertyChanged("StatusAcceleration");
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
                    OnPropertyChanged("StatusGyroskop");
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
                    OnPropertyChanged("StatusSystem");
                }
            }
        }

        /// <summary>
        /// Stores the value only. The device receives it with the next control report, sent by a
        /// writing setter, WriteUSBReport or WriteIds.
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
        /// Writes a control report immediately, but only when the value actually changes.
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
        /// Writes a report on every assignment, even an equal one, so each set to true requests one
        /// more measurement. GetMessage clears the field right after packing it.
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
        /// Thirteen axes with indexes 0–12, the same numbers used as the first argument of the
        /// AxisMapping entries below.
        /// </summary>
        private readonly Axis _axisX;
        private readonly Axis _axisY;
        private readonly Axis _axisZ;
        private readonly Axis _axisA;
        private readonly Axis _axisB;
        private readonly Axis _axisC;
        private readonly Axis _axis_Links_Oben;
        private readonly Axis _axis_Links_Unten;
        private readonly Axis _axis_Rechts_Oben;
        private readonly Axis _axis_Rechts_Unten;
        private readonly Axis _drehRadLinks;
        private readonly Axis _drehRadRechts;
        private readonly Axis _joystickAnalogObenLinks;

        /// <summary>
        /// −1 means not yet read. The first report 2 latches the product ID from bytes 23–24, and
        /// later reports leave it unchanged.
        /// </summary>
        private int _produktIDProfi4 = -1;
        public int GetProduktId()
        {
            return _produktIDProfi4;
        }

        /// <summary>
        /// −1 means not yet read; the first report 2 latches byte 25.
        /// </summary>
        private int _revisionID = -1;
        public int GetRevisionID()
        {
            return _revisionID;
        }

        /// <summary>
        /// Written by report 2 through the field (no PropertyChanged) and by report 3 through the
        /// property (with notification).
        /// </summary>
        private Vector3 _lastRichtungsVector;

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

        /// <summary>
        /// Direction from the second report 3 quaternion: the rotated (0,0,−1), with X and Z
        /// negated.
        /// </summary>
        private Vector3 _lastRichtungsVectorRotation;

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
        /// Direction from the second report 3 quaternion applied to (0,−1,0); used for the heading
        /// when the device is tilted beyond 45°.
        /// </summary>
        private Vector3 _lastRichtungsVectorRotationLiegend;

        /// <summary>
        /// Control board software revision from report 2 bytes 27–28. Report 3 reads it to decide
        /// whether byte 23 is a temperature.
        /// </summary>
        private ushort _softwareRevSteuer;

        /// <summary>
        /// Starts from the normal control report, so it carries the current flags and consumes a
        /// pending LaserMessung. It then writes both IDs into bytes 5–8 in BitConverter order,
        /// which puts the low byte first on little-endian hosts. Example: steuerId 0x1234 gives
        /// byte 5 = 0x34 and byte 6 = 0x12.
        /// </summary>
        public void WriteIds(short steuerId, short steuerRev)
        {
            var msg = GetMessage();
            byte[] tmpId = null;
            tmpId = BitConverter.GetBytes(steuerId);
            byte[] tmpIdRev = null;
            tmpIdRev = BitConverter.GetBytes(steuerRev);
            msg[5] = tmpId[0];
            msg[6] = tmpId[1];
            msg[7] = tmpIdRev[0];
            msg[8] = tmpIdRev[1];
            if (HidDevice != null)
            {
                HidDevice.Write(msg);
            }
        }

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

        public uint SeriennummerSteuer { get { return _seriennummerSteuer; } }

        public uint SeriennummerPower
        {
            get { return _seriennummerPower; }
            private set { _seriennummerPower = value; }
        }

        /// <summary>
        /// Set from report 2 status bits until a report 3 has arrived, and afterwards from
        /// Richtung2DRotation times ten. A change also notifies GradMagnetSensorGrad and is
        /// forwarded to Peripherie when one is attached.
        /// </summary>
        public int? GradMagnetSensor
        {
            get { return _gradMagnetSensor; }
            set
            {
                if (_gradMagnetSensor != value)
                {
                    _gradMagnetSensor = value;
                    OnPropertyChanged("GradMagnetSensor");
                    OnPropertyChanged("GradMagnetSensorGrad");
                    if (Peripherie != null)
                        Peripherie.SendGradMagnetSensorChanged(_gradMagnetSensor);
                }
            }
        }

        /// <summary>
        /// Converts tenths to degrees, e.g. 1234 gives 123.4; returns 0 while the sensor value is
        /// null.
        /// </summary>
        public double GradMagnetSensorGrad
        {
            get
            {
                double grad = 0;
                if (GradMagnetSensor.HasValue)
                    grad = GradMagnetSensor.Value / 10d;
                return grad;

            }
        }

        /// <summary>
        /// Set only from report 2, and only until a report 3 has been seen; a change is forwarded
        /// to Peripherie.
        /// </summary>
        public int? StatusMagnetSensor
        {
            get { return _statusMagnetSensor; }
            set
            {
                if (_statusMagnetSensor != value)
                {
                    _statusMagnetSensor = value;
                    OnPropertyChanged("StatusMagnetSensor");
                    if (Peripherie != null)
                        Peripherie.SendeStatusMagnetSensorChanged(_statusMagnetSensor);
                }
            }
        }

        protected override int ProductId
        {
            get { return 65501; }
        }

        protected override int VendorId
        {
            get { return 1155; }
        }

        /// <summary>
        /// Yields the thirteen axes in index order, 0 through 12.
        /// </summary>
        public override IEnumerable<IAxis> Axes
        {
            get
            {
                yield return this._axisX;
                yield return this._axisY;
                yield return this._axisZ;
                yield return this._axisA;
                yield return this._axisB;
                yield return this._axisC;
                yield return this._axis_Links_Oben;
                yield return this._axis_Links_Unten;
                yield return this._axis_Rechts_Oben;
                yield return this._axis_Rechts_Unten;
                yield return this._drehRadLinks;
                yield return this._drehRadRechts;
                yield return this._joystickAnalogObenLinks;
            }
        }

        /// <summary>
        /// Yields a single null element, not an empty sequence.
        /// </summary>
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

        public event Action<uint> SeriennummerPowerChanged;

        /// <summary>
        /// JoystickX holds the scaled right wheel value and JoystickY the scaled Z value. JoystickZ
        /// holds the offset value, where a raw 0 reads as 350.
        /// </summary>
        public short JoystickX { get; private set; }

        public short JoystickY { get; private set; }

        public short JoystickZ { get; private set; }

        /// <summary>
        /// Byte 50 read as a signed value; magnitudes below 16 are stored as 0.
        /// </summary>
        public int JoystickObenLinks { get; private set; }

        /// <summary>
        /// The Bearbeiten events come from the second pass over report 2, which uses a deadzone of
        /// 25 on every axis. Each is raised only for non-zero values.
        /// </summary>
        public event Action<int> BearbeitenDrehenY;

        public event Action<int> BearbeitenAusrichten;

        public event Action<int> BearbeitenZoom;

        /// <summary>
        /// Arguments are Y, X and Z from report 2. Y has only the deadzone applied; X and Z are
        /// also divided by 3.25.
        /// </summary>
        public event Action<int, int, int> BearbeitenBewegen2D;

        public event Action<int> BearbeitenMultiScaleImageOpacity;

        

        /// <summary>
        /// Creates the axes and applies the default mapping. The board software ID is still null
        /// here, so axis 5 gets the standard Ausrichten command until a report 2 brings ID 34.
        /// </summary>
        public JoystickProfi4(IMakro makro)
            :base(makro)
        {
            this._axisX = new Axis(0);
            this._axisY = new Axis(1);
            this._axisZ = new Axis(2);
            this._axisA = new Axis(3);
            this._axisB = new Axis(4);
            this._axisC = new Axis(5);
            this._axis_Links_Oben = new Axis(6);
            this._axis_Links_Unten = new Axis(7);
            this._axis_Rechts_Oben = new Axis(8);
            this._axis_Rechts_Unten = new Axis(9);
            this._drehRadLinks = new Axis(10);
            this._drehRadRechts = new Axis(11);
            this._joystickAnalogObenLinks = new Axis(12);

            SetMapping(this.GetDefaultMappingPeripherie(true));
        }

        private void OnSeriennummerPowerChanged(uint seriennummer)
        {
            if (this.SeriennummerPowerChanged != null)
                this.SeriennummerPowerChanged(seriennummer);
        }

        protected override void DeviceRemovedHandler()
        {
        }

        /// <summary>
        /// Last list built for report 2; report 3 leaves it unchanged.
        /// </summary>
        public IList<int> AxisValues { get; set; }

        private int _last_taster_Unten_Rechts_Minus;

        /// <summary>
        /// Builds fresh lists on every call. buttonValues always stays empty, and all inputs,
        /// including switches, travel as axis values whose list position is fixed by the order of
        /// the Add calls.
        /// </summary>
        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<bool> buttonValues)
        {
            axisValues = new List<int>();
            buttonValues = new List<bool>();
            if (report != null)
            {
                var data = report.Data;
                // Positions in the list: 0 Y, 1 X, 2 Z, 3 left wheel, 4 right wheel, 5 offset
                // Z/thrust, 6–9 switch pairs, 10 focus, 11 light, 12 top-left stick (the last
                // three only for long reports).
                if (report.ReportNr == 2)
                {
                    if (data.Length >= 4) //other Joystick Type
                    {
                        short temp = 0;
                        temp = BitConverter.ToInt16(new byte[] { data[2], data[3] }, 0);
                        temp = (short)(temp + 350);// 350 sollte der Gegenwert sein
                        // Hysteresis latch: Ausrichten turns on once the offset value is 10 or
                        // less and turns off only when it is back at 350 or more. Example: raw
                        // −345 gives 5 and latches; raw −100 gives 250 and stays latched; raw 0
                        // gives 350 and releases.
                        if (temp <= 10)
                            _isAusrichten = true;
                        else if (_isAusrichten && temp >= 350)
                            _isAusrichten = false;

                        // Same pattern at the opposite end: 680 or more latches Entlasten, and 350
                        // or less releases it.
                        if (temp >= 680)
                            _isEntlasten = true;
                        else if (_isEntlasten && temp <= 350)
                            _isEntlasten = false;

                        // Y from bytes 0–1. Values within ±50 become 0, and larger ones move 50
                        // toward zero, so raw 120 gives 70 and raw −30 gives 0. This pass does not
                        // scale Y any further.
                        short axisValueY = 0;
                        double deadzone = 50;
                        double konstante = ((350 - deadzone) / 100);
                        axisValueY = BitConverter.ToInt16(new byte[] { data[0], data[1] }, 0);
                        if (axisValueY < -deadzone)
                            axisValueY = (short)(axisValueY + deadzone);
                        else if (axisValueY > deadzone)
                            axisValueY = (short)(axisValueY - deadzone);
                        else
                            axisValueY = 0;
                        if (_isAusrichten)
                            axisValues.Add(0);
                        else
                            axisValues.Add(axisValueY);

                        // X from bytes 4–5, at position 1, with the same ±50 deadzone handling as
                        // Y and no scaling.
                        short axisValueX = 0;
                        axisValueX = BitConverter.ToInt16(new byte[] { data[4], data[5] }, 0);
                        deadzone = 50;
                        konstante = ((350 - deadzone) / 100);
                        if (axisValueX < -deadzone)
                            axisValueX = (short)(axisValueX + deadzone);
                        else if (axisValueX > deadzone)
                            axisValueX = (short)(axisValueX - deadzone);
                        else
                            axisValueX = 0;
                        if (_isAusrichten)
                            axisValues.Add(0);
                        else
                            axisValues.Add(axisValueX);

                        // Z from bytes 6–7, at position 2: deadzone 25, then divided by 3.25. Raw
                        // 350 gives 325 / 3.25 = 100, and raw 30 gives 5 / 3.25, which truncates
                        // to 1.
                        short axisValueZ = 0;
                        axisValueZ = BitConverter.ToInt16(new byte[] { data[6], data[7] }, 0);
                        if (_isAusrichten)
                        {
                            axisValueZ = 0;
                            axisValues.Add(0);
                        }
                        else
                        {
                            deadzone = 25;
                            konstante = ((350 - deadzone) / 100);
                            if (axisValueZ < -deadzone)
                                axisValueZ = (short)(axisValueZ + deadzone);
                            else if (axisValueZ > deadzone)
                                axisValueZ = (short)(axisValueZ - deadzone);
                            else
                                axisValueZ = 0;
                            axisValueZ = (short)(axisValueZ / konstante);
                            axisValues.Add(axisValueZ);
                        }

                        // Left wheel, at position 3. Magnitudes below 150 become 0, and larger
                        // values are not shifted but divided by 2, so raw 350 gives 175 and raw
                        // 149 gives 0.
                        short axisValueDrehRadLinks = 0;
                        axisValueDrehRadLinks = BitConverter.ToInt16(new byte[] { data[8], data[9] }, 0);
                        if (_isAusrichten)
                            axisValues.Add(0);
                        else
                        {
                            deadzone = 150;
                            konstante = ((350 - deadzone) / 100);
                            if (Math.Abs(axisValueDrehRadLinks) < deadzone)
                                axisValueDrehRadLinks = 0;
                            axisValueDrehRadLinks = (short)(axisValueDrehRadLinks / konstante);
                            axisValues.Add(axisValueDrehRadLinks);
                        }

                        // Right wheel, at position 4, handled like Z: raw −200 gives −175 / 3.25,
                        // which truncates toward zero to −53.
                        short axisValueDrehRadRechts = 0;
                        axisValueDrehRadRechts = BitConverter.ToInt16(new byte[] { data[10], data[11] }, 0);
                        if (_isAusrichten)
                        {
                            axisValueDrehRadRechts = 0;
                            axisValues.Add(0);
                        }
                        else
                        {
                            deadzone = 25;
                            konstante = ((350 - deadzone) / 100);
                            if (axisValueDrehRadRechts < -deadzone)
                                axisValueDrehRadRechts = (short)(axisValueDrehRadRechts + deadzone);
                            else if (axisValueDrehRadRechts > deadzone)
                                axisValueDrehRadRechts = (short)(axisValueDrehRadRechts - deadzone);
                            else
                                axisValueDrehRadRechts = 0;
                            axisValueDrehRadRechts = (short)(axisValueDrehRadRechts / konstante);
                            axisValues.Add(axisValueDrehRadRechts);
                        }

                        JoystickX = axisValueDrehRadRechts;
                        JoystickY = axisValueZ;
                        JoystickZ = temp;

                        // Position 5 carries the offset value unchanged, with no deadzone applied.
                        axisValues.Add(temp);

                        int tasterUntenRechtsMinus = 0;

                        // Byte 12 holds four two-way switches, one bit pair each, at positions
                        // 6–9. When both bits of a pair are set the lower one wins, and the value
                        // added is that bit's weight, e.g. bit 0x02 alone gives 2.
                        if ((data[12] & 0x01) == 0x01)
                        {
                            axisValues.Add((sbyte)data[12] & 0x01);
                        }
                        else if ((data[12] & 0x02) == 0x02)
                        {
                            axisValues.Add((sbyte)data[12] & 0x02);
                        }
                        else
                            axisValues.Add(0);

                        if ((data[12] & 0x04) == 0x04)
                        {
                            axisValues.Add((sbyte)data[12] & 0x04);
                        }
                        else if ((data[12] & 0x08) == 0x08)
                        {
                            axisValues.Add((sbyte)data[12] & 0x08);
                        }
                        else
                            axisValues.Add(0);

                        if ((data[12] & 0x10) == 0x10)
                        {
                            axisValues.Add((sbyte)data[12] & 0x10);
                        }
                        else if ((data[12] & 0x20) == 0x20)
                        {
                            axisValues.Add((sbyte)data[12] & 0x20);
                        }
                        else
                            axisValues.Add(0);

                        if ((data[12] & 0x40) == 0x40)
                        {
                            axisValues.Add((sbyte)data[12] & 0x40);
                        }
                        else if ((data[12] & 0x80) == 0x80)
                        {
                            // The sbyte cast sign-extends bytes of 128 or more, but masking with
                            // 0x80 still yields 128.
                            tasterUntenRechtsMinus = (sbyte)data[12] & 0x80;
                            axisValues.Add(tasterUntenRechtsMinus);
                        }
                        else
                            axisValues.Add(0);

                        _last_taster_Unten_Rechts_Minus = tasterUntenRechtsMinus;

                        // Battery fields from bytes 13–20 and zoom bytes 21–22 are passed to
                        // Peripherie exactly as read.
                        ushort batteriestand = 0;
                        batteriestand = BitConverter.ToUInt16(new byte[] { data[13], data[14] }, 0);

                        short stromaufnahme = 0;
                        stromaufnahme = BitConverter.ToInt16(new byte[] { data[15], data[16] }, 0);

                        ushort batteriespannung = 0;
                        batteriespannung = BitConverter.ToUInt16(new byte[] { data[17], data[18] }, 0);

                        ushort akkuladung = 0;
                        akkuladung = BitConverter.ToUInt16(new byte[] { data[19], data[20] }, 0);

                        int zoomIn = (sbyte)data[21];
                        int zoomOut = (sbyte)data[22];

                        var peripherie = Peripherie;

                        // The first time a peripheral without battery state is seen, a new
                        // AkkuRenveno is attached and the peripheral is told once to take its
                        // battery values from this controller.
                        if (peripherie != null)
                        {
                            if (peripherie.AkkuRenveno == null)
                            {
                                peripherie.AkkuRenveno = new AkkuRenveno();
                                peripherie.SetAkkuChangedToProfi4();
                            }
                            peripherie.SetAkkuValuesChanged(batteriestand, stromaufnahme, batteriespannung, akkuladung, zoomIn, zoomOut);
                        } 

                        if (_produktIDProfi4 == -1)
                        {
                            ushort produktIDProfi4 = 0;
                            produktIDProfi4 = BitConverter.ToUInt16(new byte[] { data[23], data[24] }, 0);
                            _produktIDProfi4 = produktIDProfi4;
                        }

                        if (_revisionID == -1)
                        {
                            _revisionID = data[25];
                        }


                        // Board identification block. Control board data sits at bytes 26–35 and
                        // power board data at 36–45, each as software ID, software revision, board
                        // ID, board revision and serial number.
                        byte softwareIdSteuer = data[26];

                        byte[] tmp = new byte[] { data[27], data[28] };
                        _softwareRevSteuer = BitConverter.ToUInt16(tmp, 0);

                        byte platinenIdSteuer = data[29];

                        ushort platinenRevSteuer = 0;
                        tmp = new byte[] { data[30], data[31] };
                        platinenRevSteuer = BitConverter.ToUInt16(tmp, 0);

                        tmp = new byte[] { data[32], data[33], data[34], data[35] };
                        _seriennummerSteuer = BitConverter.ToUInt32(tmp, 0);

                        byte softwareIdPower = data[36];

                        ushort softwareRevPower = 0;
                        tmp = new byte[] { data[37], data[38] };
                        softwareRevPower = BitConverter.ToUInt16(tmp, 0);

                        byte platinenIdPower = data[39];

                        ushort platinenRevPower = 0;
                        tmp = new byte[] { data[40], data[41] };
                        platinenRevPower = BitConverter.ToUInt16(tmp, 0);

                        tmp = new byte[] { data[42], data[43], data[44], data[45] };
                        if (BitConverter.ToUInt32(tmp, 0) != SeriennummerPower)
                        {
                            SeriennummerPower = BitConverter.ToUInt32(tmp, 0);
                            OnSeriennummerPowerChanged(SeriennummerPower);
                        }

                        sbyte axisValueKameraFokus = 0;
                        sbyte axisValueKameraLicht = 0;
                        // Longer reports also carry focus and light at bytes 46–47 (positions 10
                        // and 11) and a status word at bytes 48–49.
                        if (data.Length > 46)
                        {
                            axisValueKameraFokus = (sbyte)data[46];
                            axisValues.Add(axisValueKameraFokus);

                            axisValueKameraLicht = (sbyte)data[47];

                            axisValues.Add(axisValueKameraLicht);

                            tmp = new byte[] { data[48], data[49] };
                            ushort statusInfoMessdaten = BitConverter.ToUInt16(tmp, 0);

                            if (LaserVorhanden == false)
                            {
                                // The low 13 bits are the angle in tenths of a degree; the status
                                // is the masked top bits shifted down by 14.
                                int statusInt = statusInfoMessdaten & 8191;
                                int statusAuswertung = (statusInfoMessdaten & 57344) >> 14;
                                GradMagnetSensor = statusInt;
                                StatusMagnetSensor = statusAuswertung;
                            }
                        }

                        // Top-left stick at position 12; small magnitudes are zeroed to absorb
                        // rest noise.
                        if (data.Length > 50)
                        {
                            int axisValueTasterObenLinks = (sbyte)data[50];
                            if (Math.Abs(axisValueTasterObenLinks) < 16)
                            {
                                axisValues.Add(0);
                                JoystickObenLinks = 0;
                            }
                            else
                            {
                                axisValues.Add(axisValueTasterObenLinks);
                                JoystickObenLinks = axisValueTasterObenLinks;
                            }

                        }

                        if (data.Length > 51)
                        {
                            // Four two-bit statuses packed lowest bits first: magnet,
                            // acceleration, gyroscope, system. Example: 0xE4 gives 0, 1, 2, 3.
                            byte statusInfo = data[51];
                            StatusMagnet = statusInfo & 3;
                            int statusAcceleration = statusInfo >> 2;
                            StatusAcceleration = statusAcceleration & 3;
                            int statusGyroskop = statusInfo >> 4;
                            StatusGyroskop = statusGyroskop & 3;
                            int statusSystem = statusInfo >> 6;
                            StatusSystem = statusSystem & 3;
                        }

                        // Quaternion w, x, y, z read from signed words. Normalize removes the raw
                        // scale, and (0,0,−1) rotated by it is reordered and sign-flipped into the
                        // application's axes. The field is written directly, so no PropertyChanged
                        // is raised.
                        if (data.Length >= 59)  // messen
                        {
                            var wValue = new byte[] { data[51], data[52] };
                            var xValue = new byte[] { data[53], data[54] };
                            var yValue = new byte[] { data[55], data[56] };
                            var zValue = new byte[] { data[57], data[58] };

                            float w = BitConverter.ToInt16(wValue, 0);
                            float x = BitConverter.ToInt16(xValue, 0);
                            float y = BitConverter.ToInt16(yValue, 0);
                            float z = BitConverter.ToInt16(zValue, 0);

                            var m = Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(x, y, z, w)));
                            var pointX = Vector3.Transform(new Vector3(0, 0, -1), m);
                            var pointXNormiert = new Vector3(-pointX.Y, pointX.Z, -pointX.X);
                            _lastRichtungsVector = pointXNormiert;
                        }



                        // Runs once per driver object, on the first full report 2, so the device
                        // starts charging and powers up without any caller setting the flags.
                        if (!_isInitialized)
                        {
                            _isInitialized = true;
                            TabletLaden = true;
                            Strom48V = true;
                            WriteUSBReport();
                        }

                        // Each board object is removed from the shared list and added back after
                        // its update, so the list keeps one entry per board even though the
                        // objects are reused.
                        if (peripherie != null)
                        {
                            if (peripherie.PlatinenSoftwareNummern == null)
                                peripherie.PlatinenSoftwareNummern = new List<PlatinenSoftwareNummer>();

                            if (_platinenSoftwareNummerSteuer == null)
                                _platinenSoftwareNummerSteuer = new PlatinenSoftwareNummer();
                            else
                                peripherie.PlatinenSoftwareNummern.Remove(_platinenSoftwareNummerSteuer);

                            // The new ID is stored before remapping because the default peripheral
                            // mapping reads it: ID 34 or 52 there selects the Makro Ausrichten command
                            // on axis 5. Remapping happens only when the ID changes, not on every
                            // report.
                            if (_platinenSoftwareNummerSteuer.SoftwareID != softwareIdSteuer)
                            {
                                _platinenSoftwareNummerSteuer.SoftwareID = softwareIdSteuer;
                                if (softwareIdSteuer == 34 || softwareIdSteuer == 52)
                                {
                                    SetJoystickMappingPeripherie(false);
                                }
                            }

                            _platinenSoftwareNummerSteuer.SoftwareRevision = _softwareRevSteuer;
                            _platinenSoftwareNummerSteuer.PlatinenID = platinenIdSteuer;
                            _platinenSoftwareNummerSteuer.PlatinenRevision = platinenRevSteuer;
                            peripherie.PlatinenSoftwareNummern.Add(_platinenSoftwareNummerSteuer);

                            if (_platinenSoftwareNummerPower == null)
                                _platinenSoftwareNummerPower = new PlatinenSoftwareNummer();
                            else
                                peripherie.PlatinenSoftwareNummern.Remove(_platinenSoftwareNummerPower);

                            _platinenSoftwareNummerPower.SoftwareID = softwareIdPower;
                            _platinenSoftwareNummerPower.SoftwareRevision = softwareRevPower;
                            _platinenSoftwareNummerPower.PlatinenID = platinenIdPower;
                            _platinenSoftwareNummerPower.PlatinenRevision = platinenRevPower;
                            peripherie.PlatinenSoftwareNummern.Add(_platinenSoftwareNummerPower);

                        }

                        // Second pass over the same bytes, feeding the Bearbeiten events with a
                        // deadzone of 25 everywhere. Here the Z/thrust value has no +350 offset
                        // and is divided by 3.25, so raw 350 gives 100 and raw −20 gives 0.
                        temp = BitConverter.ToInt16(new byte[] { data[2], data[3] }, 0);
                        deadzone = 25;
                        if (temp < -deadzone)
                            temp = (short)(temp + deadzone);
                        else if (temp > deadzone)
                            temp = (short)(temp - deadzone);
                        else
                            temp = 0;
                        konstante = ((350 - deadzone) / 100);
                        temp = (short)(temp / konstante);

                        // Y again gets only the deadzone shift, while X is also divided by 3.25.
                        axisValueY = BitConverter.ToInt16(new byte[] { data[0], data[1] }, 0);
                        if (axisValueY < -deadzone)
                            axisValueY = (short)(axisValueY + deadzone);
                        else if (axisValueY > deadzone)
                            axisValueY = (short)(axisValueY - deadzone);
                        else
                            axisValueY = 0;

                        axisValueX = BitConverter.ToInt16(new byte[] { data[4], data[5] }, 0);
                        deadzone = 25;
                        konstante = ((350 - deadzone) / 100);
                        if (axisValueX < -deadzone)
                            axisValueX = (short)(axisValueX + deadzone);
                        else if (axisValueX > deadzone)
                            axisValueX = (short)(axisValueX - deadzone);
                        else
                            axisValueX = 0;
                        axisValueX = (short)(axisValueX / konstante);

                        // Left wheel, now with a deadzone of 25 and no shift: raw 200 gives 200 /
                        // 3.25, which truncates to 61.
                        axisValueDrehRadLinks = BitConverter.ToInt16(new byte[] { data[8], data[9] }, 0);
                        deadzone = 25;
                        konstante = ((350 - deadzone) / 100);
                        if (Math.Abs(axisValueDrehRadLinks) < deadzone)
                            axisValueDrehRadLinks = 0;
                        axisValueDrehRadLinks = (short)(axisValueDrehRadLinks / konstante);

                        // Each event fires only for a non-zero value. axisValueZ still holds the
                        // first-pass value, which is 0 while Ausrichten is latched. BearbeitenZoom
                        // can fire twice in one report, once for focus and once for the thrust
                        // value.
                        if (axisValueDrehRadLinks != 0)
                        {
                            BearbeitenDrehenY?.Invoke(axisValueDrehRadLinks);
                        }
                        if (axisValueKameraFokus != 0)
                        {
                            this.BearbeitenZoom?.Invoke(axisValueKameraFokus);
                        }
                        if (axisValueKameraLicht != 0)
                        {
                            this.BearbeitenMultiScaleImageOpacity?.Invoke(axisValueKameraLicht);
                        }
                        if (axisValueY != 0 || axisValueX != 0 || axisValueZ != 0)
                        {
                            this.BearbeitenBewegen2D?.Invoke(axisValueY, axisValueX, axisValueZ);
                        }
                        if (temp != 0)
                        {
                            if (this.BearbeitenZoom != null)
                            {
                                this.BearbeitenZoom(temp);
                            }
                        }
                    }

                    // Stored even when the report was shorter than 4 bytes, in which case the list
                    // is empty.
                    AxisValues = axisValues;
                }
                else if (report.ReportNr == 3)
                {
                    // Any exception while parsing is caught and its text is stored in LastError.
                    // Properties already set earlier in the block keep their new values.
                    try
                    {
                        LaserVorhanden = true;

                        var xValue = new byte[] { data[0], data[1] };
                        var yValue = new byte[] { data[2], data[3] };
                        var zValue = new byte[] { data[4], data[5] };
                        var wValue = new byte[] { data[6], data[7] };

                        // Bytes 0–7 hold the first quaternion and bytes 8–15 the second, in x, y,
                        // z, w order. The first is scaled by 2^−14 and the second by 2^−12;
                        // Normalize below removes that scale from the direction.
                        var xValueStepOne = new byte[] { data[8], data[9] };
                        var yValueStepOne = new byte[] { data[10], data[11] };
                        var zValueStepOne = new byte[] { data[12], data[13] };
                        var wValueStepOne = new byte[] { data[14], data[15] };

                        float w = (float)(BitConverter.ToInt16(wValue, 0) * Math.Pow(2, -14));
                        float x = (float)(BitConverter.ToInt16(xValue, 0) * Math.Pow(2, -14));
                        float y = (float)(BitConverter.ToInt16(yValue, 0) * Math.Pow(2, -14));
                        float z = (float)(BitConverter.ToInt16(zValue, 0) * Math.Pow(2, -14));

                        float wStepOne = (float)(BitConverter.ToInt16(wValueStepOne, 0) * Math.Pow(2, -12));
                        float xStepOne = (float)(BitConverter.ToInt16(xValueStepOne, 0) * Math.Pow(2, -12));
                        float yStepOne = (float)(BitConverter.ToInt16(yValueStepOne, 0) * Math.Pow(2, -12));
                        float zStepOne = (float)(BitConverter.ToInt16(zValueStepOne, 0) * Math.Pow(2, -12));

                        // Six laser digit bytes, millimetres first, each read as a char.
                        var mm = (char)data[16];
                        var cm = (char)data[17];
                        var dm = (char)data[18];
                        var m = (char)data[19];
                        var z_m = (char)data[20];
                        var h_m = (char)data[21];

                        var akkufüllstand = data[22];

                        Akkufüllstand = akkufüllstand;

                        if (_softwareRevSteuer >= 2244)
                        {
                            TemperaturTablet = data[23];
                        }
                        else
                        {
                            TemperaturTablet = 0;
                        }

                        // Fixed frame correction: 90° about Z is applied before the sensor
                        // rotation, then 180° about Y and −90° about X, and y and z are negated
                        // when building the quaternion. Both quaternions go through the same
                        // chain.
                        var mAxisAngle = Matrix4x4.CreateFromAxisAngle(new Vector3(0, 0, 1), (float)(90 * Math.PI / 180));
                        var m2 = Matrix4x4.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)(180 * Math.PI / 180));
                        var m3 = Matrix4x4.CreateFromAxisAngle(new Vector3(1, 0, 0), (float)((0 - 90) * Math.PI / 180));
                        var mdosDrehung = Matrix4x4.Multiply(mAxisAngle, Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(x, -y, -z, w))));
                        mdosDrehung = Matrix4x4.Multiply(mdosDrehung, m2);
                        mdosDrehung = Matrix4x4.Multiply(mdosDrehung, m3);

                        // Pointing vector: (0,0,−1) through the first rotation. The rotation and
                        // lying vectors below use the second rotation with (0,0,−1) and (0,−1,0).
                        var richtungsVector = Utilities.ExtensionMethods.AsNormalized(Vector3.Transform(new Vector3(0, 0, -1), mdosDrehung));


                        var mdosDrehungStepOne = Matrix4x4.Multiply(mAxisAngle, Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(xStepOne, -yStepOne, -zStepOne, wStepOne))));
                        mdosDrehungStepOne = Matrix4x4.Multiply(mdosDrehungStepOne, m2);
                        mdosDrehungStepOne = Matrix4x4.Multiply(mdosDrehungStepOne, m3);

                        var richtungsVectorStepOne = Utilities.ExtensionMethods.AsNormalized(Vector3.Transform(new Vector3(0, 0, -1), mdosDrehungStepOne));

                        var richtungsVectorLiegend = Utilities.ExtensionMethods.AsNormalized(Vector3.Transform(new Vector3(0, -1, 0), mdosDrehungStepOne));

                        // X and Z are negated for all three vectors before they are published.
                        this.LastRichtungsVector = new Vector3(-richtungsVector.X, richtungsVector.Y, -richtungsVector.Z);
                        this.LastRichtungsVectorRotation = new Vector3(-richtungsVectorStepOne.X, richtungsVectorStepOne.Y, -richtungsVectorStepOne.Z);
                        this.LastRichtungsVectorRotationLiegend = new Vector3(-richtungsVectorLiegend.X, richtungsVectorLiegend.Y, -richtungsVectorLiegend.Z);

                        // Heading in degrees. A pointing vector of (1,0,0) gives atan2(0,1) = 0,
                        // plus 90, negated to −90. A vector of (0,0,−1) gives −90 + 90, so 0.
                        var atan2Double = ((Math.Atan2((double)this.LastRichtungsVector.Z, (double)this.LastRichtungsVector.X) / Math.PI) * 180 + 90);
                        Richtung2D = -atan2Double;

                        // Normalizing a zero vector yields NaN, and in that case Steigung keeps
                        // its previous value. Example: Y = 0.5 gives asin = 30°.
                        var geneigtVector3 = Vector3.Normalize(this.LastRichtungsVector);
                        if (!float.IsNaN(geneigtVector3.Y))
                        {
                            var geneigt = Math.Asin(geneigtVector3.Y);
                            Steigung = geneigt / Math.PI * 180;
                        }

                        var geneigtVector3Rotation = Vector3.Normalize(this.LastRichtungsVectorRotation);
                        double geneigtRotation = 0;
                        if (!float.IsNaN(geneigtVector3Rotation.Y))
                            geneigtRotation = Math.Asin(geneigtVector3Rotation.Y) / Math.PI * 180;

                        // Above 45° of tilt the horizontal part of the rotation vector shrinks, so
                        // the heading is taken from the lying vector with an offset of −180
                        // instead of +90. Both branches raise the vector event.
                        if (Math.Abs(geneigtRotation) > 45)
                        {
                            var atan2Rotation = ((Math.Atan2((double)this.LastRichtungsVectorRotationLiegend.Z, (double)this.LastRichtungsVectorRotationLiegend.X) / Math.PI) * 180 - 180);
                            Richtung2DRotation = -atan2Rotation;
                            DistanceMeasurementRichtungsVectorChanged?.Invoke(_lastRichtungsVector, _lastRichtungsVectorRotation);
                        }
                        else
                        {
                            var atan2Rotation = ((Math.Atan2((double)this.LastRichtungsVectorRotation.Z, (double)this.LastRichtungsVectorRotation.X) / Math.PI) * 180 + 90);
                            Richtung2DRotation = -atan2Rotation;
                            DistanceMeasurementRichtungsVectorChanged?.Invoke(_lastRichtungsVector, _lastRichtungsVectorRotation);
                        }


                        // Example: Richtung2DRotation 12.34 gives 123, which GradMagnetSensorGrad
                        // reads back as 12.3; the int cast truncates toward zero.
                        GradMagnetSensor = (int)(Richtung2DRotation * 10.0);

                        // The digit check makes a steady reading produce only one event.
                        if (this._lastLaserMM != mm || this._lastLaserCM != cm || this._lastLaserDM != dm || this._lastLaserM != m || this._lastLaserZ_m != z_m || this._lastLaserH_m != h_m)
                        {
                            this._lastLaserMM = mm;
                            this._lastLaserCM = cm;
                            this._lastLaserDM = dm;
                            this._lastLaserM = m;
                            this._lastLaserZ_m = z_m;
                            this._lastLaserH_m = h_m;

                            // Six zero digits count as no reading and raise nothing.
                            if (mm != 0 || cm != 0 || dm != 0 || m != 0 || z_m != 0 || h_m != 0)
                            {
                                // Digits are joined as h_m, z_m, m, a point, then dm, cm, mm. For
                                // example, chars '0','1','2','3','4','5' from h_m down to mm give
                                // "012.345", which parses to 12.345; the invariant culture keeps
                                // the point as the decimal separator.
                                var laserValue = h_m.ToString() + z_m.ToString() + m.ToString() + "." + dm.ToString() + cm.ToString() + mm.ToString();

                                float floatValue = 0;
                                if (float.TryParse(laserValue, NumberStyles.Any, CultureInfo.InvariantCulture, out floatValue))
                                    DistanceMeasurement?.Invoke(floatValue);
                                else
                                    DistanceMeasurementError?.Invoke("Float Parse Error: " + laserValue);
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        LastError = err.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Last laser digits, compared on every report 3 to detect a new reading; all start as char
        /// 0.
        /// </summary>
        private char _lastLaserMM;
        private char _lastLaserCM;
        private char _lastLaserDM;
        private char _lastLaserM;
        private char _lastLaserZ_m;
        private char _lastLaserH_m;

        /// <summary>
        /// Sends a separate control report with bits 0 and 1 set and bit 2 taken from the argument,
        /// so the flag byte is 0x03 or 0x07. It bypasses GetMessage, so the LED and laser bits are
        /// 0 in this report and the stored flags are left unchanged.
        /// </summary>
        public void KalibriereJoystick(bool kalibrieren)
        {
            var boolArray = new byte[1];
            var bitArray = new BitArray(boolArray);
            bitArray.Set(0, true);
            bitArray.Set(1, true);
            bitArray.Set(2, kalibrieren);
            bitArray.Set(3, false);
            bitArray.CopyTo(boolArray, 0);
            int ein = 0;

            byte[] buttonTmp = null;
            short tmp = 0;
            buttonTmp = BitConverter.GetBytes(tmp);

            var message = new byte[] { 0x02, boolArray[0], (byte)ein, buttonTmp[0], buttonTmp[1], 0, 0, 0, 0, 0, 0, 0, 0 };
            this.WriteUSBReport(message);
        }

        /// <summary>
        /// Does nothing when no device is open.
        /// </summary>
        public void WriteUSBReport(byte[] bytesToSend)
        {
            if (HidDevice != null)
                HidDevice.Write(bytesToSend);
        }

        /// <summary>
        /// Sends the current flags. Called by the LED and laser setters and by the first report 2.
        /// </summary>
        public void WriteUSBReport()
        {
            if (HidDevice != null)
                HidDevice.Write(this.GetMessage());
        }

        /// <summary>
        /// A BitArray built from one byte uses index 0 for the lowest bit, so TabletLaden and
        /// Strom48V alone give 0x03, and adding LaserModulAn gives 0x23. The 13-byte report is
        /// 0x02, then the flag byte, then zeros.
        /// </summary>
        private byte[] GetMessage()
        {
            var generalByte = new byte[1];
            var generalBitArray = new BitArray(generalByte);
            generalBitArray.Set(0, this.TabletLaden);
            generalBitArray.Set(1, this.Strom48V);
            generalBitArray.Set(2, false);
            generalBitArray.Set(3, false);
            generalBitArray.Set(4, this.LedZusatzbeleuchtung);
            generalBitArray.Set(5, this.LaserModulAn);
            generalBitArray.Set(6, this.LaserMessung);
            generalBitArray.CopyTo(generalByte, 0);

            // Clearing the field here makes a measurement request one-shot: it goes out in this
            // report only, not in the next one sent by another setter.
            _laserMessung = false;
            int ein = 0;
            byte[] buttonTmp = null;
            short tmp = 0;
            buttonTmp = BitConverter.GetBytes(tmp);

            return new byte[] { 0x02, generalByte[0], (byte)ein, buttonTmp[0], buttonTmp[1], 0, 0, 0, 0, 0, 0, 0, 0 };
        }

        /// <summary>
        /// Decodes a bit set into a drive command. Bit 4 means left and bit 8 right; both together
        /// cancel the direction, though both button flags stay true. Bit 1 means forward and bit 2
        /// reverse, and with both set reverse wins because it is tested last. Example: 0x05 gives x
        /// = −100, y = 100. tempomat is always false.
        /// </summary>
        private void ParseFahrwagen(byte arg,out int x, out int y, out bool tempomat, out bool buttonLinks, out bool buttonRechts)
        {
            x = 0;
            y = 0;
            buttonLinks = false;
            buttonRechts = false;
            tempomat = false;

            var richtung = Richtung.KEINE;
            var geschwindigkeit = Geschwindigkeit.STOP;

            if ((arg & 4) == 4)
            {
                richtung = Richtung.LINKS;
                buttonLinks = true;
            }
            if ((arg & 8) == 8)
            {
                richtung = richtung == Richtung.LINKS ? Richtung.KEINE : Richtung.RECHTS;
                buttonRechts = true;
            }
            if ((arg & 1) == 1)
            {
                geschwindigkeit = Geschwindigkeit.VORWÄRTS_SCHNELL;
            }
            if ((arg & 2) == 2)
            {
                geschwindigkeit = Geschwindigkeit.RÜCKWÄRTS_SCHNELL;
            }

            if (geschwindigkeit == Geschwindigkeit.VORWÄRTS_SCHNELL)
                y = 100;
            else if (geschwindigkeit == Geschwindigkeit.RÜCKWÄRTS_SCHNELL)
                y = -100;

            if (richtung == Richtung.LINKS)
                x = -100;
            else if (richtung == Richtung.RECHTS)
                x = 100;

            _lastRichtung = richtung;
            _lastGeschwindigkeit = geschwindigkeit;
        }

        /// <summary>
        /// ZalvoDor mapping: axes 4 and 2 move, axis 3 resizes, and axis 5 toggles Haltebetrieb.
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            return new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(4, new InputCommandZalvoDorMoveX().CommandId), // X
                    new AxisMapping(2, new InputCommandZalvoDorMoveY().CommandId), // Y
                    new AxisMapping(5, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),    // Z(2)
                    new AxisMapping(3, new InputCommandZalvoDorMoveResize().CommandId), // Schubregler(3)
                    new AxisMapping(6, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),  // Dreh-Schubrad(6)
                    new AxisMapping(8, new InputCommandVorschubEinheit().CommandId), // Taster hinten Mitte, Wert(-1,+1) ganz links am (rechten)PB
                    new AxisMapping(9, new InputCommandTabletFotoButton().CommandId),    // Taster hinten Rechts Unten, Makro
                }
            };
        }

        /// <summary>
        /// autoTempomat is not read here. Axis 5 gets the Makro Ausrichten command when the control
        /// board software ID is 34 or 52, otherwise the standard one; before the first report 2 the
        /// ID is null.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
        {
            JoystickMapping mapping = new JoystickMapping();

            mapping.AxisMappings.Add(new AxisMapping(4, new InputCommandPeripherieCameraMoveXExponential().CommandId)); // X
            mapping.AxisMappings.Add(new AxisMapping(2, new InputCommandPeripherieCameraMoveYExponential().CommandId)); // Y
            if (_platinenSoftwareNummerSteuer?.SoftwareID == 34 || _platinenSoftwareNummerSteuer?.SoftwareID == 52)  // Makro Platine
            {
                mapping.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraMakroAusrichten().CommandId));
            }
            else
            {
                mapping.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraAusrichten().CommandId));
            }
            mapping.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieCameraFocusProfi4().CommandId)); // Schubregler(3)
            mapping.AxisMappings.Add(new AxisMapping(6, new InputCommandVorschubEinheit().CommandId));            // Dreh-Schubrad(6)
            mapping.AxisMappings.Add(new AxisMapping(7, new InputCommandVorschubEinheit().CommandId));           // Linkes Drehrad
            mapping.AxisMappings.Add(new AxisMapping(8, new InputCommandVorschubEinheit().CommandId));           // Taster hinten Mitte, Wert(-1,+1) ganz links am (rechten)PB
            mapping.AxisMappings.Add(new AxisMapping(9, new InputCommandTabletFotoButton().CommandId));          // Taster hinten Rechts Unten, Makro
            mapping.AxisMappings.Add(new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId));  // Zoom hinten rechts unten
            mapping.AxisMappings.Add(new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId));  // Licht hinten links unten
            mapping.AxisMappings.Add(new AxisMapping(12, new InputCommandVorschubEinheitStufenlos().CommandId));

            return mapping;
        }

        /// <summary>
        /// Differs from the default only in axis 5 (Haltebetrieb toggle) and axis 3 (the non-Profi4
        /// focus command); autoTempomat is not read.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
        {
            var csMapping = new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(4, new InputCommandPeripherieCameraMoveXExponential().CommandId),    // X
                    new AxisMapping(2, new InputCommandPeripherieCameraMoveYExponential().CommandId),    // Y
                    new AxisMapping(5, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),    // Z
                    new AxisMapping(3, new InputCommandPeripherieCameraFocus().CommandId),   // Schubregler
                    new AxisMapping(6, new InputCommandVorschubEinheit().CommandId), // Dreh-Schubrad
                    new AxisMapping(7, new InputCommandVorschubEinheit().CommandId), // Linkes Drehrad
                    new AxisMapping(8, new InputCommandVorschubEinheit().CommandId), // Taster hinten Mitte, Wert(-1,+1) ganz links am (rechten)PB
                    new AxisMapping(9, new InputCommandTabletFotoButton().CommandId),    // Taster hinten Rechts Unten, Makro
                    new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId),  // Zoom hinten rechts unten
                    new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),  // Licht hinten links unten
                    new AxisMapping(12, new InputCommandVorschubEinheitStufenlos().CommandId)
                }
            };

            return csMapping;
        }

        /// <summary>
        /// Uses the linear move commands on axes 4 and 2, the left wheel (7) for rover X, and axes
        /// 6 and 12 for rover Y. autoTempomat chooses between the tempomat and the plain or digital
        /// rover Y commands.
        /// </summary>
        public virtual JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
        {
            JoystickMapping mapping = new JoystickMapping();

            mapping.AxisMappings.Add(new AxisMapping(4, new InputCommandPeripherieCameraMoveX().CommandId)); // X
            mapping.AxisMappings.Add(new AxisMapping(2, new InputCommandPeripherieCameraMoveY().CommandId)); // Y
            mapping.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraAusrichten().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieCameraFocusProfi4().CommandId)); // Schubregler(3)
            //profi4 neu - 390, damit Licht beim Profi4 100 entspricht
            mapping.AxisMappings.Add(new AxisMapping(8, new InputCommandPeripherieCameraLichtRelativProfi4Alt().CommandId)); // Dreh-Schubrad(6)
            mapping.AxisMappings.Add(new AxisMapping(7, new InputCommandPeripherieRoverMoveXProfi4().CommandId));  // Linkes Drehrad
            if(autoTempomat)
            {
                mapping.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveYProfi4AutoTempomat().CommandId));
                mapping.AxisMappings.Add(new AxisMapping(12, new InputCommandPeripherieRoverMoveYAutoTempomat(true).CommandId));
            }
            else
            {
                mapping.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveYProfi4().CommandId));
                mapping.AxisMappings.Add(new AxisMapping(12, new InputCommandPeripherieRoverMoveYDigitalProfi4().CommandId));
            }
            mapping.AxisMappings.Add(new AxisMapping(9, new InputCommandTabletFotoButton().CommandId));          // Taster hinten Rechts Unten, Makro
            mapping.AxisMappings.Add(new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId));  // Zoom hinten rechts unten
            mapping.AxisMappings.Add(new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId));  // Licht hinten links unten

            return mapping;
        }

        /// <summary>
        /// Clears every axis command first, so axes the new mapping leaves out carry no stale
        /// command. A vehicle handler takes priority over the camera type, both CamFlex kinds share
        /// one mapping, and anything else, including no Peripherie, gets the default.
        /// </summary>
        public void SetJoystickMappingPeripherie(bool autoTempomat)
        {
            foreach (var i in this.Axes)
            {
                i.Command = null;
            }

            if (Peripherie != null && Peripherie.FahrwagenRenveno != null)
            {
                SetMapping(this.GetDefaultMappingPeripherieFahrwagen(autoTempomat));
                
            }
            else if (Peripherie != null && (Peripherie.KameraRenveno is KameraRenvenoCamFlex))
            {
                SetMapping(this.GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else if (Peripherie != null && (Peripherie.KameraRenveno is KameraRenvenoCamFlexHD))
            {
                SetMapping(this.GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else
            {
                SetMapping(this.GetDefaultMappingPeripherie(autoTempomat));
            }

        }

        /// <summary>
        /// Returns null; none of the three CompactPlus getters supplies a mapping for this
        /// controller.
        /// </summary>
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
