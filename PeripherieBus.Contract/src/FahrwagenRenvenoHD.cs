/*
 * Models an HD carriage that also carries a camera head. Setters for light, focus, head angles,
 * the lift arm and the locating frequency build CAN messages through the inherited message
 * providers. Each message goes through SendeAnFahrwagen, which stamps it with this device's IP
 * address. Light and focus share one combined message, so changing either one resends both current
 * values. The lift arm keeps its target angle, its diameter and a rounded diameter consistent
 * through AngleToPipeDiameterHelper. Internal methods take reported wheel, attitude and lift-arm
 * values and refresh derived values such as power, speed and view direction.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows.Media.Media3D;
using EventAggregator;
using EventAggregator.Events.Hardware;
using Utilities;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// HD-Fahrwagen F200 (10.10.3.20), zugleich Kamera: CCanBus legt ihn als Fahrwagen und als
    /// Kamera ab. Fahren (0x203) erbt er von FahrwagenRenvenoBase; alle Befehle gehen an seine
    /// Adresse. Der Hubarm fährt mit 0x20D (Winkel) und 0x20E (Durchmesser), der Kamerakopf wie
    /// beim K61 HD über Kipp-/Drehwinkel (GetK61HD_Kippen_Drehen), Licht und Fokus mit 0x513.
    /// Radwerte kommen mit 2010–2013, Lage mit 540/769/1796/1807.
    /// </summary>
    public class FahrwagenRenvenoHD : FahrwagenRenvenoBase, IKameraHDFokusKalibriert, IDigitalKey, IKameraLicht, IKameraFocus,
        IKameraMove, IKameraAusrichten, IMakroAusrichten, IFahrwagenHubarm, IFahrwagenOrtung, IFahrwagenNeigung,
        IKameraVerlaufsmessung, IKameraRaumkoordinatenVector
    {
        /// <summary>
        /// Degrees added per full joystick deflection: SetMove scales ±100 to ±1.5°, so x = 40 adds
        /// 0.6° to the pan target.
        /// </summary>
        private const double GRAD_PRO_JOYSTICKSCHRITT = 1.5;

        /// <summary>
        /// Converts between lift-arm angle and pipe diameter for the current wheel diameter; both
        /// directions can return null, which callers handle by falling back to 0 or by returning
        /// early.
        /// </summary>
        private readonly AngleToPipeDiameterHelper _angleToPipeDiameterHelper = new AngleToPipeDiameterHelper();
        private IP_Devices _ipAdresse;
        private int _seriennummer;
        private double _licht = 50;
        private double _focus = 100;
        private double _durchmesser = 150;
        private double _hubWinkelSoll;
        private double _hubWinkelIst;
        /// <summary>
        /// Diameter that UpdateHubwikelSoll turns back into a target angle; SetHubarmRohrmitte,
        /// SetHubwinkelSchritt and SetzeWinkel set it.
        /// </summary>
        private double _gerundeterDurchmesser = 150;
        private float _istKippWinkelGrad;
        private float _istDrehWinkelGrad;
        /// <summary>
        /// Last sent target angles in degrees: SetMove adds joystick steps to these rather than to
        /// the reported Ist angles, so repeated steps accumulate before the head reports back.
        /// </summary>
        private double _zielKippWinkelGrad;
        private double _zielDrehWinkelGrad;
        /// <summary>
        /// Returned by BerechneKopfWinkel in SetZielRichtung; Ausrichten resets it to (0,0,-1).
        /// </summary>
        private Vector3 _zielRichtungKopf = new Vector3(0, 0, -1);
        private short _ortungFrequenz;
        /// <summary>
        /// Starts true, so IsChangeStationierungBlickwinkel starts false.
        /// </summary>
        private bool _isVermessenModusAktiv = true;
        private List<PixelEntfernung> _pixelEntfernungs = new List<PixelEntfernung>();
        private Vector3D _currentLookDirection;

        /// <summary>
        /// The address is kept here because SendeAnFahrwagen writes it into every outgoing message.
        /// </summary>
        public FahrwagenRenvenoHD(IPeripherie peripherie, IP_Devices ipAdresse) : base(peripherie)
        {
            _ipAdresse = ipAdresse;
        }

        public event EventSetBlende SetCamLicht;

        public event EventSetFocus SetCamFocus;

        public event Action<double> FocusChanged;

        public event Action<bool> CameraMoved;

        public event Action FokusMinMaxStandardChanged;

        public event Action<short, short, short, short> VLChanged;

        public event Action<short, short, short, short> VRChanged;

        public event Action<short, short, short, short> HLChanged;

        public event Action<short, short, short, short> HRChanged;

        public IP_Devices IPAdresse
        {
            get { return _ipAdresse; }
            set { _ipAdresse = value; }
        }

        public int IpAdressNumber => (int)_ipAdresse;

        public int Seriennummer
        {
            get { return _seriennummer; }
            set
            {
                _seriennummer = value;
                OnPropertyChanged(nameof(Seriennummer));
            }
        }

        #region Kalibrierung (1402)

        public short MinFokus { get; set; }

        public short MaxFokus { get; set; }

        public short StandardFokus { get; set; }

        public short Helligkeit { get; set; }

        public void SendFokusMinMaxStandardChanged()
        {
            FokusMinMaxStandardChanged?.Invoke();
        }

        #endregion

        #region Licht und Fokus

        public double Licht
        {
            get { return _licht; }
            // Clamps to 0..100, so 130 becomes 100. Unlike Focus, this setter has no change check,
            // so every assignment resends the light/focus message.
            set
            {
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
                SendLichtChanged();
            }
        }

        /// <summary>
        /// Shows light in tenths, rounded with Math.Round's default to-even rule: 47 gives 5, but
        /// 45 gives 4.5, which rounds to 4.
        /// </summary>
        public double LichtAnzeige => Math.Round(_licht / 10);

        /// <summary>
        /// The Licht setter already sends the value; the flag only decides whether LichtAnzeige is
        /// announced as well.
        /// </summary>
        public void SetLicht(double lichtValue, bool showLichtÄnderung)
        {
            Licht = lichtValue;
            if (showLichtÄnderung)
            {
                OnPropertyChanged(nameof(LichtAnzeige));
            }
        }

        public double Focus
        {
            get { return _focus; }
            set
            {
                // Only a real change notifies and sends, so assigning the current value sends
                // nothing. Focus is not clamped, unlike Licht.
                if (_focus != value)
                {
                    _focus = value;
                    OnPropertyChanged(nameof(Focus));
                    FocusChanged?.Invoke(value);
                    SendFocusChanged(value);
                }
            }
        }

        public double FocusAnzeige => _focus;

        /// <summary>
        /// Relative step on the current focus: from 100, SetFocus(-10, …) gives 90.
        /// </summary>
        public void SetFocus(double relativ, bool showFokusÄnderung)
        {
            Focus = _focus + relativ;
            if (showFokusÄnderung)
            {
                OnPropertyChanged(nameof(FocusAnzeige));
            }
        }

        public void SetFocusPosition(double absolut, bool showFokusÄnderung)
        {
            Focus = absolut;
            if (showFokusÄnderung)
            {
                OnPropertyChanged(nameof(FocusAnzeige));
            }
        }

        /// <summary>
        /// The CAN message goes out first, then the event, with light truncated to short.
        /// </summary>
        public override void SendLichtChanged()
        {
            SendeLichtFokus();
            SetCamLicht?.Invoke((short)_licht);
        }

        protected override void SendFocusChanged(double focus)
        {
            SendeLichtFokus();
            SetCamFocus?.Invoke((short)focus);
        }

        /// <summary>
        /// Without an HD message provider nothing is sent. Both values are truncated to short, so
        /// focus 49.7 goes out as 49.
        /// </summary>
        private void SendeLichtFokus()
        {
            if (_canMessageProviderHD == null)
            {
                return;
            }

            SendeAnFahrwagen(_canMessageProviderHD.GetFokusUndHelligkeit((short)_focus, (short)_licht));
        }

        public short LichtBelichtungszeit { get; set; }

        public short LichtFernlicht { get; set; }

        public short LichtNahlicht { get; set; }

        #endregion

        #region Kamerakopf

        /// <summary>
        /// Also announces KippWinkelGradOhneHubIst, which is derived from this value.
        /// </summary>
        public float IstKippWinkelGrad
        {
            get { return _istKippWinkelGrad; }
            set
            {
                _istKippWinkelGrad = value;
                OnPropertyChanged(nameof(IstKippWinkelGrad));
                OnPropertyChanged(nameof(KippWinkelGradOhneHubIst));
            }
        }

        public float IstDrehWinkelGrad
        {
            get { return _istDrehWinkelGrad; }
            set
            {
                _istDrehWinkelGrad = value;
                OnPropertyChanged(nameof(IstDrehWinkelGrad));
                OnPropertyChanged(nameof(DrehWinkelGradOhneHubIst));
            }
        }

        /// <summary>
        /// Kippwinkel des Kopfes gegenüber dem Fahrwagen, ohne den Winkel des Hubarms.
        /// </summary>
        public double KippWinkelGradOhneHubIst => _istKippWinkelGrad - _hubWinkelIst;

        /// <summary>
        /// The pan angle gets no lift-arm correction and equals the reported value.
        /// </summary>
        public double DrehWinkelGradOhneHubIst => _istDrehWinkelGrad;

        public decimal Kopf_Neigung_Bno { get; set; }

        public decimal Chassis_Neigung_Bno { get; set; }

        public decimal Chassis_Horizont_Bno { get; set; }

        public Vector3 ZielRichtungKopf => _zielRichtungKopf;

        public int LichtAusrichten { get; set; } = 70;

        public int LichtSchwenken { get; set; } = 70;

        public int FocusAusrichten { get; set; } = 100;

        public int FocusSchwenken { get; set; } = 100;

        public Vector3D VectorAusrichten { get; set; } = new Vector3D(0, 0, -1);

        public Vector3D VectorSchwenken { get; set; } = new Vector3D(0, -1, 0);

        public Vector3D CurrentLookDirection => _currentLookDirection;

        /// <summary>
        /// BerechneKopfWinkel fills the out angles for the caller and returns the direction stored
        /// as the target; the angles are then sent.
        /// </summary>
        public void SetZielRichtung(Vector3 zielrichtung, out double drehWinkelGrad, out double kippWinkelGrad, bool nurMechanisch = false, bool reset = false)
        {
            _zielRichtungKopf = KameraRenvenoSchwenkkopfHD.BerechneKopfWinkel(zielrichtung, out drehWinkelGrad, out kippWinkelGrad);
            SendeKopfPosition(kippWinkelGrad, drehWinkelGrad, nurMechanisch, reset);
        }

        private void SendeKopfPosition(double kippWinkelGrad, double drehWinkelGrad, bool nurMechanisch, bool reset)
        {
            // Tilt is clamped to at least 0, pan is not. The clamped values are stored, so later
            // joystick steps start from them. Both are sent in rounded tenths of a degree: 12.34°
            // becomes 123.
            _zielKippWinkelGrad = Math.Max(0, kippWinkelGrad);
            _zielDrehWinkelGrad = drehWinkelGrad;
            SendeAnFahrwagen(_canMessageProviderHD.GetK61HD_Kippen_Drehen((short)Math.Round(_zielKippWinkelGrad * 10),
                (short)Math.Round(_zielDrehWinkelGrad * 10), nurMechanisch, false, false, reset));
        }

        /// <summary>
        /// Joystick am Kamerakopf: x dreht, y kippt (-100 … 100 entspricht ±1,5° je Schritt).
        /// </summary>
        public void SetMove(sbyte x, sbyte y)
        {
            // A centred stick sends nothing and raises no CameraMoved.
            if (x == 0 && y == 0)
            {
                return;
            }

            // When bd implements IMakro and its running macro has IsCameraMoveMakro set, joystick
            // input is ignored.
            var makro = bd as IMakro;
            if (makro != null && makro.Makro != null && makro.Makro.IsCameraMoveMakro)
            {
                return;
            }

            // y changes tilt and x changes pan. For example, y = -100 from a tilt of 1.0 gives
            // -0.5, which SendeKopfPosition clamps to 0.
            SendeKopfPosition(_zielKippWinkelGrad + y / 100.0 * GRAD_PRO_JOYSTICKSCHRITT,
                _zielDrehWinkelGrad + x / 100.0 * GRAD_PRO_JOYSTICKSCHRITT, false, false);
            CameraMoved?.Invoke(true);
        }

        public void SetMoveX(sbyte value)
        {
            SetMove(value, 0);
        }

        public void SetMoveY(sbyte value)
        {
            SetMove(0, value);
        }

        public void Ausrichten()
        {
            _zielRichtungKopf = new Vector3(0, 0, -1);
            // Sends zero angles with the reset flag set, and reports CameraMoved(false) instead of
            // true.
            SendeKopfPosition(0, 0, false, true);
            CameraMoved?.Invoke(false);
        }

        public void MakroAusrichten()
        {
            // The head is aligned first; the light and focus assignments after it each send the
            // combined light/focus message.
            Ausrichten();
            Licht = LichtAusrichten;
            Focus = FocusAusrichten;
        }

        /// <summary>
        /// Lage des Kopfes als Quaternion (1807); die Blickrichtung geht an die Anzeige.
        /// </summary>
        public void UpdateLookDirection(float w, float x, float y, float z)
        {
            // The quaternion is built with y and z negated. A zero quaternion cannot be
            // normalised, so such a report is skipped.
            var q = new System.Numerics.Quaternion(x, -y, -z, w);
            if (q.LengthSquared() == 0)
            {
                return;
            }

            var m = Matrix4x4.CreateFromQuaternion(System.Numerics.Quaternion.Normalize(q));
            // The view direction is the (0,0,-1) axis rotated by the head attitude. The same
            // vector is published as both LookDirection and LookDirectionActual.
            var blick = Vector3.Transform(new Vector3(0, 0, -1), m);
            _currentLookDirection = new Vector3D(blick.X, blick.Y, blick.Z);
            EventAggregator.EventAggregator.Instance.Publish(new HDKamera3DLookDirectionChanged
            {
                LookDirection = _currentLookDirection,
                LookDirectionActual = _currentLookDirection
            });
        }

        internal void AddGravitätsdaten(short x, short y, short z)
        {
        }

        #endregion

        #region Hubarm

        public double HubWinkelIst
        {
            get { return _hubWinkelIst; }
            set
            {
                // Also announces KippWinkelGradOhneHubIst, which subtracts this angle.
                _hubWinkelIst = value;
                OnPropertyChanged(nameof(HubWinkelIst));
                OnPropertyChanged(nameof(KippWinkelGradOhneHubIst));
            }
        }

        public double HubWinkelSoll
        {
            get { return _hubWinkelSoll; }
            set
            {
                // On a real change the diameter is derived from the angle; a null result sets
                // Durchmesser to 0. HubWinkelSoll is announced after Durchmesser.
                if (Math.Abs(_hubWinkelSoll - value) > double.Epsilon)
                {
                    _hubWinkelSoll = value;
                    var durchmesser = _angleToPipeDiameterHelper.GetDurchmesser(value, RaddurchmesserInMm);
                    Durchmesser = durchmesser ?? 0;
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
        /// Hubarm so stellen, dass die Kamera in einem Rohr mit dem Durchmesser in der Mitte liegt.
        /// </summary>
        public double SetHubarmRohrmitte(double rohrDurchmesserMM)
        {
            _gerundeterDurchmesser = rohrDurchmesserMM;
            // The diameter is truncated to short for the lookup, so 150.7 is looked up as 150, and
            // no result gives angle 0. The field is set directly so the setter does not recompute
            // Durchmesser from the angle, and the requested diameter stays exact.
            var winkel = _angleToPipeDiameterHelper.GetWinkel((short)rohrDurchmesserMM, RaddurchmesserInMm) ?? 0;
            _hubWinkelSoll = winkel;
            OnPropertyChanged(nameof(HubWinkelSoll));
            Durchmesser = rohrDurchmesserMM;
            FahreHubarmAufSollWinkel();
            return winkel;
        }

        public void SetHubwinkelSchritt(double winkel)
        {
            // The setter derives Durchmesser from the angle; that diameter then becomes the base
            // for later UpdateHubwikelSoll calls.
            HubWinkelSoll = winkel;
            _gerundeterDurchmesser = Durchmesser;
            FahreHubarmAufSollWinkel();
        }

        /// <summary>
        /// A null lookup leaves the target angle unchanged. With false, only the field is set, so
        /// Durchmesser is not recomputed from the angle.
        /// </summary>
        public void UpdateHubwikelSoll(bool updateHubWinkelSoll = true)
        {
            var winkel = _angleToPipeDiameterHelper.GetWinkel((short)_gerundeterDurchmesser, RaddurchmesserInMm);
            if (!winkel.HasValue)
            {
                return;
            }

            if (updateHubWinkelSoll)
            {
                HubWinkelSoll = winkel.Value;
            }
            else
            {
                _hubWinkelSoll = winkel.Value;
                OnPropertyChanged(nameof(HubWinkelSoll));
            }
        }

        /// <summary>
        /// Nothing is sent without the classic message provider. The angle message goes out before
        /// the diameter message.
        /// </summary>
        public void FahreHubarmAufSollWinkel()
        {
            if (_canMessageProvider == null)
            {
                return;
            }

            SendeAnFahrwagen(_canMessageProvider.GetCamRoverHubeinheitWinkelSetzen(_hubWinkelSoll));
            SendeAnFahrwagen(_canMessageProvider.GetHubeinheitDurchmesser(_durchmesser));
        }

        /// <summary>
        /// Meldung 526: Durchmesser, auf den der Hubarm steht; der Sollwinkel folgt daraus.
        /// </summary>
        internal void SetzeWinkel(double durchmesser)
        {
            // Takes the false path, so the reported diameter does not recompute Durchmesser, and
            // nothing is sent to the carriage.
            _gerundeterDurchmesser = durchmesser;
            UpdateHubwikelSoll(false);
        }

        #endregion

        #region Ortung, Vermessen, Laser

        public short OrtungFrequenz
        {
            get { return _ortungFrequenz; }
            set
            {
                _ortungFrequenz = value;
                // Every assignment sends, even one that repeats the current frequency.
                SendeAnFahrwagen(_canMessageProvider.GetOrtungssondeFahrwagen(value));
                OnPropertyChanged(nameof(OrtungFrequenz));
            }
        }

        public bool IsVermessenModusAktiv
        {
            get { return _isVermessenModusAktiv; }
            set
            {
                if (_isVermessenModusAktiv != value)
                {
                    _isVermessenModusAktiv = value;
                    OnPropertyChanged(nameof(IsVermessenModusAktiv));
                }
            }
        }

        public double FieldOfView => 48;

        public bool IsChangeStationierungBlickwinkel => !_isVermessenModusAktiv;

        /// <summary>
        /// Laser-Pixelentfernungen (1927): Pixel des Laserrings zu Entfernung 20 + 1,5 × Index.
        /// </summary>
        public List<PixelEntfernung> PixelEntfernungs
        {
            get { return _pixelEntfernungs; }
            set
            {
                // A null list is replaced by an empty one, so readers can always iterate.
                _pixelEntfernungs = value ?? new List<PixelEntfernung>();
                OnPropertyChanged(nameof(PixelEntfernungs));
            }
        }

        #endregion

        #region Räder (2010–2013)

        public short VL_Drehzahl { get; set; }
        public short VL_Spannung { get; set; }
        public short VL_Strom { get; set; }
        public short VL_Stationierung { get; set; }
        public short VR_Drehzahl { get; set; }
        public short VR_Spannung { get; set; }
        public short VR_Strom { get; set; }
        public short VR_Stationierung { get; set; }
        public short HL_Drehzahl { get; set; }
        public short HL_Spannung { get; set; }
        public short HL_Strom { get; set; }
        public short HL_Stationierung { get; set; }
        public short HR_Drehzahl { get; set; }
        public short HR_Spannung { get; set; }
        public short HR_Strom { get; set; }
        public short HR_Stationierung { get; set; }

        /// <summary>
        /// Each wheel report raises its own event and then recomputes the power for both sides.
        /// </summary>
        internal void SendVLChanged()
        {
            VLChanged?.Invoke(VL_Drehzahl, VL_Spannung, VL_Strom, VL_Stationierung);
            UpdateLeistung();
        }

        internal void SendVRChanged()
        {
            VRChanged?.Invoke(VR_Drehzahl, VR_Spannung, VR_Strom, VR_Stationierung);
            UpdateLeistung();
        }

        internal void SendHLChanged()
        {
            HLChanged?.Invoke(HL_Drehzahl, HL_Spannung, HL_Strom, HL_Stationierung);
            UpdateLeistung();
        }

        internal void SendHRChanged()
        {
            HRChanged?.Invoke(HR_Drehzahl, HR_Spannung, HR_Strom, HR_Stationierung);
            UpdateLeistung();
        }

        private void UpdateLeistung()
        {
            // Each side adds 96 × current / 1000 for its front and rear wheel: VL 500 and HL 250
            // give 48 + 24 = 72.
            LeistungLinksAnzeige = (96 * VL_Strom / 1000d) + (96 * HL_Strom / 1000d);
            LeistungRechtsAnzeige = (96 * VR_Strom / 1000d) + (96 * HR_Strom / 1000d);
        }

        /// <summary>
        /// Mittlere Geschwindigkeit der vier Räder (cm/s) wie beim CamRover: Umfang in cm,
        /// Untersetzung 72.
        /// </summary>
        internal void BerechneIstGeschwindigkeit()
        {
            // Converts the wheel diameter in mm into a circumference in cm: 100 mm gives 10 × π ≈
            // 31.4. The four wheel results are averaged.
            double umfang = (RaddurchmesserInMm / 10.0) * Math.PI;
            const int untersetzung = 72;
            IstGeschwindigkeit = (GetGeschwindigkeit(VL_Drehzahl, umfang, untersetzung) + GetGeschwindigkeit(VR_Drehzahl, umfang, untersetzung)
                                  + GetGeschwindigkeit(HL_Drehzahl, umfang, untersetzung) + GetGeschwindigkeit(HR_Drehzahl, umfang, untersetzung)) / 4;
        }

        #endregion

        private void SendeAnFahrwagen(CANMsg msg)
        {
            // The address is overwritten on every message, so the message builders do not need to
            // set it.
            msg.IP_ADDRESS = (uint)_ipAdresse;
            bd.SendToCan(msg);
        }
    }
}
