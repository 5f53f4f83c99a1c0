/*
 * Drives a motorised camera head by tilt and turn angles. Joystick input, the autopilot and
 * explicit target directions all end in SendeKopfPosition, which clamps the tilt, remembers the
 * target and sends it to the camera's address. The remembered target angles are the base that each
 * joystick step and each autopilot correction adds to, so moves are relative to the last commanded
 * position, not to the reported angles. A 40 ms timer repeats joystick steps while any axis is
 * deflected. Modus decides whether the autopilot may run, and Dispose stops the timer and detaches
 * the autopilot.
 */
using System;
using System.Numerics;
using System.Windows;
using System.Windows.Media.Media3D;
using EventAggregator;
using EventAggregator.Events.Hardware;
using Vector = System.Windows.Vector;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// HD-Kamera mit motorischem Schwenkkopf (K61 HD, K70 HD). Der Kopf wird über Kipp- und Drehwinkel
    /// angefahren (GetK61HD_Kippen_Drehen, 0x5xx an die Kameraadresse); Dreh- und Schwenkwinkel,
    /// Motorrotation und -steigung kommen mit 1795/1796 zurück. Im Modus NORMAL hält der Autopilot
    /// die Blickrichtung, im SCHWENKBETRIEB bewegt der Joystick den Kopf frei, NURMECHANISCHDREHEN
    /// (langer Druck) dreht ohne Bildnachführung.
    /// </summary>
    public abstract class KameraRenvenoSchwenkkopfHD : KameraRenvenoSchwenkbarHD, IKameraMove, IKameraMoveExponential, IKameraSchwenkPos,
        IKameraRaumkoordinatenVector, IKameraRenvenoAutoPilot, IKameraModusChanged, IKameraVerlaufsmessung, IDisposable
    {
        public enum SchwenkkopfHDModus
        {
            NORMAL,
            SCHWENKBETRIEB,
            NURMECHANISCHDREHEN
        }

        /// <summary>
        /// Grad, um die der Kopf bei vollem Joystickausschlag je Timerschritt (40 ms) fährt.
        /// </summary>
        private const double GRAD_PRO_SCHRITT = 1.5;

        private readonly AutoPilot _autoPilot;
        private SchwenkkopfHDModus _modus = SchwenkkopfHDModus.NORMAL;
        private double _zielKippWinkelGrad;
        private double _zielDrehWinkelGrad;
        private Vector3 _zielRichtungKopf = new Vector3(0, 0, -1);
        private bool _autoPilotAktiv;
        private bool _autoPilotGeradeAktiv;
        private DateTime _lastManualInput = DateTime.MinValue;
        private double _lastX;
        private double _lastY;
        private System.Timers.Timer _moveTimer;
        private bool _disposed;

        protected KameraRenvenoSchwenkkopfHD(IPeripherie peripherie, IP_Devices ipAdresse) : base(peripherie, ipAdresse)
        {
            // The autopilot reads the enable flag and the busy flag through these delegates, so it
            // sees their current values on each call.
            _autoPilot = new AutoPilot(() => AutoPilotAktiv, () => _autoPilotGeradeAktiv);
            _autoPilot.InfoChanged += _autoPilot_InfoChanged;

            // The timer is created but not started; UpdateMoveTimer starts it on the first
            // non-zero deflection, and each Elapsed runs one MoveSchritt.
            _moveTimer = new System.Timers.Timer(40);
            _moveTimer.Elapsed += (s, e) => MoveSchritt();
        }

        public event Action<bool> CameraMoved;

        public event Action KameraModusChanged;

        public event Action<bool> AutoPilotChanged;

        public event Action<bool> IsAutoPilotEnabledChanged;

        public SchwenkkopfHDModus Modus
        {
            get { return _modus; }
            set
            {
                // The gate is consulted only for a real change; a blocked switch returns without
                // touching state or raising the mode events.
                if (_modus == value || !IsModusWechselErlaubt())
                {
                    return;
                }

                _modus = value;
                OnPropertyChanged(nameof(Modus));
                OnPropertyChanged(nameof(IsNurMechanischDrehen));
                OnPropertyChanged(nameof(IsVermessenModusAktiv));
                // Passes 1 in SCHWENKBETRIEB and 0 in both other modes.
                SendeAktuellenZoom(_modus == SchwenkkopfHDModus.SCHWENKBETRIEB ? (short)1 : (short)0);
                // The autopilot only works in NORMAL, so leaving NORMAL switches it off, which
                // also raises AutoPilotChanged.
                if (_modus != SchwenkkopfHDModus.NORMAL)
                {
                    AutoPilotAktiv = false;
                }

                KameraModusChanged?.Invoke();
                // Tells listeners whether the autopilot may be enabled, which is true only in
                // NORMAL.
                UpdateAutoPilotEnabled();
            }
        }

        public bool IsNurMechanischDrehen
        {
            get { return _modus == SchwenkkopfHDModus.NURMECHANISCHDREHEN; }
            set
            {
                // Setting false leaves SCHWENKBETRIEB or NORMAL untouched; it only returns to
                // NORMAL from NURMECHANISCHDREHEN.
                if (value)
                {
                    Modus = SchwenkkopfHDModus.NURMECHANISCHDREHEN;
                }
                else if (_modus == SchwenkkopfHDModus.NURMECHANISCHDREHEN)
                {
                    Modus = SchwenkkopfHDModus.NORMAL;
                }
            }
        }

        /// <summary>
        /// Für die Easy (HardwareManager): Die Kamera läuft an einem Easy-Grundgerät.
        /// </summary>
        public bool IsEasy { get; set; }

        public short MotorSteigungZehntelGrad { get; set; }

        public short MotorRotationGrad { get; set; }

        public short DrehWinkelBeiWechselInFallrohr { get; set; }

        public float IstDrehWinkelGrad => (float)DrehWinkel;

        public float IstKippWinkelGrad => (float)SchwenkWinkel;

        public float OsdDrehWinkelGrad => (float)DrehWinkel;

        /// <summary>
        /// The tilt is shown without its sign, so a reported -30 becomes 30.
        /// </summary>
        public float OsdKippWinkelGrad => (float)Math.Abs(SchwenkWinkel);

        /// <summary>
        /// Aktuelle Bilddrehung (Grad) im Fallrohr.
        /// </summary>
        public float BildRotationCurrent => KameraRotation;

        public Vector3 ZielRichtungKopf => _zielRichtungKopf;

        public int LichtSchwenken { get; set; } = 70;

        public int FocusSchwenken { get; set; } = 100;

        public Vector3D VectorAusrichten { get; set; } = new Vector3D(0, 0, -1);

        public Vector3D VectorSchwenken { get; set; } = new Vector3D(0, -1, 0);

        public override bool IsVermessenModusAktiv
        {
            // Only NORMAL counts as measuring, so NURMECHANISCHDREHEN reads as false. Setting
            // false always goes to SCHWENKBETRIEB.
            get { return _modus == SchwenkkopfHDModus.NORMAL; }
            set { Modus = value ? SchwenkkopfHDModus.NORMAL : SchwenkkopfHDModus.SCHWENKBETRIEB; }
        }

        public bool AutoPilotAktiv
        {
            get { return _autoPilotAktiv; }
            set
            {
                if (_autoPilotAktiv != value)
                {
                    _autoPilotAktiv = value;
                    if (value)
                    {
                        // On switching on, the current actual look direction becomes the autopilot
                        // destination; a zero vector keeps whatever destination the autopilot had.
                        var richtung = CurrentLookDirectionActual;
                        if (richtung.LengthSquared > 0)
                        {
                            _autoPilot.SetDestinationDirection(richtung);
                        }
                    }

                    AutoPilotChanged?.Invoke(value);
                    OnPropertyChanged(nameof(AutoPilotAktiv));
                }
            }
        }

        public void UpdateAutoPilotEnabled()
        {
            IsAutoPilotEnabledChanged?.Invoke(_modus == SchwenkkopfHDModus.NORMAL);
        }

        /// <summary>
        /// Fährt den Kopf auf eine Richtung im Kamerakoordinatensystem (siehe BerechneKopfWinkel).
        /// </summary>
        public void SetZielRichtung(Vector3 zielrichtung, out double drehWinkelGrad, out double kippWinkelGrad, bool nurMechanisch = false, bool reset = false)
        {
            // The normalised direction is stored as the head target before the angles are sent.
            _zielRichtungKopf = BerechneKopfWinkel(zielrichtung, out drehWinkelGrad, out kippWinkelGrad);
            SendeKopfPosition(kippWinkelGrad, drehWinkelGrad, nurMechanisch, reset);
        }

        /// <summary>
        /// Kopfwinkel zu einer Richtung im Kamerakoordinatensystem (0, 0, -1 = geradeaus, y nach
        /// oben; auch für den Kopf des FahrwagenRenvenoHD). Kippwinkel = Winkel zur
        /// Geradeausrichtung, Drehwinkel = Richtung um die Längsachse (0° = oben, im
        /// Uhrzeigersinn). Gibt die normierte Richtung zurück.
        /// </summary>
        internal static Vector3 BerechneKopfWinkel(Vector3 zielrichtung, out double drehWinkelGrad, out double kippWinkelGrad)
        {
            // A zero vector falls back to straight ahead.
            var ziel = zielrichtung.LengthSquared() > 0 ? Vector3.Normalize(zielrichtung) : new Vector3(0, 0, -1);
            // Clamping keeps Acos inside -1 … 1 despite rounding. (1, 0, 0) has Z = 0, giving a
            // tilt of 90°; (0, 1, -1) normalises to (0, 0.707, -0.707), giving a tilt of 45°.
            kippWinkelGrad = Math.Acos(Math.Max(-1, Math.Min(1, -ziel.Z))) * 180.0 / Math.PI;
            // Atan2(X, Y) measures from +y toward +x, so (1, 0, 0) gives 90° and (0, 1, -1) gives
            // 0°. Near straight ahead the turn is undefined and is set to 0.
            drehWinkelGrad = kippWinkelGrad < 1e-6 ? 0 : Math.Atan2(ziel.X, ziel.Y) * 180.0 / Math.PI;
            return ziel;
        }

        protected void SendeKopfPosition(double kippWinkelGrad, double drehWinkelGrad, bool nurMechanisch, bool reset)
        {
            // The tilt is kept in 0 … MaxSchwenkWinkel (135° unless overridden); the turn angle is
            // not limited.
            if (kippWinkelGrad > MaxSchwenkWinkel)
            {
                kippWinkelGrad = MaxSchwenkWinkel;
            }
            else if (kippWinkelGrad < 0)
            {
                kippWinkelGrad = 0;
            }

            // The clamped values become the base for later joystick steps and autopilot
            // corrections, so pushing the tilt below 0 does not build up a negative target.
            _zielKippWinkelGrad = kippWinkelGrad;
            _zielDrehWinkelGrad = drehWinkelGrad;

            // Angles go out in tenths of a degree, rounded: 45.04° becomes 450 and 12.36° becomes
            // 124.
            var msg = _canMessageProviderHD.GetK61HD_Kippen_Drehen((short)Math.Round(kippWinkelGrad * 10), (short)Math.Round(drehWinkelGrad * 10),
                nurMechanisch, false, false, reset);
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);
        }

        public void SetMove(sbyte x, sbyte y)
        {
            // The move setters only store deflections, which the timer step reads, so the last
            // value written for each axis is what moves the head.
            _lastX = x;
            _lastY = y;
            UpdateMoveTimer();
        }

        public void SetMoveX(sbyte value)
        {
            // Both single-axis sbyte setters forward to the Expo variants and leave the other axis
            // as stored.
            SetMoveXExpo(value);
        }

        public void SetMoveY(sbyte value)
        {
            SetMoveYExpo(value);
        }

        public void SetMoveExpo(double x, double y, double changeX, double changeY)
        {
            _lastX = x;
            _lastY = y;
            UpdateMoveTimer();
        }

        public void SetMoveXExpo(double x)
        {
            _lastX = x;
            UpdateMoveTimer();
        }

        public void SetMoveYExpo(double y)
        {
            _lastY = y;
            UpdateMoveTimer();
        }

        private void UpdateMoveTimer()
        {
            // After Dispose, joystick input is ignored, so the disposed timer is never restarted.
            if (_disposed)
            {
                return;
            }

            if (_lastX != 0 || _lastY != 0)
            {
                // The manual-input time holds off autopilot corrections for 100 ms after each
                // joystick input.
                _lastManualInput = DateTime.UtcNow;
                LastManualMove = DateTime.UtcNow;
                // One step is sent immediately so the head reacts without waiting for the first 40
                // ms tick.
                MoveSchritt();
                _moveTimer.Start();
            }
            else
            {
                _moveTimer.Stop();
            }
        }

        /// <summary>
        /// Ein Joystickschritt: x dreht den Kopf, y kippt ihn, jeweils proportional zum Ausschlag
        /// (-100 … 100).
        /// </summary>
        private void MoveSchritt()
        {
            var x = _lastX;
            var y = _lastY;
            // Covers a timer tick that arrives after both axes were released.
            if (x == 0 && y == 0)
            {
                _moveTimer.Stop();
                return;
            }

            // Full deflection of 100 moves 1.5° per 40 ms tick, that is 37.5°/s. y = -50 changes
            // the tilt by -0.75° per tick.
            var kipp = _zielKippWinkelGrad + y / 100.0 * GRAD_PRO_SCHRITT;
            var dreh = _zielDrehWinkelGrad + x / 100.0 * GRAD_PRO_SCHRITT;
            // In NURMECHANISCHDREHEN each step is sent with the mechanical-only flag.
            SendeKopfPosition(kipp, dreh, IsNurMechanischDrehen, false);
            CameraMoved?.Invoke(true);
        }

        /// <summary>
        /// Kopf geradeaus (Reset der Kopfposition).
        /// </summary>
        public override void Ausrichten()
        {
            // Both angles go out as 0 with the reset flag, which also zeroes the stored targets.
            // CameraMoved reports false here, while joystick steps report true.
            _zielRichtungKopf = new Vector3(0, 0, -1);
            SendeKopfPosition(0, 0, false, true);
            CameraMoved?.Invoke(false);
        }

        public override void SetzeVermessenModus()
        {
            Modus = SchwenkkopfHDModus.NORMAL;
        }

        public override void SetzeFeststellungModus()
        {
            Modus = SchwenkkopfHDModus.SCHWENKBETRIEB;
        }

        /// <summary>
        /// Belichtungszeit in µs; ohne Wert schaltet die Kamera auf automatische Belichtung.
        /// </summary>
        public void SetBelichtungszeit(short? belichtungszeit = null)
        {
            var msg = _canMessageProviderHD.GetBelichtungszeit(belichtungszeit);
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);
        }

        /// <summary>
        /// Autopilot: weicht die Blickrichtung vom Ziel ab, wird der Kopf um den Winkel in die
        /// Korrekturrichtung nachgeführt (nicht bis 100 ms nach einer Joystickbewegung).
        /// </summary>
        private void _autoPilot_InfoChanged(Vector3D physicalCameraDirection, Vector3D destinationDirection, Vector direction2D,
            Vector correctionDirection2D, double winkelGrad, Vector3D currentLookDirectionActual, Vector3D physicalXAxis, Vector3D physicalYAxis)
        {
            var jetzt = DateTime.UtcNow;
            // Corrections are skipped when the autopilot is off, outside NORMAL, within 100 ms of
            // the last joystick input, or for deviations under 0.5°. In each of these cases the
            // busy flag read by the autopilot is cleared.
            if (!AutoPilotAktiv || _modus != SchwenkkopfHDModus.NORMAL || (jetzt - _lastManualInput).TotalMilliseconds < 100 || winkelGrad < 0.5)
            {
                _autoPilotGeradeAktiv = false;
                return;
            }

            _autoPilotGeradeAktiv = true;
            // The correction is added to the last target, tilt along Y and turn along X. A 2°
            // deviation with correction direction (0, 1) raises the tilt target by 2°.
            SendeKopfPosition(_zielKippWinkelGrad + correctionDirection2D.Y * winkelGrad,
                _zielDrehWinkelGrad + correctionDirection2D.X * winkelGrad, false, false);
        }

        public virtual void Dispose()
        {
            // Repeated calls do nothing.
            if (_disposed)
            {
                return;
            }

            // The flag is set first so that UpdateMoveTimer no longer starts the timer during
            // teardown.
            _disposed = true;
            _moveTimer.Stop();
            _moveTimer.Dispose();
            _autoPilot.InfoChanged -= _autoPilot_InfoChanged;
            _autoPilot.Dispose();
        }
    }
}
