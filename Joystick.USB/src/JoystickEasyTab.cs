/*
 * Decodes the HID input reports of a handheld controller and sends a 13-byte output report back to
 * it. GetAxisButtonValues handles two report numbers. Report 2 carries sticks, a potentiometer,
 * button bytes, battery values, board and serial data and, in longer reports, rockers, compass and
 * orientation. Report 3 carries two orientation quaternions, six laser distance characters and a
 * battery byte. Report 2 yields an axis list whose positions line up with the 13 axes built in the
 * constructor and raises editing events, while report 3 updates direction properties and raises
 * distance events. State carries over between reports: the potentiometer latches, the last laser
 * characters, the cached board entries, and LaserVorhanden, which once set by report 3 stops
 * report 2 from writing the compass heading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Numerics;
using Utilities;
using InputCommands;
using PeripherieBus.Contract;
using Joystick.Contract;
using Joystick.Contract.Mapping;

namespace Joystick.USB
{
    /// <summary>
    /// Exposes the decoded controller state as properties, and most setters compare before raising
    /// PropertyChanged; TabletLaden and Strom48V raise nothing, LastError and LaserMessung act on
    /// every set, and SeriennummerSteuer has no setter at all.
    /// </summary>
    public class JoystickEasyTab : JoystickBase, IJoystickMapped, INotifyPropertyChanged
    {
        /// <summary>
        /// Battery level taken from byte 22 of report 3 through the Akkufüllstand setter.
        /// </summary>
        private uint _akkufüllstand;
        /// <summary>
        /// Written only by ParseFahrwagen, which sets it to STOP, VORWÄRTS_SCHNELL or
        /// RÜCKWÄRTS_SCHNELL; the NORMAL values are never produced in this class.
        /// </summary>
        protected Geschwindigkeit _lastGeschwindigkeit = Geschwindigkeit.STOP;
        protected Richtung _lastRichtung = Richtung.KEINE;
        /// <summary>
        /// Overwritten from bytes 32 to 35 of every report 2, with no change check and no
        /// notification.
        /// </summary>
        private uint _seriennummerSteuer;
        private uint _seriennummerPower;
        /// <summary>
        /// Starts false and is set by the first report 2, which then switches on tablet charging
        /// and 48 V and sends one output report; it is never reset here, not even on device
        /// removal.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Raised on every report 3 with LastRichtungsVector and LastRichtungsVectorRotation,
        /// whichever branch computes the rotation heading.
        /// </summary>
        public event Action<Vector3, Vector3> DistanceMeasurementRichtungsVectorChanged;
        /// <summary>
        /// Carries the distance parsed from the six laser characters of report 3, raised only when
        /// those characters change and are not all zero.
        /// </summary>
        public event Action<float> DistanceMeasurement;
        /// <summary>
        /// Raised when the joined laser characters cannot be parsed as a float.
        /// </summary>
        public event Action<string> DistanceMeasurementError;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Speed states of the carriage; ParseFahrwagen maps fast forward to y = 100 and fast
        /// backward to y = -100.
        /// </summary>
        public enum Geschwindigkeit
        {
            STOP,
            VORWÄRTS_NORMAL,
            VORWÄRTS_SCHNELL,
            RÜCKWÄRTS_NORMAL,
            RÜCKWÄRTS_SCHNELL
        }
        /// <summary>
        /// Steering states of the carriage; LINKS and RECHTS together cancel to KEINE in
        /// ParseFahrwagen.
        /// </summary>
        public enum Richtung
        {
            KEINE,
            LINKS,
            RECHTS
        }

        /// <summary>
        /// Read-only to callers; raises PropertyChanged only when report 3 delivers a different
        /// value.
        /// </summary>
        public uint Akkufüllstand
        {
            get
            {
                return _akkufüllstand;
            }
            private set
            {
                if (_akkufüllstand != value)
                {
                    _akkufüllstand = value;
                    OnPropertyChanged(nameof(Akkufüllstand));
                }
            }
        }
        /// <summary>
        /// Latch that blanks the five stick entries of report 2 while set: it turns on when the
        /// shifted potentiometer reaches 10 or less and turns off only when it climbs back to 350
        /// or more, so values between 11 and 349 keep the current state.
        /// </summary>
        private bool _isAusrichten;


        /// <summary>
        /// Holds the text of the last exception caught while decoding report 3.
        /// </summary>
        private string _lastError;
        /// <summary>
        /// -1 means not read yet; the first report 2 stores bytes 23 and 24 here, and later reports
        /// never change it.
        /// </summary>
        private int _produktIDProfi4 = -1;
        /// <summary>
        /// -1 means not read yet; latched once from byte 25 of the first report 2.
        /// </summary>
        private int _revisionID = -1;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the text is unchanged.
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
        /// Heading in tenths of a degree; null until a report sets it.
        /// </summary>
        private int? _gradMagnetSensor;
        /// <summary>
        /// Status code decoded together with the compass heading in report 2, 0 to 3.
        /// </summary>
        private int? _statusMagnetSensor;
        private int? _statusMagnet;
        private int? _statusAcceleration;
        private int? _statusGyroskop;
        private int? _statusSystem;
        /// <summary>
        /// Pitch in degrees from report 3; it keeps its last value when the direction vector is
        /// NaN.
        /// </summary>
        private double _steigung;
        /// <summary>
        /// Heading in degrees from the report 3 direction vector, in the range -270 up to but not
        /// including 90.
        /// </summary>
        private double _richtung2D;
        /// <summary>
        /// Heading in degrees from the report 3 rotation vectors; it also feeds GradMagnetSensor.
        /// </summary>
        private double _richtung2DRotation;
        /// <summary>
        /// Board entry this instance keeps in Peripherie.PlatinenSoftwareNummern; the same object
        /// is removed and re-added on every report 2.
        /// </summary>
        private PlatinenSoftwareNummer _platinenSoftwareNummerSteuer;
        private PlatinenSoftwareNummer _platinenSoftwareNummerPower;

        /// <summary>
        /// Computed in report 3 as the negated sum of Atan2 of the direction vector and 90 degrees.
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

        /// <summary>
        /// Taken from one of two vectors in report 3, depending on how steeply the rotation vector
        /// points up or down.
        /// </summary>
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
        /// Arcsine of the normalized Y part of LastRichtungsVector, in degrees: a Y of 0.5 gives
        /// 30.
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
        /// Set to true at the start of every report 3 and never set back to false here; once true,
        /// report 2 no longer writes GradMagnetSensor or StatusMagnetSensor, so report 3 becomes
        /// the only heading source.
        /// </summary>
        public bool LaserVorhanden
        {
            get;
            private set;
        }
        /// <summary>
        /// Bits 0 and 1 of byte 51 in report 2, range 0 to 3.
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
        /// <summary>
        /// Bits 2 and 3 of byte 51 in report 2, range 0 to 3.
        /// </summary>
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
        /// <summary>
        /// Bits 4 and 5 of byte 51 in report 2, range 0 to 3.
        /// </summary>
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
        /// <summary>
        /// Bits 6 and 7 of byte 51 in report 2, range 0 to 3.
        /// </summary>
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
        /// Second potentiometer latch: it sets when the shifted value reaches 680 and clears when
        /// it falls to 350 or less.
        /// </summary>
        private bool _isEntlasten;
        /// <summary>
        /// These three flags are declared here but nothing in this class reads or writes them.
        /// </summary>
        private bool _nullWerteBewegenGesendet;
        private bool _nullWerteDrehenGesendet;
        private bool _nullWerteZoomGesendet;
        /// <summary>
        /// The five switch fields below feed bits of the output report built by GetMessage.
        /// </summary>
        private bool _laserModulAn;
        private bool _ledZusatzbeleuchtung;
        private bool _laserMessung;
        private bool _tabletLaden;
        private bool _strom48V;
        /// <summary>
        /// Bit 0 of the output report; setting it sends nothing, so the new value reaches the
        /// device only with the next WriteUSBReport.
        /// </summary>
        public bool TabletLaden
        {
            get
            {
                return _tabletLaden;
            }
            set
            {
                if (_tabletLaden != value)
                {
                    _tabletLaden = value;
                }
            }
        }
        /// <summary>
        /// Bit 1 of the output report; like TabletLaden it waits for the next WriteUSBReport before
        /// anything is sent.
        /// </summary>
        public bool Strom48V
        {
            get
            {
                return _strom48V;
            }
            set
            {
                if (_strom48V != value)
                {
                    _strom48V = value;
                }
            }
        }
        /// <summary>
        /// Bit 5 of the output report; a real change sends the whole output report at once.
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
        /// Bit 4 of the output report; a real change sends the whole output report at once.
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
        /// Bit 6 of the output report, sent on every set even when unchanged; GetMessage clears the
        /// field after encoding it, so true works as a one-shot request and the getter then reads
        /// false.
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
        /// Returns -1 until the first report 2 has been decoded.
        /// </summary>
        public int GetProduktId()
        {
            return _produktIDProfi4;
        }

        /// <summary>
        /// Returns -1 until the first report 2 has been decoded.
        /// </summary>
        public int GetRevisionID()
        {
            return _revisionID;
        }


        /// <summary>
        /// Report 3 sets it through this setter and so raises PropertyChanged; report 2 writes the
        /// backing field directly and raises nothing.
        /// </summary>
        public Vector3 LastRichtungsVector
        {
            get { return _lastRichtungsVector; }
            private set
            {
                if (_lastRichtungsVector != value)
                {
                    _lastRichtungsVector = value;
                    OnPropertyChanged(nameof(LastRichtungsVector));
                }
            }
        }

        /// <summary>
        /// Direction from the second report 3 quaternion, used for the vertical tilt and the
        /// rotation heading.
        /// </summary>
        public Vector3 LastRichtungsVectorRotation
        {
            get { return _lastRichtungsVectorRotation; }
            private set
            {
                if (_lastRichtungsVectorRotation != value)
                {
                    _lastRichtungsVectorRotation = value;
                    OnPropertyChanged(nameof(LastRichtungsVectorRotation));
                }
            }
        }

        /// <summary>
        /// Sideways axis of the second report 3 quaternion; it is used for the heading when the
        /// rotation vector is steeper than 45 degrees.
        /// </summary>
        public Vector3 LastRichtungsVectorRotationLiegend
        {
            get { return _lastRichtungsVectorRotationLiegend; }
            private set
            {
                if (_lastRichtungsVectorRotationLiegend != value)
                {
                    _lastRichtungsVectorRotationLiegend = value;
                    OnPropertyChanged(nameof(LastRichtungsVectorRotationLiegend));
                }
            }
        }

        public uint SeriennummerSteuer
        {
            get { return _seriennummerSteuer; }
        }
        /// <summary>
        /// Report 2 assigns this only when the serial in bytes 42 to 45 differs; the setter stores
        /// the value without raising any event.
        /// </summary>
        public uint SeriennummerPower
        {
            get { return _seriennummerPower; }
            private set
            {
                _seriennummerPower = value;
            }
        }

        /// <summary>
        /// Raises change for both the raw value and GradMagnetSensorGrad, and forwards the new
        /// value to Peripherie when one is attached.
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
                    if (Peripherie != null)
                    {
                        Peripherie.SendGradMagnetSensorChanged(_gradMagnetSensor);
                    }
                }
            }
        }

        /// <summary>
        /// Converts tenths to degrees, so 1234 gives 123.4; a null heading gives 0, not NaN.
        /// </summary>
        public double GradMagnetSensorGrad
        {
            get
            {
                double result = 0;
                if (GradMagnetSensor.HasValue)
                {
                    result = (double)GradMagnetSensor.Value / 10;
                }
                return result;
            }
        }

        /// <summary>
        /// Forwards each real change to Peripherie when one is attached.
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
                    if (Peripherie != null)
                    {
                        Peripherie.SendeStatusMagnetSensorChanged(_statusMagnetSensor);
                    }
                }
            }
        }

        /// <summary>
        /// Creates axes numbered 0 to 12 in the order the Axes property yields them, then applies
        /// the default mapping; SetJoystickMappingPeripherie later replaces it when report 2 first
        /// shows control software ID 34.
        /// </summary>
        public JoystickEasyTab(IMakro makro)
            : base(makro)
        {
            _axisX = new Axis(0);
            _axisY = new Axis(1);
            _axisZ = new Axis(2);
            _axisA = new Axis(3);
            _axisB = new Axis(4);
            _axisC = new Axis(5);
            _axis_Links_Oben = new Axis(6);
            _axis_Links_Unten = new Axis(7);
            _axis_Rechts_Oben = new Axis(8);
            _axis_Rechts_Unten = new Axis(9);
            _drehRadLinks = new Axis(10);
            _drehRadRechts = new Axis(11);
            _joystickAnalogObenLinks = new Axis(12);

            SetMapping(GetDefaultMappingPeripherie(true));
        }

        /// <summary>
        /// Invokes SeriennummerPowerChanged only when a handler is attached.
        /// </summary>
        private void OnSeriennummerPowerChanged(uint seriennummer)
        {
            if (SeriennummerPowerChanged != null)
            {
                this.SeriennummerPowerChanged(seriennummer);
            }
        }

        public event Action<uint> SeriennummerPowerChanged;
        public event Action<int> BearbeitenDrehenY;
        public event Action<int> BearbeitenAusrichten;
        public event Action<int> BearbeitenZoom;
        public event Action<int, int> BearbeitenBewegen2D;
        public event Action<int> BearbeitenMultiScaleImageOpacity;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing on removal, so cached state such as _isInitialized, the product and
        /// revision IDs and the last laser characters is kept.
        /// </summary>
        protected override void DeviceRemovedHandler()
        {
        }

        /// <summary>
        /// Holds the list built by the latest report 2; each report replaces it with a new list.
        /// </summary>
        public IList<int> AxisValues { get; set; }

        /// <summary>
        /// Fills axisValues from report 2 and updates properties and events from report 3;
        /// buttonValues always stays empty, and a null report gives two empty lists.
        /// </summary>
        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<bool> buttonValues)
        {
            axisValues = new List<int>();
            buttonValues = new List<bool>();

            if (report != null)
            {
                var data = report.Data;

                if (report.ReportNr == 2)
                {
                    if (data.Length >= 4)
                    {
                        short potentiometerZoom = 0;
                        // Potentiometer at bytes 2 and 3 in BitConverter byte order.
                        potentiometerZoom = BitConverter.ToInt16(new byte[] { data[2], data[3] }, 0);

                        // Potti auf 0 wird zu 350 mir wird das zu leidig, deswegen: 
                        potentiometerZoom += 350;


                        // Abfragen obe rund unten bei Poti Zoom
                        if (potentiometerZoom <= 10)
                        {
                            // Example: a raw reading of -345 becomes 5 after the shift, which is
                            // at most 10, so the latch sets.
                            _isAusrichten = true;
                        }
                        else if (_isAusrichten)
                        {
                            // Hysteresis: after a low reading, a shifted 200 keeps the latch on,
                            // and only a return to the centre, 350 or more, clears it.
                            if (potentiometerZoom >= 350)
                                _isAusrichten = false;

                        }
                        // Example: a raw 340 gives 690 after the shift and sets the upper latch.
                        if (potentiometerZoom >= 680)
                        {
                            _isEntlasten = true;
                        }
                        else if (_isEntlasten)
                        {
                            // The upper latch clears only at the centre or below, 350 or less
                            // after the shift.
                            if (potentiometerZoom <= 350)
                                _isEntlasten = false;

                        }

                        short xMetall = 0;
                        //AnalogMax = 350  ,AnalogMin = - 350
                        const double JITTER_X = 50;
                        double wX = (350 - JITTER_X) / 100;
                        // First stick axis at bytes 0 and 1; it is dead-zoned by 50 but not
                        // divided, so its largest output is 300.
                        xMetall = BitConverter.ToInt16(new byte[] { data[0], data[1] }, 0);


                        // Jitter entfernen
                        if (xMetall < -JITTER_X)
                        {
                            // Shifts values past the dead zone toward zero so output starts at 0
                            // at the zone edge: -200 gives -150, and 120 gives 70.
                            xMetall = (short)(xMetall + JITTER_X);
                        }
                        else if (xMetall > JITTER_X)
                        {
                            xMetall = (short)(xMetall - JITTER_X);
                        }
                        else
                        {
                            // Readings from -50 to 50 become 0.
                            xMetall = 0;
                        }

                        if (_isAusrichten)// Wenn die Makros der Ausgerichten lauft, dursen wir XY nch außen nicht senden
                        {
                            // Adds 0 rather than skipping the entry, so the later entries keep
                            // their positions in the list.
                            axisValues.Add(0);
                        }
                        else
                        {
                            axisValues.Add(xMetall);
                        }

                        short xHolz = 0;
                        // Second stick axis at bytes 4 and 5, dead-zoned the same way as the first
                        // and not divided.
                        xHolz = BitConverter.ToInt16(new byte[] { data[4], data[5] }, 0);

                        // Jitter entfernen
                        const double JITTER_X_H = 50;
                        double wX_h = (350 - JITTER_X_H) / 100;

                        if (xHolz < -JITTER_X_H)
                        {
                            xHolz = (short)(xHolz + JITTER_X_H);
                        }
                        else if (xHolz > JITTER_X_H)
                        {
                            xHolz = (short)(xHolz - JITTER_X_H);
                        }
                        else
                        {
                            xHolz = 0;
                        }

                        if (_isAusrichten)// Wenn die Makros der Ausgerichten lauft, dursen wir XY nch außen nicht senden
                        {
                            axisValues.Add(0);
                        }
                        else
                        {
                            axisValues.Add(xHolz);
                        }

                        short yMetall = 0;
                        // Third stick axis at bytes 6 and 7; it is dead-zoned by 25 and then
                        // divided by 3.25 to span roughly ±100.
                        yMetall = BitConverter.ToInt16(new byte[] { data[6], data[7] }, 0);


                        // Jitter entfernen

                        if (_isAusrichten)// Wenn die Makros der Ausgerichten lauft, dursen wir XY nch außen nicht senden
                        {
                            axisValues.Add(0);
                        }
                        else
                        {
                            const double JITTER_Y = 25;
                            double wY = (350 - JITTER_Y) / 100;

                            if (yMetall < -JITTER_Y)
                            {
                                yMetall = (short)(yMetall + JITTER_Y);
                            }
                            else if (yMetall > JITTER_Y)
                            {
                                yMetall = (short)(yMetall - JITTER_Y);
                            }
                            else
                            {
                                yMetall = 0;
                            }

                            // Example: 350 minus 25 gives 325, and 325 / 3.25 gives 100; 100 gives
                            // 75 and then 23, with the cast cutting toward zero.
                            yMetall = (short)((double)yMetall / wY);

                            axisValues.Add(yMetall);
                        }



                        short yHolz = 0;
                        // Fourth stick axis at bytes 8 and 9, with a 150 dead zone that zeroes
                        // small values but does not shift larger ones.
                        yHolz = BitConverter.ToInt16(new byte[] { data[8], data[9] }, 0);


                        if (_isAusrichten)// Wenn die Makros der Ausgerichten lauft, dursen wir XY nch außen nicht senden
                        {
                            axisValues.Add(0);
                        }
                        else
                        {
                            // Jitter entfernen
                            const double JITTER_Y_H = 150;
                            double wY_h = (350 - JITTER_Y_H) / 100;
                            if (Math.Abs(yHolz) < JITTER_Y_H)
                            {
                                yHolz = 0;
                            }

                            // Divides by 2.0: 149 gives 0, 150 gives 75, 200 gives 100, and a full
                            // 350 gives 175.
                            yHolz = (short)((double)yHolz / wY_h);

                            axisValues.Add(yHolz);
                        }

                        short zHolz = 0;
                        // Fifth stick axis at bytes 10 and 11; it is dead-zoned by 25 and divided
                        // by 3.25, so 350 maps to 100.
                        zHolz = BitConverter.ToInt16(new byte[] { data[10], data[11] }, 0);

                        if (_isAusrichten)// Wenn die Makros der Ausgerichten lauft, dursen wir XY nch außen nicht senden
                        {
                            axisValues.Add(0);
                        }
                        else
                        {
                            // Jitter entfernen
                            const double JITTER_Z_H = 25;
                            double wZ_h = (350 - JITTER_Z_H) / 100;
                            if (zHolz < -JITTER_Z_H)
                            {
                                zHolz = (short)(zHolz + JITTER_Z_H);
                            }
                            else if (zHolz > JITTER_Z_H)
                            {
                                zHolz = (short)(zHolz - JITTER_Z_H);
                            }
                            else
                            {
                                zHolz = 0;
                            }

                            zHolz = (short)((double)zHolz / wZ_h);

                            // The next entry, added right after this, is the shifted potentiometer
                            // value from 0 to 700, passed on unscaled and also while a latch is
                            // set.
                            axisValues.Add(zHolz);
                        }

                        // Zoom
                        axisValues.Add((int)potentiometerZoom);

                        // Alle Taster sind Sbyte
                        int taster1;
                        // Byte 12 holds four button pairs, and each pair fills one entry: the
                        // lower bit's weight if pressed, else the upper bit's weight, else 0.
                        // Example: 0b0000_0011 gives 1 for the first pair, because the lower bit
                        // wins; 0b0000_0010 gives 2.
                        if ((data[12] & 0b_0000_0001) == 1)
                        {
                            taster1 = (sbyte)data[12] & 0b_0000_0001;
                            axisValues.Add(taster1);
                        }
                        else if ((data[12] & 0b_0000_0010) == 2)
                        {
                            var taster2 = (sbyte)data[12] & 0b_0000_0010;
                            axisValues.Add(taster2);
                        }
                        else
                        {
                            axisValues.Add(0);
                        }

                        // Second pair, bits 2 and 3, giving 4, 8 or 0.
                        if ((data[12] & 0b_0000_0100) == 4)
                        {
                            var taster3 = (sbyte)data[12] & 0b_0000_0100;
                            axisValues.Add(taster3);
                        }
                        else if ((data[12] & 0b_0000_1000) == 8)
                        {
                            var taster4 = (sbyte)data[12] & 0b_0000_1000;
                            axisValues.Add(taster4);
                        }
                        else
                        {
                            axisValues.Add(0);
                        }

                        // Third pair, bits 4 and 5, giving 16, 32 or 0.
                        if ((data[12] & 0b_0001_0000) == 16)
                        {
                            var taster5 = (sbyte)data[12] & 0b_0001_0000;
                            axisValues.Add(taster5);
                        }
                        else if ((data[12] & 0b_0010_0000) == 32)
                        {
                            var taster6 = (sbyte)data[12] & 0b_0010_0000;
                            axisValues.Add(taster6);
                        }
                        else
                        {
                            axisValues.Add(0);
                        }

                        // Taster 7 Manuel Unten Rechts
                        int tasterUntenRechtsMinus = 0;
                        // Fourth pair, bits 6 and 7, giving 64, 128 or 0; when bit 6 is set,
                        // tasterUntenRechtsMinus stays 0.
                        if ((data[12] & 0b_0100_0000) == 64)
                        {
                            var taster7 = (sbyte)data[12] & 0b_0100_0000;
                            axisValues.Add(taster7);
                        }
                        else if ((data[12] & 0b_1000_0000) == 128)
                        {
                            // The sbyte cast sign-extends 0x80 to -128, and masking with 128 gives
                            // back a positive 128.
                            tasterUntenRechtsMinus = (sbyte)data[12] & 0b_1000_0000;
                            axisValues.Add(tasterUntenRechtsMinus);
                        }
                        else
                        {
                            axisValues.Add(0);
                        }
                        // Ends up as 128 only when bit 7 is pressed and bit 6 is not; otherwise it
                        // is 0.
                        _last_taster_Unten_Rechts_Minus = tasterUntenRechtsMinus;

                        // Akku
                        ushort strom = 0;
                        // Battery block: bytes 13 to 22 are decoded and passed on together to
                        // Peripherie.
                        strom = BitConverter.ToUInt16(new byte[] { data[13], data[14] }, 0);

                        short breite = 0;
                        breite = BitConverter.ToInt16(new byte[] { data[15], data[16] }, 0);

                        ushort dickeroben = 0;
                        dickeroben = BitConverter.ToUInt16(new byte[] { data[17], data[18] }, 0);

                        ushort dickeunten = 0;
                        dickeunten = BitConverter.ToUInt16(new byte[] { data[19], data[20] }, 0);

                        // The sbyte casts turn bytes above 127 into negative values.
                        var akkuVerbraucher = (sbyte)data[21];
                        var akkuTablet = (sbyte)data[22];

                        if (Peripherie != null)
                        {
                            // Creates the battery object only once, the first time a report 2
                            // arrives with Peripherie attached, and switches Peripherie over to it
                            // at that moment.
                            if (Peripherie.AkkuRenveno == null)
                            {
                                Peripherie.AkkuRenveno = new AkkuRenveno();
                                Peripherie.SetAkkuChangedToProfi4();
                            }

                            Peripherie.SetAkkuValuesChanged(strom, breite, dickeroben, dickeunten, akkuVerbraucher, akkuTablet);
                        }

                        if (_produktIDProfi4 == -1)
                        {
                            ushort produktID = 0;
                            // Product ID from bytes 23 and 24, stored only while the cached value
                            // is still -1.
                            produktID = BitConverter.ToUInt16(new byte[] { data[23], data[24] }, 0);
                            _produktIDProfi4 = produktID;
                        }

                        if (_revisionID == -1)
                        {
                            _revisionID = data[25];
                        }

                        // The control board block, bytes 26 to 35, is decoded on every report;
                        // only the serial is kept directly, and the rest goes into the board entry
                        // further down.
                        byte softwareIDSteuer = data[26];
                        ushort softwareRevisionSteuer = new ushort();
                        softwareRevisionSteuer = BitConverter.ToUInt16(new byte[] { data[27], data[28] }, 0);
                        byte platinenIDSteuer = data[29];
                        ushort platinenRevisionSteuer = new ushort();
                        platinenRevisionSteuer = BitConverter.ToUInt16(new byte[] { data[30], data[31] }, 0);
                        _seriennummerSteuer = BitConverter.ToUInt32(new byte[] { data[32], data[33], data[34], data[35] }, 0);

                        // The power board block, bytes 36 to 45, has the same layout as the
                        // control board block.
                        byte softwareIDPower = data[36];
                        ushort softwareRevisionPower = new ushort();
                        softwareRevisionPower = BitConverter.ToUInt16(new byte[] { data[37], data[38] }, 0);
                        byte platinenIDPower = data[39]; //0=SD-Renveno, 1=RoverHD, 2=RoverSD, 3=CamFlexHd, 4=CamFlex
                        ushort platinenRevisionPower = new ushort();
                        platinenRevisionPower = BitConverter.ToUInt16(new byte[] { data[40], data[41] }, 0);
                        // Assigns only on a difference and then raises SeriennummerPowerChanged.
                        if (BitConverter.ToUInt32(new byte[] { data[42], data[43], data[44], data[45] }, 0) != SeriennummerPower)
                        {
                            SeriennummerPower = BitConverter.ToUInt32(new byte[] { data[42], data[43], data[44], data[45] }, 0);
                            OnSeriennummerPowerChanged(SeriennummerPower);
                        }

                        sbyte taster2Oben = 0;
                        sbyte taster2Unten = 0;

                        // Longer reports add the two rocker values at bytes 46 and 47 as the 11th
                        // and 12th entries and a compass word at bytes 48 and 49.
                        if (data.Length > 46)
                        {
                            taster2Oben = (sbyte)data[46];
                            axisValues.Add(taster2Oben);
                            taster2Unten = (sbyte)data[47];
                            axisValues.Add(taster2Unten);

                            var signedGradMagnetSensor = BitConverter.ToUInt16(new byte[] { data[48], data[49] }, 0);
                            if (!LaserVorhanden)
                            {
                                // The low 13 bits give the heading in tenths of a degree, and the
                                // status comes from bits 14 and 15. Example: 0xC0FA gives heading
                                // 250 (25.0 degrees) and status 3.
                                var gradMagnetSensor = signedGradMagnetSensor & 0b0001_1111_1111_1111;
                                var gradStatusMagnetSensor = (signedGradMagnetSensor & 0b_1110_0000_0000_0000) >> 14;

                                GradMagnetSensor = gradMagnetSensor;
                                StatusMagnetSensor = gradStatusMagnetSensor;
                            }
                        }
                        if (data.Length > 50)
                        {
                            // Byte 50 becomes the 13th entry: readings from -15 to 15 become 0,
                            // and others pass through unchanged, so -20 stays -20.
                            var reserveDrehen = (sbyte)data[50];
                            if (Math.Abs((int)reserveDrehen) < 16)
                            {
                                axisValues.Add(0);
                            }
                            else
                            {
                                axisValues.Add(reserveDrehen);
                            }
                        }
                        if (data.Length > 51)
                        {
                            // Splits byte 51 into four 2-bit codes. Example: 0b11_10_01_00 gives
                            // magnet 0, acceleration 1, gyroscope 2 and system 3.
                            var signedGradStatus = data[51];
                            StatusMagnet = signedGradStatus & 0b0000_0011;
                            StatusAcceleration = (signedGradStatus >> 2) & 0b0000_0011;
                            StatusGyroskop = (signedGradStatus >> 4) & 0b0000_0011;
                            StatusSystem = (signedGradStatus >> 6) & 0b0000_0011;
                        }
                        // Orientation quaternion as four int16 values, W, X, Y, Z, from bytes 51
                        // to 58; normalizing first means the raw scale does not matter.
                        if (data.Length >= 59)
                        {
                            var quatW = new byte[] { data[51], data[52] };
                            var quatX = new byte[] { data[53], data[54] };
                            var quatY = new byte[] { data[55], data[56] };
                            var quatZ = new byte[] { data[57], data[58] };

                            float w = BitConverter.ToInt16(quatW, 0);
                            float x = BitConverter.ToInt16(quatX, 0);
                            float y = BitConverter.ToInt16(quatY, 0);
                            float z = BitConverter.ToInt16(quatZ, 0);

                            var rotationMatrix = Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(x, y, z, w)));


                            // Rotates the forward vector (0, 0, -1) by the sensor orientation.
                            var richtungsVector = Vector3.Transform(new Vector3(0, 0, -1), rotationMatrix);

                            // Reorders the axes so the vector matches the convention report 3
                            // uses: (x, y, z) becomes (-y, z, -x).
                            var fixedRichtungsVector = new Vector3(-richtungsVector.Y, richtungsVector.Z, -richtungsVector.X);
                            _lastRichtungsVector = fixedRichtungsVector;
                        }


                        // The same list object is returned through the out parameter and stored
                        // here.
                        AxisValues = axisValues;

                        if (!_isInitialized)
                        {
                            // One-time start-up: the two setters below send nothing themselves, so
                            // the explicit write is what delivers charging and 48 V on to the
                            // device.
                            _isInitialized = true;
                            TabletLaden = true;
                            Strom48V = true;

                            WriteUSBReport();
                        }


                        if (Peripherie != null)
                        {
                            // Creates the shared board list when no other code has created it yet.
                            if (Peripherie.PlatinenSoftwareNummern == null)
                            {
                                Peripherie.PlatinenSoftwareNummern = new List<PlatinenSoftwareNummer>();
                            }

                            // alte Daten entfernen
                            if (_platinenSoftwareNummerSteuer == null)
                            {
                                _platinenSoftwareNummerSteuer = new PlatinenSoftwareNummer();
                            }
                            else
                            {
                                // Removes this instance's entry from the previous report before
                                // updating it and adding it back, so the list holds at most one
                                // entry per board from this controller.
                                Peripherie.PlatinenSoftwareNummern.Remove(_platinenSoftwareNummerSteuer);
                            }

                            // Change detection Software-ID
                            if (_platinenSoftwareNummerSteuer.SoftwareID != softwareIDSteuer)
                            {
                                // Reacts only to a change of software ID, not to every report, so
                                // the mapping switch below runs once per change.
                                _platinenSoftwareNummerSteuer.SoftwareID = softwareIDSteuer;

                                // Switches to the peripheral-dependent mapping, with autoTempomat
                                // false, when control software ID 34 appears.
                                if (softwareIDSteuer == 34)
                                {
                                    // u.a. wg X-Achse im Upside-Down-Tower
                                    SetJoystickMappingPeripherie(false);
                                }
                            }

                            _platinenSoftwareNummerSteuer.SoftwareRevision = softwareRevisionSteuer;
                            _platinenSoftwareNummerSteuer.PlatinenID = platinenIDSteuer;
                            _platinenSoftwareNummerSteuer.PlatinenRevision = platinenRevisionSteuer;
                            // Re-adding puts the entry at the end of the shared list on every
                            // report.
                            Peripherie.PlatinenSoftwareNummern.Add(_platinenSoftwareNummerSteuer);

                            if (_platinenSoftwareNummerPower == null)
                            {
                                _platinenSoftwareNummerPower = new PlatinenSoftwareNummer();
                            }
                            else
                            {
                                // alte Daten entfernen
                                Peripherie.PlatinenSoftwareNummern.Remove(_platinenSoftwareNummerPower);
                            }
                            _platinenSoftwareNummerPower.SoftwareID = softwareIDPower;
                            _platinenSoftwareNummerPower.SoftwareRevision = softwareRevisionPower;
                            _platinenSoftwareNummerPower.PlatinenID = platinenIDPower;
                            _platinenSoftwareNummerPower.PlatinenRevision = platinenRevisionPower;
                            Peripherie.PlatinenSoftwareNummern.Add(_platinenSoftwareNummerPower);

                        }

                        // Move - Klick
                        potentiometerZoom = BitConverter.ToInt16(new byte[] { data[2], data[3] }, 0);

                        // Event pass: the raw potentiometer is read again without the 350 shift
                        // and without the latches, dead-zoned by 25 and divided by 3.25. Example:
                        // raw 350 gives 100, and raw -100 gives -23.
                        const double JITTER_BEW_Y = 25;
                        if (potentiometerZoom < -JITTER_BEW_Y)
                        {
                            potentiometerZoom = (short)(potentiometerZoom + JITTER_BEW_Y);
                        }
                        else if (potentiometerZoom > JITTER_BEW_Y)
                        {
                            potentiometerZoom = (short)(potentiometerZoom - JITTER_BEW_Y);
                        }
                        else
                        {
                            potentiometerZoom = 0;
                        }

                        double wY_BEW = (350 - JITTER_BEW_Y) / 100;
                        potentiometerZoom = (short)((double)potentiometerZoom / wY_BEW);


                        // Move - Klick
                        xMetall = BitConverter.ToInt16(new byte[] { data[0], data[1] }, 0);

                        // First stick axis again for the move event: dead-zoned by 25 and not
                        // divided, so 350 gives 325.
                        if (xMetall < -JITTER_BEW_Y)
                        {
                            xMetall = (short)(xMetall + JITTER_BEW_Y);
                        }
                        else if (xMetall > JITTER_BEW_Y)
                        {
                            xMetall = (short)(xMetall - JITTER_BEW_Y);
                        }
                        else
                        {
                            xMetall = 0;
                        }



                        // Zoom - Klick
                        xHolz = BitConverter.ToInt16(new byte[] { data[4], data[5] }, 0);

                        // Second stick axis again, dead-zoned by 25 and divided by 3.25, so 350
                        // gives 100.
                        const double JITTER_Z = 25;
                        if (xHolz < -JITTER_Z)
                        {
                            xHolz = (short)(xHolz + JITTER_Z);
                        }
                        else if (xHolz > JITTER_Z)
                        {
                            xHolz = (short)(xHolz - JITTER_Z);
                        }
                        else
                        {
                            xHolz = 0;
                        }


                        double wZ = (350 - JITTER_Z) / 100;
                        xHolz = (short)((double)xHolz / wZ);


                        // Zoomen Fernbedienung links rechts  Link : +- 1,  Rechts: +-2
                        yHolz = BitConverter.ToInt16(new byte[] { data[8], data[9] }, 0);

                        // Jitter entfernen
                        const double JITTER_Z_FERN = 25;
                        // Fourth stick axis again, with a 25 dead zone that does not shift and a
                        // division by 3.25, so 350 gives 107.
                        double wZ_fern = (350 - JITTER_Z_FERN) / 100;
                        if (Math.Abs(yHolz) < JITTER_Z_FERN)
                        {
                            yHolz = 0;
                        }

                        yHolz = (short)((double)yHolz / wZ_fern);


                        // The events below fire on every report while a value is non-zero, not
                        // only when it changes, so handlers must expect repeated calls.
                        if (yHolz != 0)
                        {
                            var handler = BearbeitenDrehenY;
                            if (handler != null)
                            {
                                int newValue = (int)yHolz;
                                handler(newValue);
                            }
                        }
                        // Rocker values are 0 when the report is 46 bytes or shorter, so no rocker
                        // event fires then.
                        if (taster2Oben != 0)
                        {
                            // BearbeitenZoom can fire twice in one report: once for the rocker and
                            // once for the potentiometer below.
                            var handler = BearbeitenZoom;
                            if (handler != null)
                            {
                                int newValue = taster2Oben;
                                handler(newValue);
                            }
                        }
                        if (taster2Unten != 0)
                        {
                            var handler = BearbeitenMultiScaleImageOpacity;
                            if (handler != null)
                            {
                                int newValue = taster2Unten;
                                handler(newValue);
                            }
                        }


                        // zweiter Reporttyp beim Picolinoprofi fährt Fahrwagen
                        if (xMetall != 0 || xHolz != 0)
                        {
                            // Sends the unscaled first axis as X and the scaled second axis as Y.
                            var handler = BearbeitenBewegen2D;
                            if (handler != null)
                            {
                                int newValueX = (int)xMetall;
                                int newValueY = (int)xHolz;

                                handler(newValueX, newValueY);
                            }
                        }

                        // ZoomMixed
                        if (potentiometerZoom != 0)
                        {
                            var handler = BearbeitenZoom;
                            if (handler != null)
                            {
                                int newValue = (int)potentiometerZoom;
                                handler(newValue);
                            }
                        }
                    }
                }

                // Report 3 = Kompass & Laser
                else if (report.ReportNr == 3)
                {
                    // Any exception in the report 3 decoding, such as an index past the end of a
                    // report shorter than 23 bytes, is caught and stored in LastError instead of
                    // being thrown.
                    try
                    {
                        LaserVorhanden = true;

                        var quat1XBytes = new byte[] { data[0], data[1] };
                        var quat1YBytes = new byte[] { data[2], data[3] };
                        var quat1ZBytes = new byte[] { data[4], data[5] };



                        // First quaternion: bytes 6 and 7 are the real part, and the others follow
                        // from byte 0; the 2^-14 scale maps 16384 to 1.0, although normalizing
                        // later makes the scale irrelevant.
                        float quat1W = BitConverter.ToInt16(new byte[] { data[6], data[7] }, 0) * (float)Math.Pow(2, -14);
                        float quat1X = BitConverter.ToInt16(quat1XBytes, 0) * (float)Math.Pow(2, -14);
                        float quat1Y = BitConverter.ToInt16(quat1YBytes, 0) * (float)Math.Pow(2, -14);
                        float quat1Z = BitConverter.ToInt16(quat1ZBytes, 0) * (float)Math.Pow(2, -14);

                        var quat2XBytes = new byte[] { data[8], data[9] };
                        var quat2YBytes = new byte[] { data[10], data[11] };
                        var quat2ZBytes = new byte[] { data[12], data[13] };
                        var quat2WBytes = new byte[] { data[14], data[15] };

                        // Second quaternion at bytes 8 to 15 with a 2^-12 scale, where 4096 maps
                        // to 1.0; it is also normalized before use.
                        float quat2X = BitConverter.ToInt16(quat2XBytes, 0) * (float)Math.Pow(2, -12);
                        float quat2Y = BitConverter.ToInt16(quat2YBytes, 0) * (float)Math.Pow(2, -12);
                        float quat2Z = BitConverter.ToInt16(quat2ZBytes, 0) * (float)Math.Pow(2, -12);
                        float quat2W = BitConverter.ToInt16(quat2WBytes, 0) * (float)Math.Pow(2, -12);


                        // Six laser bytes taken as characters, from the lowest digit at byte 16 to
                        // the highest at byte 21.
                        var laserByteMM = (char)data[16];
                        var laserByteCM = (char)data[17];
                        var laserByteDM = (char)data[18];
                        var laserByteM = (char)data[19];
                        var laserByteZ_m = (char)data[20];
                        var laserByteH_m = (char)data[21];

                        byte akkuStand = data[22];
                        // Battery level comes from byte 22 of this report.
                        Akkufüllstand = akkuStand;

                        // Neigung Carte nach hinten
                        var carteOrientationVertical =
                            Matrix4x4.CreateFromAxisAngle(new Vector3(0, 0, 1), (float)(Math.PI / 2.0)) *
                            Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(quat2X, -quat2Y, -quat2Z, quat2W))) *
                            Matrix4x4.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)(Math.PI / 1.0)) *
                            Matrix4x4.CreateFromAxisAngle(new Vector3(1, 0, 0), -(float)(Math.PI / 2.0));

                        // System.Numerics multiplies row vectors, so the chain applies its factors
                        // from left to right: 90 degrees about Z, then the quaternion with Y and Z
                        // negated, then 180 degrees about Y, then -90 degrees about X; the forward
                        // vector gives the vertical tilt direction.
                        var richtungsVectorVertical = Vector3.Transform(new Vector3(0, 0, -1), carteOrientationVertical).AsNormalized();


                        // Neigung Carte nach links-rechts
                        var richtungsVectorLeftRight = Vector3.Transform(new Vector3(0, -1, 0), carteOrientationVertical).AsNormalized();

                        // Builds the same chain with the first quaternion to get the main pointing
                        // direction.
                        var rotationMatrix = Matrix4x4.CreateFromAxisAngle(new Vector3(0, 0, 1), (float)(Math.PI / 2.0)) *
                                            Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(quat1X, -quat1Y, -quat1Z, quat1W))) *
                                            Matrix4x4.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)(Math.PI / 1.0)) *
                                            Matrix4x4.CreateFromAxisAngle(new Vector3(1, 0, 0), -(float)(Math.PI / 2.0));

                        var richtungsVector = Vector3.Transform(new Vector3(0, 0, -1), rotationMatrix).AsNormalized();

                        // Negates X and Z, a 180-degree turn about Y, to match the direction
                        // convention of LastRichtungsVector.
                        var fixedRichtungsVector = new Vector3(-richtungsVector.X, richtungsVector.Y, -richtungsVector.Z);

                        LastRichtungsVector = fixedRichtungsVector;
                        LastRichtungsVectorRotation = new Vector3(-richtungsVectorVertical.X, richtungsVectorVertical.Y, -richtungsVectorVertical.Z);
                        LastRichtungsVectorRotationLiegend = new Vector3(-richtungsVectorLeftRight.X, richtungsVectorLeftRight.Y, -richtungsVectorLeftRight.Z);



                        // Carte winkel funktioniert 
                        var winkel = Math.Atan2(fixedRichtungsVector.Z, fixedRichtungsVector.X) / Math.PI * 180 + 90;

                        // Example: the vector (1, 0, 0) gives Atan2 0, plus 90, so Richtung2D is
                        // -90; the vector (0, 0, -1) gives -90 plus 90, so 0.
                        Richtung2D = -winkel;// Horizontale Ebene hinten prüfen

                        var vector3 = fixedRichtungsVector;
                        var angle = Vector3.Normalize(vector3);

                        double grad = 0.0;
                        var angleNormalizedY = angle.Y;
                        // A zero vector normalizes to NaN, and the pitch is then left unchanged.
                        if (!float.IsNaN(angleNormalizedY))
                        {
                            var v = Math.Asin(angleNormalizedY);

                            grad = v / Math.PI * 180;


                            Steigung = grad;
                        }

                        var vector32 = LastRichtungsVectorRotation;
                        var angle2 = Vector3.Normalize(vector32);

                        // Tilt of the rotation vector in degrees, or 0 when it is NaN, so a NaN
                        // keeps the upright branch.
                        double gradHorizontalRotation = 0.0;
                        var angle2NormalizedY = angle2.Y;
                        if (!float.IsNaN(angle2NormalizedY))
                        {
                            var v2 = Math.Asin(angle2NormalizedY);
                            gradHorizontalRotation = v2 / Math.PI * 180;
                        }

                        // Above 45 degrees the rotation vector is too steep for a stable heading,
                        // so the sideways vector is used instead. Example: a sideways vector of
                        // (-1, 0, 0) gives 180 minus 180, so 0.
                        if (Math.Abs(gradHorizontalRotation) > 45)
                        {
                            var winkelRotation = Math.Atan2(LastRichtungsVectorRotationLiegend.Z, LastRichtungsVectorRotationLiegend.X) / Math.PI * 180 - 180;
                            Richtung2DRotation = -winkelRotation;// Horizontale Ebene hinten prüfen

                            DistanceMeasurementRichtungsVectorChanged?.Invoke(LastRichtungsVector, LastRichtungsVectorRotation);
                        }
                        else
                        {
                            var winkelRotation = Math.Atan2(LastRichtungsVectorRotation.Z, LastRichtungsVectorRotation.X) / Math.PI * 180 + 90;
                            Richtung2DRotation = -winkelRotation;// Horizontale Ebene hinten prüfen
                            DistanceMeasurementRichtungsVectorChanged?.Invoke(LastRichtungsVector, LastRichtungsVectorRotation);
                        }

                        // Tenths of a degree, cut toward zero, so 12.34 gives 123; the setter also
                        // forwards the value to Peripherie.
                        GradMagnetSensor = (int)(Richtung2DRotation * 10);


                        // Fernbedienung Reedkontakt
                        if (_lastLaserMM != laserByteMM
                            || _lastLaserCM != laserByteCM
                            || _lastLaserDM != laserByteDM
                            || _lastLaserM != laserByteM
                            || _lastLaserZ_m != laserByteZ_m
                            || _lastLaserH_m != laserByteH_m
                            )
                        {
                            // Laser Fingers
                            _lastLaserMM = laserByteMM;
                            // Stores the new characters, including an all-zero frame, so a reading
                            // after a zero frame fires again even when it equals the one before.
                            _lastLaserCM = laserByteCM;
                            _lastLaserDM = laserByteDM;
                            _lastLaserM = laserByteM;
                            _lastLaserZ_m = laserByteZ_m;
                            _lastLaserH_m = laserByteH_m;

                            // A frame of six NUL characters means no reading and raises nothing.
                            if (laserByteMM != 0
                            || laserByteCM != 0
                            || laserByteDM != 0
                            || laserByteM != 0
                            || laserByteZ_m != 0
                            || laserByteH_m != 0)
                            {
                                // Joins the characters from highest to lowest with a fixed point
                                // after the third. Example: '0','1','2','3','4','5' give
                                // "012.345", which parses to 12.345.
                                var resultHexRow = $"{laserByteH_m}{ laserByteZ_m}{ laserByteM}{"."}{ laserByteDM}{ laserByteCM}{laserByteMM}";
                                float floatResult = 0;

                                // The bytes are used as characters, so only digit characters
                                // parse; InvariantCulture makes '.' the decimal point on any
                                // system.
                                if (float.TryParse(resultHexRow,
                                        NumberStyles.Any,
                                        CultureInfo.InvariantCulture,
                                        out floatResult))
                                {
                                    DistanceMeasurement?.Invoke(floatResult);
                                }
                                else
                                {
                                    DistanceMeasurementError?.Invoke($"Float Parse Error: {resultHexRow}");
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Stores the full exception text and leaves the values already set earlier
                        // in this report as they are.
                        LastError = exc.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Sends a separate 13-byte report 2 with bits 0 and 1 always set and bit 2 set from
        /// kalibrieren, so true gives register 7 and false gives 3; bits 4 to 6 are 0 here, unlike
        /// in GetMessage.
        /// </summary>
        public void KalibriereJoystick(bool kalibrieren)
        {
            byte[] buttonRegister = new byte[1];
            BitArray bits = new BitArray(buttonRegister);
            bits.Set(0, true); // bit0 low active : axisX ist 16-bit signed
            bits.Set(1, true); // bit1 low active : axisY ist 16-bit signed
            bits.Set(2, kalibrieren);
            bits.Set(3, false); // bit3 low active : 12-16V
            bits.CopyTo(buttonRegister, 0);

            int axisRegister = 0;

            byte[] axisX = null;
            axisX = BitConverter.GetBytes((short)0);

            byte[] message = new byte[13];
            message[0] = 2;
            message[1] = buttonRegister[0];
            message[2] = (byte)axisRegister;
            message[3] = axisX[0];
            message[4] = axisX[1];

            WriteUSBReport(message);
        }
        /// <summary>
        /// Does nothing while no HID device is open.
        /// </summary>
        public void WriteUSBReport(byte[] bytesToSend)
        {
            if (HidDevice != null)
                HidDevice.Write(bytesToSend);
        }

        /// <summary>
        /// Rebuilds the full output report from the current switch properties on every call.
        /// </summary>
        public void WriteUSBReport()
        {
            if (HidDevice != null)
            {
                HidDevice.Write(GetMessage());
            }
        }

        /// <summary>
        /// Packs the switches into byte 1, with bit 0 as the lowest bit. Example: charging, 48 V
        /// and LED on give 0b0001_0011, which is 19, and the report is 2, 19 followed by eleven
        /// zero bytes.
        /// </summary>
        private byte[] GetMessage()
        {
            byte[] buttonRegister = new byte[1];
            BitArray bits = new BitArray(buttonRegister);
            bits.Set(0, TabletLaden); // Tablet Laden
            bits.Set(1, Strom48V); // Strom 48 V 
            bits.Set(2, false); // bit2 AUS-Schalter POweMini0
            bits.Set(3, false); // Heizung
            bits.Set(4, LedZusatzbeleuchtung); // LED-Zusatzbeleuchtung Profi4
            bits.Set(5, LaserModulAn); // LaserModul an/aus
            bits.Set(6, LaserMessung); // LaserMessung durchfuheren an/aus
            bits.CopyTo(buttonRegister, 0);
            // Clears the one-shot measurement request right after it has been encoded.
            _laserMessung = false;

            int axisRegister = 0;

            byte[] axisX = null;
            axisX = BitConverter.GetBytes((short)0);

            return new byte[] { 2, buttonRegister[0], (byte)axisRegister, axisX[0], axisX[1], 0, 0, 0, 0, 0, 0, 0, 0 };
        }



        /// <summary>
        /// Decodes a bit mask into carriage values: bit 2 is left, bit 3 is right, bit 0 is forward
        /// and bit 1 is backward. Example: 5 gives x -100 and y 100; 15 gives x 0 and y -100,
        /// because left and right cancel and backward is checked last. tempomat always comes back
        /// false.
        /// </summary>
        private void ParseFahrwagen(byte arg, out int x, out int y, out bool tempomat, out bool buttonLinks, out bool buttonRechts)
        {
            x = 0;
            y = 0;
            buttonLinks = false;
            buttonRechts = false;
            tempomat = false;
            Richtung richtung = Richtung.KEINE;
            Geschwindigkeit geschwindigkeit = Geschwindigkeit.STOP;

            // Bit 2 = Links
            if ((arg & 4) == 4)
            {
                richtung = Richtung.LINKS;
                buttonLinks = true;
            }
            // Bit 3 = Rechts
            if ((arg & 8) == 8)
            {
                // Both buttons together cancel the direction, but both button flags still report
                // true.
                richtung = richtung == Richtung.LINKS ? Richtung.KEINE : Richtung.RECHTS;
                buttonRechts = true;
            }

            // Bit 0 + Bit 1 = Gas
            if ((arg & 1) == 1) // 1
            {
                geschwindigkeit = Geschwindigkeit.VORWÄRTS_SCHNELL;
            }
            if ((arg & 2) == 2) // 2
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
        /// Pairs axis indices with command IDs; the indices match the positions of the report 2
        /// axis list.
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            return new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(4, new InputCommandZalvoDorMoveX().CommandId),
                    new AxisMapping(2, new InputCommandZalvoDorMoveY().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),
                                            new AxisMapping(3, new InputCommandZalvoDorMoveResize().CommandId),
                                            new AxisMapping(6, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),

                                            new AxisMapping(8, new InputCommandVorschubEinheit().CommandId),
                                            new AxisMapping(9, new InputCommandTabletFotoButton().CommandId),

                }
            };
        }
        // Switch, ob Tempomat aus (für Fahrwagen Picolino Profi 4)
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
        {
            // Default mapping: 4 and 2 move the camera, 5 runs the alignment macro, 3 focuses, 6
            // to 8 drive the feed unit, 9 takes a tablet photo, 10 zooms, 11 sets light and 12
            // feeds steplessly.
            var result = new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(4, new InputCommandPeripherieCameraMoveXExponential().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraMoveYExponential().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCameraMakroAusrichten().CommandId),


                      new AxisMapping(3, new InputCommandPeripherieCameraFocusProfi4().CommandId),

                    new AxisMapping(6, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(7, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(8, new InputCommandVorschubEinheit().CommandId),



                    new AxisMapping(9, new InputCommandTabletFotoButton().CommandId),
                    new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId),
                    new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),

                    new AxisMapping(12, new InputCommandVorschubEinheitStufenlos().CommandId),


                }
            };

            return result;
        }

        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
        {
            // Same as the default mapping except index 5, which toggles hold mode, and index 3,
            // which uses the plain focus command.
            var result = new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(4, new InputCommandPeripherieCameraMoveXExponential().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraMoveYExponential().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),


                    new AxisMapping(3, new InputCommandPeripherieCameraFocus().CommandId),

                    new AxisMapping(6, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(7, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(8, new InputCommandVorschubEinheit().CommandId),



                    new AxisMapping(9, new InputCommandTabletFotoButton().CommandId),
                    new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId),
                    new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                    
                    new AxisMapping(12, new InputCommandVorschubEinheitStufenlos().CommandId),


                }
            };

            return result;
        }

        /// <summary>
        /// == SD-Rover
        /// </summary>
        /// <param name="autoTempomat">Normal false</param>
        /// <returns></returns>
        public virtual JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
        {
            // Carriage mapping: indices 7 and 6 drive the carriage, 8 uses the alternative light
            // command, and 12 always uses the auto-cruise carriage command.
            var result = new JoystickMapping();

            result.AxisMappings.Add(new AxisMapping(4, new InputCommandPeripherieCameraMoveX().CommandId));
            result.AxisMappings.Add(new AxisMapping(2, new InputCommandPeripherieCameraMoveY().CommandId));
            result.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraAusrichten().CommandId));
            result.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieCameraFocusProfi4().CommandId));
            result.AxisMappings.Add(new AxisMapping(8, new InputCommandPeripherieCameraLichtRelativProfi4Alt().CommandId));

            result.AxisMappings.Add(new AxisMapping(7, new InputCommandPeripherieRoverMoveXProfi4().CommandId));
            // autoTempomat chooses only the command for index 6.
            if (autoTempomat)
            {
                result.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveYProfi4AutoTempomat().CommandId));
            }
            else
            {
                result.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveYProfi4().CommandId));
            }



            result.AxisMappings.Add(new AxisMapping(9, new InputCommandTabletFotoButton().CommandId));
            result.AxisMappings.Add(new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId));
            result.AxisMappings.Add(new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId));
            result.AxisMappings.Add(new AxisMapping(12, new InputCommandPeripherieRoverMoveYAutoTempomat().CommandId));

            return result;
        }

        /// <summary>
        /// Definiert welches Mapping gewählt wird. Änderung ggfs durch Kompatiblitätsabfrage 
        /// wird als erster Controller initialisiert (SD-Rover, usf...)
        /// </summary>
        /// <param name="autoTempomat">Normal false</param>
        public void SetJoystickMappingPeripherie(bool autoTempomat)
        {
            // Clears every axis command first so that no command from the previous mapping remains
            // unless the new mapping sets it again.
            foreach (var axis in Axes)
            {
                axis.Command = null;
            }

            // An attached carriage takes priority over the camera type; both camera types then
            // share the same mapping, and everything else falls back to the default mapping.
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
            else // picolino Kratzer
            {
                SetMapping(GetDefaultMappingPeripherie(autoTempomat));
            }
        }
        /// <summary>
        /// This and the two methods below return null, so callers must handle a missing mapping.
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


        /// <summary>
        /// Yields the axes in constructor order, 0 to 12; SetJoystickMappingPeripherie iterates
        /// this sequence to clear the commands.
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

        /// <summary>
        /// Yields one null element rather than an empty sequence, so consumers must skip nulls.
        /// </summary>
        public override IEnumerable<IButton> Buttons
        {
            get
            {
                yield return null;
            }
        }

        /// <summary>
        /// Also yields a single null element.
        /// </summary>
        public override IEnumerable<IGesture> Gestures
        {
            get
            {
                yield return null;
            }
        }

        protected override int ProductId => 0xFFDC;

        protected override int VendorId => 0x0483;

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
        /// Backing fields for the three direction properties; report 2 writes the first one
        /// directly.
        /// </summary>
        private Vector3 _lastRichtungsVector;
        private Vector3 _lastRichtungsVectorRotation;
        private Vector3 _lastRichtungsVectorRotationLiegend;

        /// <summary>
        /// Previous laser characters, starting as NUL; a change in any of the six starts a new
        /// distance evaluation.
        /// </summary>
        private char _lastLaserMM;
        private char _lastLaserCM;
        private char _lastLaserDM;
        private char _lastLaserM;
        private char _lastLaserZ_m;
        private char _lastLaserH_m;

        /// <summary>
        /// Written by every report 2 with 128 or 0; nothing in this class reads it.
        /// </summary>
        private int _last_taster_Unten_Rechts_Minus = 0;
    }
}
