/*
 * Controls a steerable camera head over the CAN bus. It keeps one of several operating modes
 * active: hold (Haltebetrieb), swivel (Schwenkbetrieb), normal and relieve (Entlasten). Joystick,
 * expo and autopilot input is turned into combined bend-angle and picture-shift messages. The mode
 * setters switch each other off and decide whether autopilot, zoom and the shift timer run.
 * MoveRaumKoordinaten chooses the angles for the current mode and runs the action built by
 * GetMoveActionKombiniert, which sends the messages and stores the motor and shift vectors that
 * later shift calculations and the hold-mode mover read. A second 40 ms timer eases the picture
 * rotation toward the target that UpdateVerdrehung computes.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using EventAggregator;
using EventAggregator.Events.Hardware;
using Utilities;
using Vector = System.Windows.Vector;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Camera head model that adds mode switching, autopilot steering and picture rotation to the
    /// base HD camera. It subscribes itself to the event aggregator for fall-pipe messages in the
    /// constructor, and Dispose is what unsubscribes it and stops its timers.
    /// </summary>
    public class KameraRenvenoCamFlexHD : KameraRenvenoHD, IKameraCamFlexHD, IKameraMove, IAbbiegbar, IKameraHD, IKameraHDFokusKalibriert,
        IKameraVerlaufsmessung, IDisposable, IKameraModusChanged, IKameraMoveExponential, IKameraRenvenoAutoPilot, ISubscriber<HDKameraIsInFallRohrChanged>,
        IKameraTemperatur, IKameraFeuchtigkeit, IFeststellungEingabe, IKameraAusrichten, IMakroAusrichten, ILichtAusrichten, INennweiteAnMuffe
    {
        /// <summary>
        /// Light value that MakroAusrichten applies after realigning the head.
        /// </summary>
        public int LichtAusrichten { get; set; } = 70;
        /// <summary>
        /// Focus value that MakroAusrichten applies after realigning the head.
        /// </summary>
        public int FocusAusrichten { get; set; } = 80;
        #region Var

        private BlickwinkelBereiche _blickwinkelBereich = BlickwinkelBereiche.GERADE_AUS;
        /// <summary>
        /// Selects the branch in MoveRaumKoordinaten. Only the hold, swivel and normal setters
        /// write it, so switching on relieve mode leaves the previous value in place.
        /// </summary>
        private CamFlexHDModus _aktCamFlexModus = CamFlexHDModus.HALTEBETRIEB;
        private readonly AutoPilot _autoPilot;
        private readonly System.Timers.Timer _timerBildShift;
        /// <summary>
        /// While true, SetLastX, SetLastY and SetMoveExpo drop their input. It is set during
        /// ChangeEntlastenToHaltebetrieb and for as long as MuffeAmBodenAnschauen is on.
        /// </summary>
        private bool _ignoreMoveXY;
        private bool _autoPilotAktiv;
        /// <summary>
        /// UTC time of the last manual move. The autopilot handler waits
        /// _autoPilotMillisecondsEllapsed after this time before it steers again.
        /// </summary>
        private DateTime _lastManualInput = DateTime.MinValue;
        /// <summary>
        /// Wait in ms between manual input and autopilot steering. It drops back to 500 once the
        /// autopilot acts, and entering hold mode raises it to the larger bend angle scaled by
        /// 4000/45, so 22.5 degrees gives 2000 ms.
        /// </summary>
        private double _autoPilotMillisecondsEllapsed = 500;
        private double _lastX;
        private double _lastY;
        private double _winkel;
        /// <summary>
        /// Focus saved when hold mode is left and restored on return when ZurückAufSchiebenModus is
        /// ALTE_POSITION or AKTUELLPOSITION_BEHALTEN.
        /// </summary>
        private double _lastHaltebetriebKameraFocus = 100;
        /// <summary>
        /// Light saved and restored under the same rule as _lastHaltebetriebKameraFocus.
        /// </summary>
        private double _lastHaltebetriebKameraLicht = 100;
        private bool _isHaltebetrieb;
        private bool _isSchwenkenbetrieb;
        private bool _isEntlasten;
        private double _neigung;
        /// <summary>
        /// Values 0, 1 and 2 select a branch in UhrzeitKameraBlickwinkel; any other value makes
        /// that property return 0.
        /// </summary>
        private int _bereich;
        private double _winkelKreisel;
        /// <summary>
        /// Reference angle subtracted from the gyro angle while _isKreiselmessung is true, so
        /// WinkelKreisel reports the angle turned since the start.
        /// </summary>
        private double _kreiselVermessungStartWinkel;
        private bool _isKreiselmessung;
        private double _blickWinkel;
        /// <summary>
        /// Last picture shift sent over CAN, in pixels, clamped to 0..300 and truncated to a short.
        /// The shift timer counts it down toward zero.
        /// </summary>
        private short _lastBildShift;
        /// <summary>
        /// Makes the IsHaltebetrieb setter run its full logic even when hold mode is already on;
        /// ResetHalteModus sets it around its call.
        /// </summary>
        private bool _forceHalteBetrieb;
        /// <summary>
        /// Offset step per shift-timer tick, used by SetzeOffsets to move OffsetX and OffsetY
        /// toward their targets.
        /// </summary>
        private double _tickIncrement;
        /// <summary>
        /// Zoom target of the shift timer. Entering hold mode sets it to 1, and only then does the
        /// timer send the reduced shift.
        /// </summary>
        private float _zielZoom;
        /// <summary>
        /// Offset targets for SetzeOffsets. They are never assigned here, so they stay at 0 and the
        /// timer walks the offsets back to zero.
        /// </summary>
        private float _zielOffsetX;
        private float _zielOffsetY;
        private double _zoomIncrement;
        /// <summary>
        /// Pixels of picture shift removed per shift-timer tick. It may be NaN or infinite when the
        /// bend angle is zero; the timer handler checks for both.
        /// </summary>
        private double _tickProInterval;
        /// <summary>
        /// Starts as true so the constructor can set hold mode.
        /// </summary>
        private bool _canChangeModus = true;
        private double _richtungsWinkel;
        private double _len;
        private double _blickWinkelHinten;
        private double _knickWinkelHinten;
        private double _blickWinkelVorne;
        private double _knickWinkelVorne;
        /// <summary>
        /// When false, the next autopilot update captures the current look direction as its
        /// destination instead of steering. Manual input and switching the autopilot off both clear
        /// it.
        /// </summary>
        private bool _lastAutoPilotState;
        /// <summary>
        /// True while the autopilot handler is steering. It is passed to AutoPilot through a
        /// delegate, so AutoPilot always reads the live value.
        /// </summary>
        private bool _autoPilotGeradeAktiv;
        private bool _isNormal;
        private bool _isNormalAktiviert;
        private bool _isInFallRohr;
        private double _temperatur;
        private bool _isTemperaturZuHoch;
        private bool _isTemperaturKritisch;
        private bool _isFeuchtigkeitZuHoch;
        private double _feuchtigkeit;
        /// <summary>
        /// Snapshot of the last autopilot-driven hold-mode move, replayed when hold mode returns.
        /// </summary>
        private LastAutoPilotSendInfos _lastAutoPilotSendInfo;
        /// <summary>
        /// First camera rotation seen, taken either from the KameraRotation setter or when the fall
        /// pipe is first entered.
        /// </summary>
        private float? _initialKameraRotation = null;
        /// <summary>
        /// Largest picture-rotation change per 40 ms tick of _bildVerdrehungTimer, so a 20-degree
        /// turn takes 5 ticks.
        /// </summary>
        private float _bildRotationMaxIncrement = 4f; // Grad pro Intervall
        /// <summary>
        /// Rotation target set by UpdateVerdrehung; the rotation timer moves _bildRotationCurrent
        /// toward it.
        /// </summary>
        private double _bildRotationTarget = 0;
        /// <summary>
        /// Picture rotation last sent over CAN. GetShiftGrad and the autopilot subtract it to
        /// convert between picture angles and head angles.
        /// </summary>
        private double _bildRotationCurrent = 0;
        private readonly System.Timers.Timer _bildVerdrehungTimer = new System.Timers.Timer(40);
        /// <summary>
        /// Last motor percent from expo input outside the fall pipe. Inside the fall pipe
        /// SetMoveExpo keeps sending these values as the motor part.
        /// </summary>
        private double _lastMotorProzentNoFallrohrX = 0;
        private double _lastMotorProzentNoFallrohrY = 0;
        private bool _isDisposing;
        private bool _joystickDeaktiviertEntlasten;
        /// <summary>
        /// Last rear bend vector in degrees, written by the move action. The action adds it to the
        /// front and shift vectors to compute the values it hands to the hold-mode mover.
        /// </summary>
        private Vector _motorGradHinten;
        private Vector _motorGradVorne;
        /// <summary>
        /// Last picture-shift vector in degrees, written by the move action and used as the
        /// starting shift when swivel mode ramps in.
        /// </summary>
        private Vector _shiftGrad;
        /// <summary>
        /// Autopilot state saved when MuffeAmBodenAnschauen switches on, restored when it switches
        /// off.
        /// </summary>
        private bool _startMuffeAmBodenAnschauenAutoPilotAktiv;

        #endregion

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="KameraRenvenoCamFlexHD"/> Klasse.
        /// </summary>
        /// <param name="peripherie">
        /// The peripherie.
        /// </param>
        /// <param name="ipAdresse">
        /// The ip adresse.
        /// </param>
        public KameraRenvenoCamFlexHD(IPeripherie peripherie, IP_Devices ipAdresse)
            : base(peripherie, ipAdresse)
        {
            // Runs its steps in an order the setters depend on. The zoom helper, the hold-mode
            // mover and the shift timer must exist before IsHaltebetrieb = true, because that
            // setter uses all three. The autopilot is created afterwards; the AutoPilotAktiv
            // setter does not touch it.
            _lastAutoPilotSendInfo = new LastAutoPilotSendInfos();
            KameraDigitalZoom = new KameraDigitalZoom(this);
            KameraDigitalZoom.ZoomFinished += _kameraDigitalZoom_ZoomFinished;
            // The hold-mode mover is read by every mode setter and by every move action.
            KameraHaltebetriebMove = new KameraRenvenoHDHaltebetriebTimerMove(this, 30);

            // Shift timer. It is started by the hold and relieve setters, and its handler restarts
            // it only while work remains.
            _timerBildShift = new System.Timers.Timer(40);
            _timerBildShift.Elapsed += _timerBildShift_Elapsed;

            this.Licht = 50;
            // Enters hold mode at start-up. With nothing saved yet, the setter sends
            // Entlasten(false), switches the autopilot on unless ForceAutoPilotDisabled is set,
            // and starts the shift timer.
            this.IsHaltebetrieb = true;

            // The delegates let AutoPilot read the current flags on every use instead of copies
            // taken now.
            _autoPilot = new AutoPilot(() => AutoPilotAktiv, () => _autoPilotGeradeAktiv);
            _autoPilot.InfoChanged += _autoPilot_InfoChanged;

            // Announces that lens correction is off for this camera.
            EventAggregator.EventAggregator.Instance.Publish(new LensCorrectionChanged { IsActive = false });

            // Registers for HDKameraIsInFallRohrChanged; Dispose unsubscribes.
            EventAggregator.EventAggregator.Instance.Subscribe(this);

            _bildVerdrehungTimer.Elapsed += _bildVerdrehungTimer_Elapsed;
            // Rotation timer runs from construction until Dispose and sends a message only when
            // the rotation actually changes.
            _bildVerdrehungTimer.Start();

            // verzögert Ausrichten aufrufen, weil Nullpunktjustieren noch nicht verarbeitet sein könnte.
            Task.Delay(500).ContinueWith(_ =>
            {
                // Skips the delayed alignment if Dispose ran within the 500 ms.
                if (!_isDisposing)
                {
                    Ausrichten();
                }
            });
        }

        public KameraDigitalZoom KameraDigitalZoom { get; }

        public KameraRenvenoHDHaltebetriebTimerMove KameraHaltebetriebMove { get; }

        /// <summary>
        /// While false, every mode setter only raises KameraModusBlockedChanged(true) and leaves
        /// the mode unchanged. MuffeAmBodenAnschauen sets it to false for as long as it is on.
        /// </summary>
        public bool CanChangeModus
        {
            get => _canChangeModus;
            set
            {
                if (_canChangeModus != value)
                {
                    _canChangeModus = value;
                    OnPropertyChanged(nameof(CanChangeModus));
                }
            }
        }

        /// <summary>
        /// Extra socket offset in metres, returned as a fixed value.
        /// </summary>
        public decimal NennweiteAnMuffeZusätzlicherOffset { get => 0.015M; }

        public decimal OffsetNachUntenInMeter { get => 0.025M; }
        
        public override decimal StationierungOffsetVideoBild { get => 0.00m; }

        /// <summary>
        /// Fixed head geometry in metres that the base class uses.
        /// </summary>
        public override decimal Kameralänge { get => 0.308m; }

        public override decimal KameraDurchmesser { get => 0.072m; }

        public override decimal OptikAbstandVomBoden { get => 0.036m; }

        public bool ModusChanged { get; set; }

        /// <summary>
        /// True in swivel or relieve mode.
        /// </summary>
        public bool IsFeststellung
        {
            get
            {
                if (IsSchwenkbetrieb || IsEntlasten)
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// Only switching on does real work. It stops zoom and autopilot, animates the zoom back to
        /// StandardZoom, restarts the shift timer and sends Entlasten(true). Switching off only
        /// stores the flag; the other mode setters call it with false when they take over. Neither
        /// direction changes AktCamFlexHDModus or the other mode flags.
        /// </summary>
        public bool IsEntlasten
        {
            get => _isEntlasten;
            set
            {
                if (_isEntlasten == value)
                {
                    return;
                }

                // Raised on every real change attempt, carrying whether the change is blocked.
                this.KameraModusBlockedChanged?.Invoke(!CanChangeModus);

                if (CanChangeModus)
                {
                    if (value)
                    {
                        IsZoomErlaubt = false;
                        AutoPilotAktiv = false;

                        // The timer is stopped before the zoom animation starts and restarted
                        // afterwards, so it resumes walking the offsets toward their zero targets.
                        _timerBildShift.Stop();

                        if (Zoom != StandardZoom)
                        {
                            KameraDigitalZoom?.StarteZoomAnimation(StandardZoom, 0, 0);
                        }

                        _timerBildShift.Start();

                        KameraHaltebetriebMove.IsCamFlexHalteModus = false;
                        SetEntlasten(true);
                    }

                    _isEntlasten = value;
                    OnPropertyChanged(nameof(IsEntlasten));

                    if (value)
                    {
                        // KameraModusChanged fires only when a mode is switched on, never when it
                        // is switched off.
                        KameraModusChanged?.Invoke();
                    }
                }
            }
        }

        public bool IsHaltebetrieb
        {
            get => _isHaltebetrieb;
            set
            {
                // Runs on a real change, or on every set while ResetHalteModus has
                // _forceHalteBetrieb on.
                if (_isHaltebetrieb != value || _forceHalteBetrieb)
                {
                    this.KameraModusBlockedChanged?.Invoke(!CanChangeModus);
                    if (CanChangeModus)
                    {
                        // Normal mode is read before any flag changes, because IsNormal is cleared
                        // further down and the later branches need to know which mode came before.
                        bool isNormal = IsNormal;
                        if (!isNormal)
                        {
                            if (IsEntlasten)
                            {
                                // Leaving relieve mode for hold mode sends a reset message. It is
                                // skipped only when the joystick-deactivation option is on and the
                                // stick is off centre.
                                if (value && (!JoystickDeaktiviertEntlasten || LastX == 0 && LastY == 0))
                                {
                                    var resetMsg = _canMessageProviderHD.GetResetMessageCamFlexHD();
                                    resetMsg.IP_ADDRESS = (uint)IPAdresse;
                                    bd.SendToCan(resetMsg);
                                }

                            }
                        }

                        _isHaltebetrieb = value;

                        if (_isHaltebetrieb)
                        {
                            if (!isNormal)
                            {
                                // If swivel mode saved the autopilot as on, marking
                                // _lastAutoPilotState true makes the next autopilot update steer
                                // at once instead of recapturing its destination. Otherwise the
                                // autopilot is switched on unless forced off.
                                if (LastAutoPilotSendInfo.IsAutoPilotAktiv)
                                {
                                    _lastAutoPilotState = true;
                                }
                                else
                                {
                                    if (ForceAutoPilotDisabled)
                                    {
                                        AutoPilotAktiv = false;
                                    }
                                    else
                                    {
                                        AutoPilotAktiv = true;
                                    }
                                }
                            }
                            else
                            {
                                // When coming from normal mode, the autopilot is switched on only
                                // if it was not set explicitly.
                                if (!AutoPilotExplicitlySet)
                                {
                                    AutoPilotAktiv = true;
                                }
                            }

                            IsZoomErlaubt = false;
                            SetEntlasten(false);
                            KameraHaltebetriebMove.IsCamFlexHalteModus = true;

                            // Scales the measured angle so 45 becomes 4000; for example Winkel 45
                            // gives 4000 and later 100 ticks of 40.
                            double motorGrad = Winkel * 4000 / 45;
                            // Scales the larger bend angle the same way, for example 22.5 gives
                            // 2000, and uses it as the autopilot wait after this switch.
                            double shiftGrad = Math.Max(KnickWinkelVorne, KnickWinkelHinten) / 45 * 4000;
                            _autoPilotMillisecondsEllapsed = shiftGrad;

                            if (Zoom != StandardZoom)
                            {
                                KameraDigitalZoom?.StarteZoomAnimation(StandardZoom, 0, 0);
                            }

                            _timerBildShift.Stop();

                            ModusChanged = true;

                            // Winds the picture shift down only when no autopilot state was saved.
                            // Example: Winkel 45 and _lastBildShift 200 give 100 ticks of 2 px;
                            // Zoom 2 gives (720 - 360) / 2 = 180 and a 1.8 offset step per tick.
                            // With Winkel 0 the tick count is 0, so _tickProInterval becomes
                            // infinite or NaN, which the handler treats as invalid.
                            if (!LastAutoPilotSendInfo.IsAutoPilotAktiv)
                            {
                                _timerBildShift.Interval = 40;
                                var tickAnzahl = motorGrad / 40.0;
                                _tickProInterval = _lastBildShift / tickAnzahl;
                                var outputZoomSize = (720f - (720f / Zoom)) / 2;
                                _tickIncrement = outputZoomSize * 40 / 4000;
                                _zielZoom = 1;
                                _timerBildShift.Start();
                            }

                        }

                        // Announces the mode switch before the property notifications and the
                        // autopilot-enabled update.
                        if (value)
                        {
                            KameraModusChanged?.Invoke();
                        }

                        OnPropertyChanged(nameof(IsHaltebetrieb));
                        OnPropertyChanged(nameof(IsVermessenModusAktiv));
                        // Tells listeners whether the autopilot may be used, which here follows
                        // hold mode.
                        UpdateAutoPilotEnabled();

                        // With hold mode on, the other modes are cleared. Their setters run their
                        // own switch-off paths and return early, so none of them re-enters this
                        // branch.
                        if (_isHaltebetrieb)
                        {
                            AktCamFlexHDModus = CamFlexHDModus.HALTEBETRIEB;
                            IsSchwenkbetrieb = false;
                            IsEntlasten = false;
                            IsNormal = false;

                            if (value)
                            {
                                // Coming from normal mode, resumes the mover timer that normal
                                // mode paused, and resets _lastAutoPilotState so the autopilot
                                // first captures a destination.
                                if (isNormal)
                                {
                                    _lastAutoPilotState = false;
                                    KameraHaltebetriebMove.ResumeTimer();
                                }

                                // Restores the view according to ZurückAufSchiebenModus.
                                // AUSRICHTEN realigns. ALTE_POSITION and AKTUELLPOSITION_BEHALTEN
                                // restore the saved focus and light, then either replay the last
                                // autopilot move or realign.
                                if (!this.DisableAusrichtenOnNormalMode)
                                {
                                    if (!isNormal)
                                    {
                                        if (ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.AUSRICHTEN)
                                        {
                                            MakroAusrichten();

                                            // Turns the autopilot back on only if swivel mode
                                            // saved it as active.
                                            if (LastAutoPilotSendInfo.IsAutoPilotAktiv)
                                            {
                                                AutoPilotAktiv = true;
                                            }
                                        }
                                        else
                                        {
                                            if (ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION || ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.AKTUELLPOSITION_BEHALTEN)
                                            {
                                                // Focus and light are restored only when the bus
                                                // device exposes them.
                                                if (bd?.KameraFocus != null)
                                                {
                                                    bd.KameraFocus.Focus = _lastHaltebetriebKameraFocus;
                                                }
                                                if (bd?.KameraLicht != null)
                                                {
                                                    bd.KameraLicht.Licht = _lastHaltebetriebKameraLicht;
                                                }

                                                if (LastAutoPilotSendInfo.IsAutoPilotAktiv)
                                                {
                                                    // Replays the saved move and splits the total bend
                                                    // evenly between the rear and front sections, so a
                                                    // total of 30 sends 15 and 15. The saved offsets are
                                                    // applied before the action runs.
                                                    var action = GetMoveActionKombiniert(LastAutoPilotSendInfo.RichtungsWinkelGrad, LastAutoPilotSendInfo.KnickWinkelGesamtGrad / 2, LastAutoPilotSendInfo.KnickWinkelGesamtGrad / 2, LastAutoPilotSendInfo.BildShiftRichtungsWinkelGrad, LastAutoPilotSendInfo.BildShiftPixel, true);
                                                    OffsetX = LastAutoPilotSendInfo.KameraHaltebetriebMove_OffsetX;
                                                    OffsetY = LastAutoPilotSendInfo.KameraHaltebetriebMove_OffsetY;
                                                    action?.Invoke();
                                                    // The replay runs first, then the autopilot is
                                                    // switched on and the mover timer resumed.
                                                    AutoPilotAktiv = true;
                                                    KameraHaltebetriebMove.ResumeTimer();
                                                }
                                                else
                                                {
                                                    MakroAusrichten();
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // When alignment on mode change is disabled, only the saved
                                    // autopilot state is restored and the head stays where it is.
                                    if (!isNormal)
                                    {
                                        if (LastAutoPilotSendInfo.IsAutoPilotAktiv)
                                        {
                                            AutoPilotAktiv = true;
                                        }
                                    }
                                }
                            }

                            OnPropertyChanged(nameof(IsHaltebetrieb));
                            // Sends the zoom state with flag 1, since hold mode is on here.
                            SendeAktuellenZoom((short)(IsHaltebetrieb ? 1 : 0));
                        }
                        else
                        {
                            // Leaving hold mode saves focus and light so a later return can
                            // restore them.
                            if (bd?.KameraFocus != null)
                            {
                                _lastHaltebetriebKameraFocus = bd.KameraFocus.Focus;
                            }
                            if (bd?.KameraLicht != null)
                            {
                                _lastHaltebetriebKameraLicht = bd.KameraLicht.Licht;
                            }

                        }
                    }
                }
                else if (IsNormal)
                {
                    // A repeated set while in normal mode only resumes the mover timer. When the
                    // IsNormal setter clears hold mode this way, its later PauseTimer call pauses
                    // the timer again.
                    KameraHaltebetriebMove.ResumeTimer();
                }
            }
        }

        /// <summary>
        /// Switching on stops the shift timer, clears the other modes, copies the mover position
        /// into LastX and LastY, and ramps the head into swivel posture in the background.
        /// Switching off only stores the flag.
        /// </summary>
        public bool IsSchwenkbetrieb
        {
            get => _isSchwenkenbetrieb;
            set
            {
                if (_isSchwenkenbetrieb != value)
                {
                    // Reports whether the change is blocked, as the other mode setters do.
                    this.KameraModusBlockedChanged?.Invoke(!CanChangeModus);
                    if (CanChangeModus)
                    {
                        _isSchwenkenbetrieb = value;
                        OnPropertyChanged(nameof(IsSchwenkbetrieb));

                        if (IsSchwenkbetrieb)
                        {
                            if (_timerBildShift != null)
                            {
                                _timerBildShift.Stop();
                            }

                            AktCamFlexHDModus = CamFlexHDModus.SCHWENKBETRIEB;
                            IsHaltebetrieb = false;
                            IsEntlasten = false;
                            IsNormal = false;

                            LastX = KameraHaltebetriebMove.AktHalteBetriebX;
                            LastY = KameraHaltebetriebMove.AktHalteBetriebY;
                            if (value)
                            {
                                // Saves whether the autopilot was on so a return to hold mode can
                                // restore it. The autopilot is then switched off and zoom is
                                // allowed.
                                LastAutoPilotSendInfo.IsAutoPilotAktiv = AutoPilotAktiv;

                                AutoPilotAktiv = false;
                                IsZoomErlaubt = true;
                                SetEntlasten(false);
                                KameraHaltebetriebMove.IsCamFlexHalteModus = false;
                            }
                            // Background ramp from the current rear, front and shift vectors to
                            // the swivel target. The rear section goes to zero, the front takes
                            // the total capped at 45, and the remainder becomes picture shift
                            // capped at MaxShiftGrad. For example, a total of 60 gives a front of
                            // 45 and 15 for the shift.
                            _ = Task.Run(() =>
                              {
                                  var hinterwinkelRad = BlickWinkelHinten / 180 * Math.PI;
                                  var vorderwinkelRad = BlickWinkelVorne / 180 * Math.PI;
                                  Vector newGradHinten = new Vector(Math.Cos(hinterwinkelRad), Math.Sin(hinterwinkelRad));
                                  newGradHinten = newGradHinten.AsNormalized() * KnickWinkelHinten;
                                  Vector newGradVorne = new Vector(Math.Cos(vorderwinkelRad), Math.Sin(vorderwinkelRad));
                                  newGradVorne = newGradVorne.AsNormalized() * KnickWinkelVorne;
                                  Vector newShiftGrad = _shiftGrad;

                                  var newMotorPolar = newGradHinten + newGradVorne + newShiftGrad;
                                  var zielGradHinten = new Vector();
                                  var newMotorPolarK1 = newMotorPolar.AsNormalized() * Math.Min(newMotorPolar.Length, 45);
                                  var newMotorPolar2 = newMotorPolar - newMotorPolarK1;
                                  var newMotorPolarK2 = newMotorPolar2.AsNormalized() * Math.Min(newMotorPolar2.Length, this.MaxShiftGrad);

                                  var motorGradDiff = zielGradHinten - newGradHinten;
                                  var motorGradDiff2 = newMotorPolarK1 - newGradVorne;
                                  var shiftPolarDiff = newMotorPolarK2 - newShiftGrad;
                                  // The largest of the three changes sets the duration at 25 ms
                                  // per degree. For example, 20 degrees gives 500 ms, which rounds
                                  // up to 13 steps of 40 ms. A zero change gives zero steps and
                                  // the loop does not run.
                                  var motorGradMax = Enumerable.Max(new[] { motorGradDiff.Length, motorGradDiff2.Length, shiftPolarDiff.Length });

                                  const double Zeitdauer4000Ms_pro_45Grad = 25;
                                  var actionMaxTime = motorGradMax * Zeitdauer4000Ms_pro_45Grad;

                                  const int intervalInMs = 40;
                                  var intervalCount = (int)Math.Ceiling(actionMaxTime / intervalInMs);
                                  var step = motorGradDiff / intervalCount;
                                  var step2 = motorGradDiff2 / intervalCount;
                                  var step3 = shiftPolarDiff / intervalCount;

                                  for (int i = 0; i < intervalCount; i++)
                                  {
                                      Thread.Sleep(intervalInMs);
                                      // Every step checks IsSchwenkbetrieb, so leaving swivel mode
                                      // stops further messages while the loop sleeps out its
                                      // remaining count.
                                      if (IsSchwenkbetrieb)
                                      {
                                          newGradHinten = newGradHinten + step;
                                          newGradVorne = newGradVorne + step2;
                                          newShiftGrad = newShiftGrad + step3;
                                          // Atan2(X, Y) measures the angle from +Y toward +X,
                                          // which matches the Sin/Cos vectors built in
                                          // GetMoveActionKombiniert.
                                          var action = GetMoveActionKombiniert(Math.Atan2(newGradVorne.X, newGradVorne.Y) / Math.PI * 180, newGradHinten.Length, newGradVorne.Length, Math.Atan2(newShiftGrad.X, newShiftGrad.Y) / Math.PI * 180, newShiftGrad.Length * ShiftProGrad, false);
                                          if(action != null)
                                          {
                                            action();
                                          }
                                      }
                                  }

                              });
                        }
                        else
                        {
                            // Switching off, or a blocked change, returns before the mode event
                            // and the zoom message.
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }


                    if (value)
                    {
                        KameraModusChanged?.Invoke();
                    }

                    // Sends flag 0, since hold mode was cleared above.
                    SendeAktuellenZoom((short)(IsHaltebetrieb ? 1 : 0));
                }
            }
        }

        /// <summary>
        /// Switching on clears the other modes, turns off zoom, relieve and autopilot, and parks
        /// the mover at zero with its timer paused. Joystick input in this mode goes through
        /// SetMoveExpo instead.
        /// </summary>
        public bool IsNormal
        {
            get => _isNormal;
            set
            {
                if (_isNormal != value)
                {
                    this.KameraModusBlockedChanged?.Invoke(!CanChangeModus);
                    if (CanChangeModus)
                    {
                        _isNormal = value;
                        OnPropertyChanged(nameof(IsNormal));

                        OnPropertyChanged(nameof(IsVermessenModusAktiv));

                        if (IsNormal)
                        {
                            if (_timerBildShift != null)
                            {
                                _timerBildShift.Stop();
                            }

                            // The mover position is captured here before it is zeroed below.
                            LastX = KameraHaltebetriebMove.AktHalteBetriebX;
                            LastY = KameraHaltebetriebMove.AktHalteBetriebY;

                            AktCamFlexHDModus = CamFlexHDModus.NORMAL;
                            IsHaltebetrieb = false;
                            IsEntlasten = false;
                            IsSchwenkbetrieb = false;

                            if (value)
                            {
                                IsZoomErlaubt = false;
                                SetEntlasten(false);
                                AutoPilotAktiv = false;

                                // The mover stays in CamFlex hold setting but at position zero
                                // with its timer paused.
                                KameraHaltebetriebMove.IsCamFlexHalteModus = true;
                                KameraHaltebetriebMove.AktHalteBetriebX = 0;
                                KameraHaltebetriebMove.AktHalteBetriebY = 0;
                                KameraHaltebetriebMove.PauseTimer();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                    if (value)
                    {
                        KameraModusChanged?.Invoke();
                    }

                    SendeAktuellenZoom((short)(IsHaltebetrieb ? 1 : 0));
                }
            }
        }

        public CamFlexHDModus AktCamFlexHDModus
        {
            get => _aktCamFlexModus;
            private set
            {
                if (_aktCamFlexModus != value)
                {
                    _aktCamFlexModus = value;
                }
            }
        }

        public double VorGefälle { get; set; }

        /// <summary>
        /// Raises VermessenKnickWinkelChange on every change. ResetHalteModus waits for this value
        /// to fall within ±5.
        /// </summary>
        public double Winkel
        {
            get => _winkel;
            set
            {
                if (Math.Abs(_winkel - value) >= double.Epsilon)
                {
                    _winkel = value;

                    if (VermessenKnickWinkelChange != null)
                    {
                        VermessenKnickWinkelChange(_winkel);
                    }

                    OnPropertyChanged(nameof(Winkel));
                }
            }
        }

        /// <summary>
        /// Plain storage, written by joystick input, mode switches and alignment. SetLastX uses it
        /// to compute the change since the previous input.
        /// </summary>
        public double LastX
        {
            get => _lastX;

            set
            {
                _lastX = value;
            }
        }

        public double LastY
        {
            get => _lastY;

            set
            {
                _lastY = value;
            }
        }

        /// <summary>
        /// Maps _bereich and _neigung to a clock hour for the view direction. It returns 0 while
        /// |_winkel| is at most 10, or for any _bereich outside 0..2. Examples: _bereich 1 with
        /// _neigung 30 gives 2, _bereich 2 with 30 gives 10, and _bereich 0 with -5 gives 6.
        /// </summary>
        public int UhrzeitKameraBlickwinkel
        {
            get
            {
                var value = 0;
                // +10auch vom aktuellen wert -10 ausgehend reagiert wird
                if (_winkel > 10 || _winkel < -10)
                {
                    switch (_bereich)
                    {
                        // Area 0 splits only on the sign of the slope: negative gives 6, zero or
                        // positive gives 12.
                        case 0:
                            value = _neigung < 0 ? 6 : 12;
                            break;
                        // Area 1 gives 3 near horizontal, counts down to 12 for steep positive
                        // slopes and up to 6 for steep negative ones; a slope of exactly 0 falls
                        // into the -10..0 band and gives 3.
                        case 1:
                            if (_neigung > 0 && _neigung <= 10)
                            {
                                value = 3;
                            }
                            else if (_neigung > 10 && _neigung <= 45)
                            {
                                value = 2;
                            }
                            else if (_neigung > 45 && _neigung <= 80)
                            {
                                value = 1;
                            }
                            else if (_neigung > 80)
                            {
                                value = 12;
                            }
                            else if (_neigung < -45 && _neigung >= -80)
                            {
                                value = 5;
                            }
                            else if (_neigung < -10 && _neigung >= -45)
                            {
                                value = 4;
                            }
                            else if (_neigung <= 0 && _neigung >= -10)
                            {
                                value = 3;
                            }
                            else if (_neigung < -80)
                            {
                                value = 6;
                            }

                            break;
                        // Area 2 mirrors area 1 on the other side: 9 near horizontal, up through
                        // 10 and 11 to 12, and down through 8 and 7 to 6.
                        case 2:
                            if (_neigung > 0 && _neigung <= 10)
                            {
                                value = 9;
                            }
                            else if (_neigung > 10 && _neigung <= 45)
                            {
                                value = 10;
                            }
                            else if (_neigung > 45 && _neigung <= 80)
                            {
                                value = 11;
                            }
                            else if (_neigung > 80)
                            {
                                value = 12;
                            }
                            else if (_neigung < -45 && _neigung >= -80)
                            {
                                value = 7;
                            }
                            else if (_neigung < -10 && _neigung >= -45)
                            {
                                value = 8;
                            }
                            else if (_neigung <= 0 && _neigung >= -10)
                            {
                                value = 9;
                            }
                            else if (_neigung < -80)
                            {
                                value = 6;
                            }

                            break;
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Raises VermessenBereichChange on every set, even when the value is unchanged.
        /// </summary>
        public BlickwinkelBereiche BlickwinkelBereich
        {
            get { return _blickwinkelBereich; }
            set
            {
                _blickwinkelBereich = value;

                if (VermessenBereichChange != null)
                {
                    VermessenBereichChange(_bereich, _blickwinkelBereich);
                }
            }
        }

        /// <summary>
        /// Raises the same event as BlickwinkelBereich, but only on a real change.
        /// </summary>
        public int Bereich
        {
            get => _bereich;

            set
            {
                if (_bereich != value)
                {
                    _bereich = value;

                    if (VermessenBereichChange != null)
                    {
                        VermessenBereichChange(_bereich, _blickwinkelBereich);
                    }
                }
            }
        }

        public double Neigung
        {
            get => _neigung;

            set
            {
                if (Math.Abs(_neigung - value) >= double.Epsilon)
                {
                    _neigung = value;

                    if (VermessenNeigungChange != null)
                    {
                        VermessenNeigungChange(_neigung);
                    }

                    OnPropertyChanged(nameof(Neigung));
                }
            }
        }

        /// <summary>
        /// During a gyro measurement, reports the absolute angle turned since the start after
        /// wrapping it into -180..180. Example: start 350 and now 10 give -340, which wraps to 20.
        /// No PropertyChanged is raised.
        /// </summary>
        public double WinkelKreisel
        {
            get => _winkelKreisel;

            set
            {
                if (Math.Abs(_winkelKreisel - value) >= double.Epsilon)
                {
                    _winkelKreisel = value;

                    if (VermessenWinkelKreiselChange != null)
                    {
                        if (_isKreiselmessung)
                        {
                            var gemesseneGrad = _winkelKreisel - _kreiselVermessungStartWinkel;

                            if (gemesseneGrad < -180)
                            {
                                gemesseneGrad = gemesseneGrad + 360;
                            }
                            else if (gemesseneGrad > 180)
                            {
                                gemesseneGrad = gemesseneGrad - 360;
                            }

                            VermessenWinkelKreiselChange(Math.Abs(gemesseneGrad));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public double BlickWinkel
        {
            get => _blickWinkel;

            set
            {
                _blickWinkel = value;
                OnPropertyChanged("BlickWinkel");
            }
        }

        public double BlickWinkelHinten
        {
            get => _blickWinkelHinten;

            set
            {
                if (value != _blickWinkelHinten)
                {
                    _blickWinkelHinten = value;
                    OnPropertyChanged("BlickWinkelHinten");
                }
            }
        }

        public double KnickWinkelHinten
        {
            get => _knickWinkelHinten;

            set
            {
                if (value != _knickWinkelHinten)
                {
                    _knickWinkelHinten = value;
                    OnPropertyChanged("KnickWinkelHinten");
                }
            }
        }

        public double BlickWinkelVorne
        {
            get => _blickWinkelVorne;

            set
            {
                if (value != _blickWinkelVorne)
                {
                    _blickWinkelVorne = value;
                    OnPropertyChanged("BlickWinkelVorne");
                }
            }
        }

        public double KnickWinkelVorne
        {
            get => _knickWinkelVorne;

            set
            {
                if (value != _knickWinkelVorne)
                {
                    _knickWinkelVorne = value;
                    OnPropertyChanged("KnickWinkelVorne");
                }
            }
        }

        /// <summary>
        /// Can only be switched on in hold mode; outside it a true is ignored without notice.
        /// Switching off clears _lastAutoPilotState, so the next activation first captures the
        /// current look direction.
        /// </summary>
        public bool AutoPilotAktiv
        {
            get => _autoPilotAktiv;

            set
            {
                if (_autoPilotAktiv != value)
                {
                    if (!IsHaltebetrieb && value)
                    {
                        return;
                    }

                    if (!value)
                    {
                        _lastAutoPilotState = false;
                    }

                    _autoPilotAktiv = value;
                    AutoPilotChanged?.Invoke(value);
                    OnPropertyChanged("AutoPilotAktiv");
                }
            }
        }


        /// <summary>
        /// True in hold or normal mode. Setting it only switches hold mode.
        /// </summary>
        public override bool IsVermessenModusAktiv
        {
            get => IsHaltebetrieb || IsNormal;

            set
            {
                IsHaltebetrieb = value;
            }

        }

        /// <summary>
        /// Only swivel mode allows changing the station view angle.
        /// </summary>
        public override bool IsChangeStationierungBlickwinkel
        {
            get => IsSchwenkbetrieb;
        }

        public bool IsNormalAktiviert
        {
            get => _isNormalAktiviert;
            set
            {
                _isNormalAktiviert = value;
                OnPropertyChanged(nameof(IsNormalAktiviert));
            }
        }

        public double RichtungsWinkel
        {
            get => _richtungsWinkel;

            set
            {
                _richtungsWinkel = value;
            }
        }

        public double Len
        {
            get => _len;

            set
            {
                _len = value;
            }
        }

        /// <summary>
        /// Every change recomputes both temperature flags before notifying.
        /// </summary>
        public double Temperatur
        {
            get => _temperatur;

            set
            {
                if (_temperatur != value)
                {
                    _temperatur = value;
                    UpdateIsTemperaturZuHoch();
                    OnPropertyChanged(nameof(Temperatur));
                }
            }
        }

        /// <summary>
        /// Every change recomputes the humidity flag before notifying.
        /// </summary>
        public double Feuchtigkeit
        {
            get => _feuchtigkeit;

            set
            {
                if (_feuchtigkeit != value)
                {
                    _feuchtigkeit = value;
                    UpdateIsFeuchtigkeitZuHoch();
                    OnPropertyChanged(nameof(Feuchtigkeit));
                }
            }
        }

        public bool IsTemperaturKritisch
        {
            get { return _isTemperaturKritisch; }
            private set
            {
                if (_isTemperaturKritisch != value)
                {
                    _isTemperaturKritisch = value;
                    OnPropertyChanged(nameof(IsTemperaturKritisch));
                }
            }
        }

        public bool IsTemperaturZuHoch
        {
            get { return _isTemperaturZuHoch; }
            private set
            {
                if (_isTemperaturZuHoch != value)
                {
                    _isTemperaturZuHoch = value;
                    OnPropertyChanged(nameof(IsTemperaturZuHoch));
                }
            }
        }

        public bool IsFeuchtigkeitZuHoch
        {
            get { return _isFeuchtigkeitZuHoch; }
            private set
            {
                if (_isFeuchtigkeitZuHoch != value)
                {
                    _isFeuchtigkeitZuHoch = value;
                    OnPropertyChanged(nameof(IsFeuchtigkeitZuHoch));
                }
            }
        }

        public override double FieldOfView => 48;

        /// <summary>
        /// Private accessor for the snapshot; the object itself is never replaced, only its fields
        /// change.
        /// </summary>
        private LastAutoPilotSendInfos LastAutoPilotSendInfo
        {
            get => _lastAutoPilotSendInfo;
        }

        /// <summary>
        /// Stops the shift timer's wind-down without touching the offsets.
        /// </summary>
        public void StoppeBildShiftTimer()
        {
            if(_timerBildShift != null)
            {
                _timerBildShift.Stop();
            }
        }

        /// <summary>
        /// The corrected value removes the fixed upward alignment shift; the actual value does not.
        /// </summary>
        public override Vector ShiftInGradCorrected => GetNullPunktCorrectedShift();
        public override Vector ShiftInGradActual => GetShiftGrad();

        /// <summary>
        /// Converts the stored shift direction and pixels into a degree vector in head coordinates
        /// by subtracting the picture rotation. Example: ShiftPixel 86.8 at StandardZoom 1 gives
        /// 8.68 px per degree, so the vector is 10 degrees long.
        /// </summary>
        protected override Vector GetShiftGrad()
        {
            var trueAngle = NormalizeWinkel(-_bildRotationCurrent - ShiftRichtungWinkelGrad, -180, 180);
            var bogenmaß = trueAngle / 180 * Math.PI;
            return new Vector(Math.Sin(bogenmaß), Math.Cos(bogenmaß)).AsNormalized() * (ShiftPixel / ShiftProGrad);
        }

        protected override Vector GetNullPunktCorrectedShift()
        {
            var shift = GetShiftGrad();
            // While ShiftNachObenAktiv is set, subtracts the fixed 10-degree upward shift, rotated
            // with the picture, and caps the result at MaxShiftGrad.
            if (ShiftNachObenAktiv)
            {
                var fix = -_bildRotationCurrent / 180 * Math.PI;
                Vector fixedShift = new Vector(Math.Sin(fix), Math.Cos(fix));
                fixedShift = fixedShift.AsNormalized() * AusrichtenSteigungGrad;

                shift = shift - fixedShift;
                if (shift.Length > MaxShiftGrad)
                {
                    shift = shift.AsNormalized() * MaxShiftGrad;
                }
            }
            return shift;
        }

        /// <summary>
        /// Pixels of shift per degree. At StandardZoom 1 this is 8.68, so the 300 px limit gives a
        /// MaxShiftGrad of about 34.6 degrees.
        /// </summary>
        private double ShiftProGrad => 8.68 / StandardZoom;
        private double MaxShiftPixel => 300;
        private double MaxShiftGrad => MaxShiftPixel / ShiftProGrad;
        private double ShiftRichtungWinkelGrad { get; set; }
        private double ShiftPixel { get; set; }
        private double AusrichtenSteigungGrad => 10;

        /// <summary>
        /// A real change recomputes the rotation target; the timer then eases toward it.
        /// </summary>
        public override double PlanVerdrehung
        {
            get => base.PlanVerdrehung;
            set
            {
                if (base.PlanVerdrehung != value)
                {
                    base.PlanVerdrehung = value;
                    UpdateVerdrehung();
                }
            }
        }
        /// <summary>
        /// Recomputes the rotation target on every set, even when the value is unchanged.
        /// </summary>
        public override double CustomNorthRotation
        {
            get => base.CustomNorthRotation;
            set
            {
                base.CustomNorthRotation = value;
                UpdateVerdrehung();
            }
        }

        /// <summary>
        /// Keeps the first value ever set as _initialKameraRotation. Outside the fall pipe this
        /// value is itself the rotation target.
        /// </summary>
        public override float KameraRotation
        {
            get => base.KameraRotation;
            set
            {
                if (_initialKameraRotation == null)
                {
                    _initialKameraRotation = value;
                }
                base.KameraRotation = value;
                UpdateVerdrehung();
            }
        }

        /// <summary>
        /// Entering the fall pipe recomputes the rotation target. Leaving it does not, so the
        /// fall-pipe target stays until the next rotation, plan or north change.
        /// </summary>
        public override bool IsInFallRohr
        {
            get => base.IsInFallRohr;
            protected set
            {
                if (base.IsInFallRohr != value)
                {
                    base.IsInFallRohr = value;
                    if (base.IsInFallRohr && _initialKameraRotation == null)
                    {
                        _initialKameraRotation = KameraRotation;
                    }

                    if (base.IsInFallRohr)
                    {
                        UpdateVerdrehung();
                    }
                }
            }
        }
        
        /// <returns>tatsächlichen Bild-Shift in Grad</returns>
        public Vector IstShiftGrad
        {
            // Built from the stored direction and pixels without the rotation correction that
            // GetShiftGrad applies.
            get
            {
                var shiftWinkel = ShiftRichtungWinkelGrad;
                var bogenmaß = shiftWinkel / 180 * Math.PI;
                return new Vector(Math.Sin(bogenmaß), Math.Cos(bogenmaß)).AsNormalized() * (ShiftPixel / ShiftProGrad);
            }
        }

        /// <returns>tatsächlichen Motor-Winkel in Grad</returns>
        public Vector IstMotorGrad
        {
            // Uses the average of the front and rear view angles as direction and the sum of the
            // bends as length. Example: view angles 90 and 90 with bends 10 and 20 give a vector
            // of length 30 along (0, 1).
            get
            {
                var avgWinkelGrad = (BlickWinkelVorne + BlickWinkelHinten) / 2;
                var length = (KnickWinkelVorne + KnickWinkelHinten); //gesamt
                var bogenmaß = avgWinkelGrad / 180 * Math.PI;

                return new Vector(Math.Cos(bogenmaß), Math.Sin(bogenmaß)).AsNormalized() * length;
            }
        }

        /// <summary>
        /// When on, any off-centre stick input in relieve mode switches to hold mode through
        /// ChangeEntlastenToHaltebetrieb instead of moving the head.
        /// </summary>
        public bool JoystickDeaktiviertEntlasten
        {
            get => _joystickDeaktiviertEntlasten;
            set
            {
                if (_joystickDeaktiviertEntlasten != value)
                {
                    _joystickDeaktiviertEntlasten = value;
                }
            }
        }

        /// <summary>
        /// Snapshot of the last hold-mode move made while the autopilot was on, plus the autopilot
        /// flag that swivel mode saves. The hold-mode setter replays it.
        /// </summary>
        private class LastAutoPilotSendInfos
        {

            public double RichtungsWinkelGrad { get => _richtungsWinkelGrad; set => _richtungsWinkelGrad = value; }
            public double KnickWinkelGesamtGrad { get => _knickWinkelGesamtGrad; set => _knickWinkelGesamtGrad = value; }
            public double BildShiftRichtungsWinkelGrad { get => _bildShiftRichtungsWinkelGrad; set => _bildShiftRichtungsWinkelGrad = value; }
            public double BildShiftPixel { get => _bildShiftPixel; set => _bildShiftPixel = value; }
            public float KameraHaltebetriebMove_OffsetX { get => _kameraHaltebetriebMove_OffsetX; set => _kameraHaltebetriebMove_OffsetX = value; }
            public float KameraHaltebetriebMove_OffsetY { get => _kameraHaltebetriebMove_OffsetY; set => _kameraHaltebetriebMove_OffsetY = value; }
            public bool IsAutoPilotAktiv { get => _isAutoPilotAktiv; set => _isAutoPilotAktiv = value; }

            private bool _isAutoPilotAktiv;
            private double _richtungsWinkelGrad;
            private double _knickWinkelGesamtGrad;
            private double _bildShiftRichtungsWinkelGrad;
            private double _bildShiftPixel;
            private float _kameraHaltebetriebMove_OffsetX;
            private float _kameraHaltebetriebMove_OffsetY;
        }

        #region Methods

        private void SetEntlasten(bool entlasten)
        {
            // Builds the relieve message for this device's address and sends it on the bus.
            CANMsg canMsg = bd.CanMessageProviderHD.GetEntlastenMessageCamFlexHD(entlasten);
            canMsg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(canMsg);
        }

        private void _timerBildShift_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stops at the start of every tick and restarts at the end only if work remains, so
            // ticks never overlap.
            _timerBildShift.Stop();

            var isSet = SetzeOffsets();
            // Counts the shift down by _tickProInterval and never goes below 0.
            var newBildShift = _lastBildShift - _tickProInterval;
            if (newBildShift < 0)
            {
                newBildShift = 0;
            }

            if (_zielZoom == 1)
            {
                // Sends bends of 0 together with the reduced shift in direction _richtungsWinkel.
                // The action stores the new shift truncated to a short, so fractional remainders
                // are dropped.
                GetMoveActionKombiniert(_richtungsWinkel, 0, 0, _richtungsWinkel, newBildShift, false)();
            }

            var tickProIntervalGültig = true;
            if (double.IsNaN(_tickProInterval) || double.IsInfinity(_tickProInterval))
            {
                tickProIntervalGültig = false;
            }

            // Keeps ticking while the rate is valid and shift remains, or while the offsets have
            // not reached their targets; && binds tighter than ||. When it stops, it clears
            // ModusChanged and zeroes the offsets.
            if (tickProIntervalGültig && _lastBildShift > 0 || !isSet)
            {
                _timerBildShift.Start();
            }
            else
            {
                ModusChanged = false;
                OffsetX = 0;
                OffsetY = 0;
            }

            PublishZoomChanged();
        }

        /// <summary>
        /// Moves each offset one _tickIncrement toward its target without overshooting and snaps on
        /// the last step. It returns true once both offsets match. Example: OffsetX 5, target 0 and
        /// step 1.8 go 3.2, then 1.4, then 0.
        /// </summary>
        private bool SetzeOffsets()
        {
            var isSet = false;

            var offsetIntervallX = OffsetX - _zielOffsetX;
            var offsetIntervallY = OffsetY - _zielOffsetY;

            // Wichtig die Offset setzung von Integer auf Float umzustellen hat das floackern der Vefärbung beim schwenken behoben

            if (offsetIntervallX > 0)
            {
                if (OffsetX - (float)_tickIncrement >= _zielOffsetX)
                {
                    OffsetX = OffsetX - (float)_tickIncrement;
                }
                else
                {
                    OffsetX = _zielOffsetX;
                }
            }
            else if (offsetIntervallX < 0)
            {
                if (OffsetX + (float)_tickIncrement <= _zielOffsetX)
                {
                    OffsetX = OffsetX + (float)_tickIncrement;
                }
                else
                {
                    OffsetX = _zielOffsetX;
                }
            }

            if (offsetIntervallY > 0)
            {
                if (OffsetY - (float)_tickIncrement >= _zielOffsetY)
                {
                    OffsetY = OffsetY - (float)_tickIncrement;
                }
                else
                {
                    OffsetY = _zielOffsetY;
                }
            }
            else if (offsetIntervallY < 0)
            {
                if (OffsetY + (float)_tickIncrement <= _zielOffsetY)
                {
                    OffsetY = OffsetY + (float)_tickIncrement;
                }
                else
                {
                    OffsetY = _zielOffsetY;
                }
            }

            // Exact float comparison is reliable here because the final step assigns the target
            // directly.
            if ((OffsetX == _zielOffsetX) && (OffsetY == _zielOffsetY))
            {
                isSet = true;
            }

            PublishZoomChanged();
            return isSet;
        }

        /// <summary>
        /// Steers only when the autopilot is on, hold mode is active and at least
        /// _autoPilotMillisecondsEllapsed ms have passed since the last manual input. The first
        /// update after activation or manual input captures the current look direction as the
        /// destination; later updates correct toward it.
        /// </summary>
        private void _autoPilot_InfoChanged(Vector3D physicalCameraDirection, Vector3D destinationDirection, Vector direction2D, Vector correctionDirection2D, 
            double winkelGrad, Vector3D currentLookDirectionActual, Vector3D physicalXAxis, Vector3D physicalYAxis)
        {
            var localNow = DateTime.UtcNow;
            var moveSinceLastInput = localNow - _lastManualInput;
            if (AutoPilotAktiv && localNow > _lastManualInput)
            {
                if (moveSinceLastInput.TotalMilliseconds >= _autoPilotMillisecondsEllapsed)
                {
                    if (IsHaltebetrieb)
                    {
                        // Once the autopilot acts, later waits after manual input drop back to 500
                        // ms.
                        _autoPilotMillisecondsEllapsed = 500;
                        var changed = true;
                        // changed is always true, so this branch runs exactly when
                        // _lastAutoPilotState was false.
                        if (_lastAutoPilotState != changed && changed)
                        {
                            _lastAutoPilotState = changed;
                            _autoPilot.SetDestinationDirection(currentLookDirectionActual);
                            return;
                        }
                        else 
                        {
                            _autoPilotGeradeAktiv = true;

                            // Within 0.1 degrees of the destination nothing is sent.
                            // Vector3D.AngleBetween returns degrees.
                            if (Vector3D.AngleBetween(destinationDirection, currentLookDirectionActual) < 0.1)
                            {
                                return;
                            }

                            // Converts the 2D correction direction into a shift angle, using the
                            // same Atan2(X, Y) convention, minus the current picture rotation.
                            var newShiftWinkel = Math.Atan2(correctionDirection2D.X, correctionDirection2D.Y) / Math.PI * 180 - _bildRotationCurrent;
                            var newShift2D = new Vector(Math.Sin(newShiftWinkel / 180 * Math.PI), Math.Cos(newShiftWinkel / 180 * Math.PI));

                            newShift2D = newShift2D.AsNormalized() * winkelGrad;
                            // The shift part is the correction capped at MaxShiftGrad.
                            var newShift2DNormalized = newShift2D.AsNormalized() * Math.Min(newShift2D.Length, MaxShiftGrad);
                            var newMotorGrad2D = IstMotorGrad;
                            var maxShiftOverlapp = 10;
                            // Outside the fall pipe, any correction beyond 10 degrees adds a
                            // quarter of the excess to the motor vector, capped at 90. Example: 30
                            // degrees gives an excess of 20 and 5 degrees more bend.
                            if (newShift2D.Length > maxShiftOverlapp && !IsInFallRohr)
                            {
                                var overhead = newShift2D.Length - maxShiftOverlapp;
                                newMotorGrad2D = newMotorGrad2D + (newShift2D.AsNormalized() * overhead) * 0.25;
                                
                                newMotorGrad2D = newMotorGrad2D.AsNormalized() * Math.Min(newMotorGrad2D.Length, 90);
                            }
                            if (IsInFallRohr)
                            {
                                // In the fall pipe, motor bends under 12 degrees are dropped to
                                // zero.
                                if (newMotorGrad2D.Length < 12)
                                {
                                    newMotorGrad2D = new Vector();
                                }
                            }

                            // Motor degrees become percent of 90, so 45 becomes 50, and are sent
                            // as autopilot input.
                            var motorProzent = newMotorGrad2D / 90 * 100;
                            MoveRaumKoordinaten(motorProzent.X, motorProzent.Y, true, Math.Atan2(newShift2DNormalized.X, newShift2DNormalized.Y) / Math.PI * 180, newShift2DNormalized.Length * ShiftProGrad);
                            return;
                        }

                    }
                }
            }

            // Reached only when no steering happened; the two early returns above leave the flag
            // as it was.
            _autoPilotGeradeAktiv = false;
        }


        private void _kameraDigitalZoom_ZoomFinished()
        {
            // Sends the finished zoom with the current hold-mode flag.
            SendeAktuellenZoom((short)(IsHaltebetrieb ? 1 : 0));
        }

        /// <summary>
        /// Null fields leave the stored state unchanged. This writes the private _isInFallRohr
        /// field, not the IsInFallRohr property. The rotation angle goes out over CAN only while
        /// the last reported state is inside the fall pipe.
        /// </summary>
        public void OnEventHandler(HDKameraIsInFallRohrChanged e)
        {
            if (e.IsInFallRohr != null)
            {
                _isInFallRohr = e.IsInFallRohr.Value;
            }

            if (_isInFallRohr)
            {
                if (e.DrehWinkel != null)
                {
                    var msg = _canMessageProviderHD.SendDrehWinkelFallRohr(e.DrehWinkel.Value);
                    msg.IP_ADDRESS = (uint)IPAdresse;
                    bd.SendToCan(msg);
                }
            }
        }

        /// <summary>
        /// Measuring mode on this head means hold mode.
        /// </summary>
        public override void SetzeVermessenModus()
        {
            IsHaltebetrieb = true;
        }
        /// <summary>
        /// Fixed-position mode on this head means swivel mode.
        /// </summary>
        public override void SetzeFeststellungModus()
        {
            IsSchwenkbetrieb = true;
        }

        #region Temperatur und Feuchtigkeit

        private void UpdateIsTemperaturZuHoch()
        {
            // Above 60 both flags are set; above 50 only the critical flag. So 55 and exactly 60
            // both give critical only.
            if (Temperatur > 60)
            {
                IsTemperaturZuHoch = true;
                IsTemperaturKritisch = true;
            }
            else if (Temperatur > 50)
            {
                IsTemperaturZuHoch = false;
                IsTemperaturKritisch = true;
            }
            else
            {
                IsTemperaturZuHoch = false;
                IsTemperaturKritisch = false;
            }
        }

        private void UpdateIsFeuchtigkeitZuHoch()
        {
            // Exactly 80 does not count as too high.
            if (Feuchtigkeit > 80)
            {
                IsFeuchtigkeitZuHoch = true;
            }
            else
            {
                IsFeuchtigkeitZuHoch = false;
            }
        }

        #endregion

        public event Action<bool> CameraMoved;
        public event EventVermessenBereichChange VermessenBereichChange;
        public event EventVermessenNeigungChange VermessenNeigungChange;
        public event EventVermessenWinkelKreiselChange VermessenWinkelKreiselChange;
        public event Action<bool> KreiselVermessungStartEnd;

        public event Action KameraModusChanged;
        public event EventVermessenKnickWinkelChange VermessenKnickWinkelChange;
        public event Action AusrichtenError;
        public event Action<bool> AutoPilotChanged;
        public event Action<bool> IsAutoPilotEnabledChanged;
        public event Action<bool> KameraModusBlockedChanged;

        /// <summary>
        /// 0 selects hold mode and 1 selects normal mode, and each also sets IsNormalAktiviert. Any
        /// other value is ignored.
        /// </summary>
        public override void SetzeKameraModus(int modus)
        {
            switch (modus)
            {
                case 0:
                    IsHaltebetrieb = true;
                    IsNormalAktiviert = false;
                    break;
                case 1:
                    IsNormal = true;
                    IsNormalAktiviert = true;
                    break;
            }
        }

        private void OnCameraMoved(bool joystick)
        {
            // The argument is true for joystick moves and false for autopilot moves.
            CameraMoved?.Invoke(joystick);
        }


        public void SetMoveX(sbyte value)
        {
            // All four SetMoveX/SetMoveY overloads go through SetLastX or SetLastY; sbyte values
            // widen to double.
            SetLastX(value);
        }

        public void SetMoveY(sbyte value)
        {
            SetLastY(value);
        }

        public void SetMoveY(double value)
        {
            SetLastY(value);
        }

        public void SetMoveX(double value)
        {
            SetLastX(value);
        }

        /// <summary>
        /// Stores Y, copies it to the mover, and in normal mode turns the change since the last Y
        /// into an expo move. The change is computed before LastY is overwritten.
        /// </summary>
        private void SetLastY(double value)
        {
            if (_ignoreMoveXY)
            {
                return;
            }

            var change = value - LastY;

            LastY = value;
            if (_isHaltebetrieb || _isSchwenkenbetrieb)
            {
                Log();
            }
            KameraHaltebetriebMove.LastY = LastY;
            if (IsNormal)
            {
                SetMoveExpo(LastX, LastY, 0, change);
            }
        }

        /// <summary>
        /// Same as SetLastY for the X axis.
        /// </summary>
        private void SetLastX(double value)
        {
            if (_ignoreMoveXY)
            {
                return;
            }

            var change = value - LastX;

            LastX = value;
            if (_isHaltebetrieb || _isSchwenkenbetrieb)
            {
                Log();
            }
            KameraHaltebetriebMove.LastX = LastX;
            if (IsNormal)
            {
                SetMoveExpo(LastX, LastY, change, 0);
            }
        }

        /// <summary>
        /// Reports false while ForceAutoPilotDisabled is set; otherwise reports whether hold mode
        /// is on.
        /// </summary>
        public void UpdateAutoPilotEnabled()
        {
            if (ForceAutoPilotDisabled)
            {
                IsAutoPilotEnabledChanged?.Invoke(false);
            }
            else
            {
                IsAutoPilotEnabledChanged?.Invoke(IsHaltebetrieb);
            }
        }


        /// <summary>
        /// Appends a diagnostic line to a Log.txt under CommonApplicationData, but only when the
        /// mover is not active. A missing mover timer is logged and the method returns.
        /// </summary>
        private void Log()
        {
            if (!KameraHaltebetriebMove.IsActive)
            {
                using (StreamWriter sw = new StreamWriter(Path.Combine(Environment.GetFolderPath(
                                                  Environment.SpecialFolder.CommonApplicationData), "Renveno GmbH", "Log.txt"), true))
                {
                    string tmpString = DateTime.Now.ToString();

                    if (KameraHaltebetriebMove.TimerHaltebetriebMove == null)
                    {
                        sw.WriteLine("KameraHaltebetriebMove.TimerHaltebetriebMove == null ---- " + tmpString);
                        return;
                    }

                    if (!KameraHaltebetriebMove.TimerHaltebetriebMove.Enabled)
                    {
                        if (IsHaltebetrieb)
                        {
                            sw.WriteLine("KameraHaltebetriebMove.TimerHaltebetriebMove.Enabled >>>>> IsHaltebetrieb ---- "
                                        + KameraHaltebetriebMove.TimerHaltebetriebMove.Enabled.ToString() + " ----- " + tmpString);
                        }
                        else if (IsSchwenkbetrieb)
                        {
                            sw.WriteLine("KameraHaltebetriebMove.TimerHaltebetriebMove.Enabled >>>>> IsSchwenkbetrieb ---- "
                                        + KameraHaltebetriebMove.TimerHaltebetriebMove.Enabled.ToString() + " ----- " + tmpString);
                        }
                        else if (IsEntlasten)
                        {
                            sw.WriteLine("KameraHaltebetriebMove.TimerHaltebetriebMove.Enabled >>>>> IsEntlasten ---- "
                                        + KameraHaltebetriebMove.TimerHaltebetriebMove.Enabled.ToString() + " ----- " + tmpString);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Input is ignored while switching. The view angle of the more bent section, together with
        /// the summed bend as radius, sets where hold mode starts. Example: a total of 20 at angle
        /// 90 rotates (20, 0) to (0, 20).
        /// </summary>
        public void ChangeEntlastenToHaltebetrieb()
        {
            _ignoreMoveXY = true;
            SetzeVermessenModus();
            LastX = 0;
            LastY = 0;

            var blickwinkel = 0d;
            if (KnickWinkelVorne > KnickWinkelHinten)
            {
                blickwinkel = BlickWinkelVorne;
            }
            else
            {
                blickwinkel = BlickWinkelHinten;
            }

            var groesserKnickwinkel = KnickWinkelHinten + KnickWinkelVorne;
            Point point = new Point(groesserKnickwinkel, 0);
            var rt = new RotateTransform(blickwinkel);
            var rotatedPoint = rt.Transform(point);
            // The mover receives the start position without triggering its own move; the flag set
            // next forces it to apply the values.
            KameraHaltebetriebMove.SetHalteBetriebValues(rotatedPoint.X, rotatedPoint.Y, false);
            KameraHaltebetriebMove.ForceHalteBetriebValuesChanged = true;
            _ignoreMoveXY = false;
        }

        /// <param name="motorRichtungsWinkelGrad">wenn null, dann keine Änderung</param>
        /// <param name="knickWinkelHintenGrad">wenn null, dann keine Änderung</param>
        /// <param name="knickWinkelVorneGrad">wenn null, dann keine Änderung</param>
        /// <param name="bildShiftRichtungsWinkelGrad">wenn null, dann keine Änderung</param>
        /// <param name="bildShiftPixel">wenn null, dann keine Änderung</param>
        private Action GetMoveActionKombiniert(double? motorRichtungsWinkelGrad, double? knickWinkelHintenGrad, double? knickWinkelVorneGrad,
            double? bildShiftRichtungsWinkelGrad, double? bildShiftPixel, bool autopilot)
        {
            // Returns a deferred action, so nothing is sent until it is invoked. The shift part
            // and the bend part each go out only when all of their values are given. Afterwards
            // the stored vectors are combined into the values handed to the hold-mode mover.
            return () =>
            {
                _ = _motorGradHinten;
                _ = _motorGradVorne;
                _ = _shiftGrad;

                //Wenn Shift gesendet wird...
                if (bildShiftRichtungsWinkelGrad.HasValue && bildShiftPixel.HasValue)
                {
                    //... per CAN werden die Werte skaliert und als short versendet.
                    var shiftRichtungsWinkelGrad = (short) (bildShiftRichtungsWinkelGrad.Value*10);
                    // The direction is sent in tenths of a degree, so 12.3 becomes 123. The pixels
                    // are clamped to 0..300 and then truncated.
                    var shiftPixel = (short) Math.Min(300, Math.Max(0, bildShiftPixel.Value));
                    var shiftMsg = _canMessageProviderHD.GetCamFlexHD_Schwenken_Neu(0, 0, shiftRichtungsWinkelGrad, shiftPixel);
                    shiftMsg.IP_ADDRESS = (uint) IPAdresse;
                    bd.SendToCan(shiftMsg);

                    _lastBildShift = shiftPixel;
                    ShiftRichtungWinkelGrad = bildShiftRichtungsWinkelGrad.Value;
                    ShiftPixel = bildShiftPixel.Value;

                    var shiftBogenmaß = bildShiftRichtungsWinkelGrad.Value / 180 * Math.PI;
                    var shift = new Vector(Math.Sin(shiftBogenmaß), Math.Cos(shiftBogenmaß));
                    // Stores the shift as a degree vector in the Sin/Cos convention, where angle 0
                    // points along +Y.
                    shift = shift.AsNormalized()*(bildShiftPixel.Value/ShiftProGrad);
                    _shiftGrad = shift;
                }
                
                //Wenn Knickwinkel gesendet wird...
                if (motorRichtungsWinkelGrad.HasValue && knickWinkelHintenGrad.HasValue && knickWinkelVorneGrad.HasValue)
                {
                    //... per CAN werden die default unit16 werte versendet
                    var richtung = (short) (motorRichtungsWinkelGrad.Value*10);
                    // Bends are sent in tenths of a degree, so 22.5 becomes 225.
                    var winkelHinten = (short) (knickWinkelHintenGrad.Value*10);
                    var winkelVorne = (short) (knickWinkelVorneGrad.Value*10);
                    var pivotMsg = _canMessageProviderHD.GetCamFlexHD_Schwenken(richtung, winkelHinten, winkelVorne, 0);
                    pivotMsg.IP_ADDRESS = (uint) IPAdresse;
                    bd.SendToCan(pivotMsg);
                    // CameraMoved receives true for manual moves and false for autopilot moves.
                    OnCameraMoved(!autopilot);

                    var motorRichtungBogenmaß = motorRichtungsWinkelGrad.Value/180*Math.PI;
                    var motorRichtung = new Vector(Math.Sin(motorRichtungBogenmaß), Math.Cos(motorRichtungBogenmaß));
                    _motorGradHinten = motorRichtung.AsNormalized()*knickWinkelHintenGrad.Value;
                    // Both sections share the motor direction and differ only in length.
                    _motorGradVorne = motorRichtung.AsNormalized()*knickWinkelVorneGrad.Value;
                }

                var aStatusGes = _motorGradHinten + _motorGradVorne + _shiftGrad;
                var c = (IsSchwenkbetrieb? 45 : 90) + MaxShiftGrad;
                var p = aStatusGes / c * 100;
                // Mover values in percent: in swivel mode the front bend of 45, so 22.5 gives 50;
                // otherwise the sum of both bends out of 90.
                var pHinten = IsSchwenkbetrieb ? (_motorGradVorne / 45 * 100) : ((_motorGradHinten + _motorGradVorne) / 90 * 100);
                KameraHaltebetriebMove.SetHalteBetriebValues(pHinten.X, pHinten.Y, true);
            };
        }
        public void ResetHalteModus()
        {
            // Forces the hold-mode logic even when hold mode is already on, then blocks the
            // calling thread until Winkel is within ±5 before clearing the flag.
            _forceHalteBetrieb = true;
            IsHaltebetrieb = true;
            while(Winkel > 5 || Winkel < -5) {}
            _forceHalteBetrieb = false;

        }

        /// <param name="x">Bereich von -100 bis 100</param>
        /// <param name="y">Bereich von -100 bis 100</param>
        public void SetMove(sbyte x, sbyte y)
        {
            // Joystick input, marked as manual so that the autopilot waits.
            MoveRaumKoordinaten(x, y, false);
        }

        /// <param name="x">Bereich von -100 bis 100</param>
        /// <param name="y">Bereich von -100 bis 100</param>
        private void MoveRaumKoordinaten(double x, double y, bool? autoPilot = null, double? shiftRichtungGrad = null, double? shiftPixel = null)
        {
            // false marks manual input, which restarts the autopilot wait and forces a recapture
            // of the destination. null does neither, but still counts as autopilot when passed on
            // below.
            if (autoPilot == false)
            {
                _lastManualInput = DateTime.UtcNow;
                _lastAutoPilotState = false;
            }
            // With the joystick-deactivation option on, any off-centre input in relieve mode only
            // switches to hold mode and sends no move.
            if (IsEntlasten && JoystickDeaktiviertEntlasten)
            {
                if (x != 0 || y != 0)
                {
                    ChangeEntlastenToHaltebetrieb();
                    return;
                }
            }

            var richtungsWinkel = 0.0;
            var len = 0.0;
            GetRichtungsWinkelLen(x, y, out richtungsWinkel, out len);

            // A centred stick keeps the last direction and length.
            if (x != 0 || y != 0)
            {
                RichtungsWinkel = richtungsWinkel;
                Len = len;
            }
            // Worked out now but applied only after the action has run.
            var shiftNachObenAktiv = !IsInFallRohr;

            Action action = null;

            switch (AktCamFlexHDModus)
            {
                case CamFlexHDModus.HALTEBETRIEB:
                    // Hold mode gives 45% of the length to each section, so full stick (0, 100)
                    // gives 45 and 45. A diagonal of (100, 100) has length about 141 and gives
                    // about 63.6 each.
                    action = GetMoveActionKombiniert(richtungsWinkel, len * 0.45, len * 0.45, shiftRichtungGrad ?? richtungsWinkel, shiftPixel ?? 0, autopilot: autoPilot ?? true);

                    // Saves what is needed to replay this move when hold mode returns. The 0.9
                    // total equals the sum of the two 0.45 bends.
                    if (AutoPilotAktiv)
                    {
                        LastAutoPilotSendInfo.RichtungsWinkelGrad = richtungsWinkel;
                        LastAutoPilotSendInfo.KnickWinkelGesamtGrad = len * 0.9;
                        LastAutoPilotSendInfo.BildShiftRichtungsWinkelGrad = shiftRichtungGrad ?? richtungsWinkel;
                        LastAutoPilotSendInfo.BildShiftPixel = shiftPixel ?? 0;
                        LastAutoPilotSendInfo.KameraHaltebetriebMove_OffsetX = KameraHaltebetriebMove.OffsetX;
                        LastAutoPilotSendInfo.KameraHaltebetriebMove_OffsetY = KameraHaltebetriebMove.OffsetY;
                    }

                    OffsetX = KameraHaltebetriebMove.OffsetX;
                    OffsetY = KameraHaltebetriebMove.OffsetY;
                    break;
                case CamFlexHDModus.SCHWENKBETRIEB:
                    // Swivel mode bends only the front section.
                    action = GetMoveActionKombiniert(richtungsWinkel, 0, len * 0.45, shiftRichtungGrad ?? richtungsWinkel, shiftPixel ?? 0, autopilot: autoPilot ?? true);

                    OffsetX = KameraHaltebetriebMove.OffsetX;
                    OffsetY = KameraHaltebetriebMove.OffsetY;
                    break;
                case CamFlexHDModus.NORMAL:
                    action = GetMoveActionKombiniert(richtungsWinkel, len * 0.45, len * 0.45, shiftRichtungGrad ?? richtungsWinkel, shiftPixel ?? 0, autopilot: autoPilot ?? true);

                    OffsetX = KameraHaltebetriebMove.OffsetX;
                    OffsetY = KameraHaltebetriebMove.OffsetY;
                    break;
            }

            PublishZoomChanged();

            if(action != null)
            {
                action();
            }

            ShiftNachObenAktiv = shiftNachObenAktiv;
        }

        /// <summary>
        /// The angle is measured from +Y toward +X: (0, 100) gives 0, (100, 0) gives 90 and (0,
        /// -100) gives 180. len is the Euclidean length, so (60, 80) gives 100.
        /// </summary>
        public void GetRichtungsWinkelLen(double x, double y, out double richtungsWinkel, out double len)
        {
            richtungsWinkel = Math.Atan2(x, y) * 180 / Math.PI;
            len = Math.Sqrt(x * x + y * y);
        }

        public void Dispose()
        {
            // Set first so that the delayed start-up alignment is skipped.
            _isDisposing = true;
            EventAggregator.EventAggregator.Instance.Unsubscribe(this);
            KameraDigitalZoom.ZoomFinished -= _kameraDigitalZoom_ZoomFinished;
            _autoPilot.InfoChanged -= _autoPilot_InfoChanged;
            _bildVerdrehungTimer.Elapsed -= _bildVerdrehungTimer_Elapsed;
            _autoPilot.Dispose();

            // Zoom and offsets are reset before the mover and rotation timer are disposed.
            Zoom = 1f;
            OffsetX = OffsetY = 0;

            KameraHaltebetriebMove?.Dispose();
            _bildVerdrehungTimer?.Dispose();
            _timerBildShift?.Stop();
        }

        /// <summary>
        /// Expo input adds to the current shift instead of bending the head further. In the fall
        /// pipe, a change of 100 adds 90 degrees, capped at MaxShiftGrad, and the motor stays at
        /// the last values from outside the pipe. That branch returns before those values are
        /// stored.
        /// </summary>
        public void SetMoveExpo(double x, double y, double changeX, double changeY)
        {
            if (_ignoreMoveXY)
            {
                return;
            }
            if (IsInFallRohr)
            {
                //Expo ist umgekehrt

                var motorRichtungsUnterschied = (new Vector(changeX, changeY) / 100 * 90);
                // Adds the scaled change to the current shift in degrees.
                var neueRichtung = IstShiftGrad + motorRichtungsUnterschied;
                neueRichtung = neueRichtung.AsNormalized() * Math.Min(neueRichtung.Length, MaxShiftGrad);
                    double richtungGrad = Math.Atan2(neueRichtung.X, neueRichtung.Y) / Math.PI * 180;
                MoveRaumKoordinaten(_lastMotorProzentNoFallrohrX, _lastMotorProzentNoFallrohrY, false, richtungGrad, neueRichtung.Length * ShiftProGrad);
                return;
            }
            else
            {
                //Expo ist umgekehrt

                var motorRichtungsUnterschied = (new Vector(changeX, changeY) / 1 / 100 * MaxShiftGrad);
                // Outside the pipe, a change of 100 adds a full MaxShiftGrad to the shift.
                var neueRichtung = IstShiftGrad;
                neueRichtung += motorRichtungsUnterschied;

                if (neueRichtung.Length > MaxShiftGrad)
                {
                    neueRichtung = neueRichtung.AsNormalized() * MaxShiftGrad;
                }

                double richtungGrad = Math.Atan2(neueRichtung.X, neueRichtung.Y) / Math.PI * 180;
                double shiftPixel = neueRichtung.Length * ShiftProGrad;

                // The scaling cancels out, so the motor percent equals (x, y).
                var motorProzent = new Vector(x, y) / 100 * 90 / 90 * 100;

                MoveRaumKoordinaten(motorProzent.X, motorProzent.Y, false, richtungGrad, shiftPixel);
            }
            _lastMotorProzentNoFallrohrX = x;
            _lastMotorProzentNoFallrohrY = y;
        }

        public void SetMoveXExpo(double x)
        {
            SetLastX(x);
        }

        public void SetMoveYExpo(double y)
        {
            SetLastY(y);
        }

        public void SendAusrichtenError()
        {
            AusrichtenError?.Invoke();
        }

        /// <summary>
        /// Switching on saves the autopilot state, blocks mode changes, sets focus and light to 50
        /// and sends a centred motor with shift direction 180 and 267 pixels; direction 180 points
        /// along -Y. Switching off restores the state and realigns. Input stays ignored while on.
        /// </summary>
        public void MuffeAmBodenAnschauen(bool value)
        {
            if (value)
            {
                _startMuffeAmBodenAnschauenAutoPilotAktiv = AutoPilotAktiv;
                CanChangeModus = false;
                this.AutoPilotAktiv = false;
                this.Focus = 50;
                this.Licht = 50;
                MoveRaumKoordinaten(0, 0, false, 180, 267);
            }
            else
            {
                CanChangeModus = true;
                AutoPilotAktiv = _startMuffeAmBodenAnschauenAutoPilotAktiv;
                MakroAusrichten();
            }
            _ignoreMoveXY = value;
        }

        public void Ausrichten()
        {
            // Sends zero bends and, when ShiftNachObenAktiv is set, an upward shift of 10 degrees,
            // which is 86.8 px at StandardZoom 1. SetMoveExpo then resends that shift as manual
            // input.
            GetMoveActionKombiniert(0, 0, 0, 0, ((ShiftNachObenAktiv ? this.AusrichtenSteigungGrad : 0) * ShiftProGrad), false)?.Invoke();
            SetMoveExpo(0, 0, 0, 0);
            var aktuellerAutoPilot = AutoPilotAktiv;
            // The autopilot is turned off while the mover and stick are zeroed.
            AutoPilotAktiv = false;

            KameraHaltebetriebMove.AktHalteBetriebX = 0;
            KameraHaltebetriebMove.AktHalteBetriebY = 0;
            this.LastX = LastY = 0;
            this.KameraHaltebetriebMove.Reset(LastX, LastY, true);

            if (aktuellerAutoPilot)
            {
                // Waits for the front section to straighten before turning the autopilot back on,
                // 4000 ms per 45 degrees of the current front bend, so 22.5 gives 2000 ms. The
                // switch takes effect only if hold mode is still on.
                Task.Delay((int)(KnickWinkelVorne / 45 * 4000)).ContinueWith(_ => //damit er sich richtig ausrichtet
                {
                    return AutoPilotAktiv = true;
                });
            }
        }

        /// <param name="verdrehungGrad">Wenn gesetzt, dann wird diese Verdrehung verwendet. Ansonsten wird intern berechnet.</param>
        /// <returns>Der zu verwendende Winkel</returns>
        private double UpdateVerdrehung(double? verdrehungGrad = null)
        {
            // Only sets the target; the rotation timer eases toward it. In the fall pipe, with all
            // inputs 0, the target is -90, or 90 when the autopilot destination has a positive Y.
            double winkelGrad;
            if (verdrehungGrad.HasValue)
            {
                winkelGrad = verdrehungGrad.Value;
            }
            else if (IsInFallRohr)
            {
                winkelGrad = -KameraYAchseVerdrehung - CustomNorthRotation - PlanVerdrehung - 90;
                if (_autoPilot.DestinationDirection?.Y > 0)
                {
                    winkelGrad = winkelGrad * -1;
                }
                // Wrapped into -180..180 so the rotation timer and the CAN value stay in range.
                winkelGrad = NormalizeWinkel(winkelGrad, -180, 180);
            }
            else
            {
                winkelGrad = KameraRotation;
            }

            _bildRotationTarget = winkelGrad;
            return winkelGrad;
        }

        private void _bildVerdrehungTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Moves the current rotation toward the target by at most 4 degrees per tick along the
            // shorter way. Example: from 170 to -170 the difference is +20, giving 174, 178, then
            // -178 after wrapping.
            var unterschied = (float)GetShortestRotation(_bildRotationCurrent, _bildRotationTarget);

            float zuVerarbeitendeDifferenz;
            if (unterschied > 0)
            {
                zuVerarbeitendeDifferenz = Math.Min(_bildRotationMaxIncrement, unterschied);
            }
            else if (unterschied < 0)
            {
                zuVerarbeitendeDifferenz = Math.Max(-_bildRotationMaxIncrement, unterschied);
            }
            else
            {
                zuVerarbeitendeDifferenz = 0;
            }

            var newRotation = NormalizeWinkel(_bildRotationCurrent + zuVerarbeitendeDifferenz, -180, 180);

            // A message is sent only on a real change, in tenths of a degree.
            if (_bildRotationCurrent != newRotation)
            {
                _bildRotationCurrent = newRotation;
                var msg = _canMessageProviderHD.GetK61HD_BildRotation(
                    (short)(_bildRotationCurrent * 10),
                    null, null);     // Keep zoom unchanged
                msg.IP_ADDRESS = (uint)IPAdresse;
                bd.SendToCan(msg);
            }
        }

        /// <param name="fromWinkelGrad"></param>
        /// <param name="toWinkelGrad"></param>
        /// <returns>Der zu verwendende Winkel, sodass die kürzeste Rotationsdistanz gewählt wird.</returns>
        private double GetShortestRotation(double fromWinkelGrad, double toWinkelGrad)
        {
            // Maps both angles into 0..360; a difference beyond 180 is wrapped the other way.
            // Example: from 10 to 350 the difference is 340, which becomes -20. Equal angles give
            // 0.
            var min = 0d;
            var max = 360;

            var start = NormalizeWinkel(fromWinkelGrad, min, max);
            var end = NormalizeWinkel(toWinkelGrad, min, max);
            var difference = end - start;
            var shortestRotation = 0d;
            if (Math.Abs(difference) > 0)
            {
                var isPositive = difference > 0;
                if (Math.Abs(difference) > 180)
                {
                    shortestRotation = end + (isPositive ? -360 : 360) - start;
                }
                else
                {
                    shortestRotation = end - start;
                }
            }
            return shortestRotation;
        }

        /// <summary>
        /// Shifts by whole turns until the angle lies within [min, max]. Both ends are inclusive,
        /// so with -180..180 the values -180 and 180 both stay as they are.
        /// </summary>
        private static double NormalizeWinkel(double winkelGrad, double minGrad = 0d, double maxGrad = 360d)
        {
            while (winkelGrad < minGrad) winkelGrad += 360;
            while (winkelGrad > maxGrad) winkelGrad -= 360;
            return winkelGrad;
        }

        public void MakroAusrichten()
        {
            // Realigns first, then applies the configured focus and light.
            Ausrichten();
            Focus = FocusAusrichten;
            Licht = LichtAusrichten;
        }

        #endregion
    }
}
