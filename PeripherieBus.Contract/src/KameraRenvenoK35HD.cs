/*
 * Drives a camera controlled over a CAN bus, turning joystick, autopilot and alignment requests
 * into image-shift messages (a direction in tenths of a degree plus a length in pixels) and
 * image-rotation messages. It also keeps two exclusive modes: normal (measuring) and Haltebetrieb.
 * The AutoPilot object reports the view direction and its error through InfoChanged. The handler
 * converts the angular error into a shift percentage, rotates it by the last sent rotation and
 * passes it to UpdateBildShiftUndRotation, which sends rotation before shift. Alignment moves run
 * as a background Task that steps the shift every 40 ms; StoppeBildShiftTimer stops it and waits
 * for it to end. The last sent direction, pixel length and rotation are kept in fields, and the
 * shift reported in degrees is computed from them.
 */
using EventAggregator;
using EventAggregator.Events.Hardware;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using Utilities;

namespace PeripherieBus.Contract
{

    public class KameraRenvenoK35HD : KameraRenvenoHD, IKameraMove, IDisposable, IKameraVerlaufsmessung, IKameraModusChanged, IKameraMoveExponential, IKameraRenvenoAutoPilot, ISubscriber<HDKameraIsInFallRohrChanged>, IKameraTemperatur, IKameraFeuchtigkeit, IFeststellungEingabe, IKameraAusrichten, IMakroAusrichten, ILichtAusrichten, INennweiteAnMuffe
    {
        #region Fields
        /// <summary>
        /// Autopilot corrections run only once the current UTC time is at least 100 ms past this
        /// value; starting at DateTime.MinValue lets that check pass from the beginning.
        /// </summary>
        private DateTime _lastManualInput = DateTime.MinValue;
        /// <summary>
        /// Created in the constructor after IsNormal is first set; it reads AutoPilotAktiv and
        /// _autoPilotGeradeAktiv through lambdas and reports back through InfoChanged.
        /// </summary>
        private readonly AutoPilot _autoPilot;
        /// <summary>
        /// While true (set by MuffeAmBodenAnschauen), SetLastX and SetLastY drop joystick values,
        /// so the hold-mode move object keeps its values.
        /// </summary>
        private bool _ignoreMoveXY;
        private bool _isNormal;
        private bool _isHaltebetrieb;
        /// <summary>
        /// Rotation in degrees last sent by UpdateVerdrehung; GetShiftGrad and the autopilot
        /// handler use it to turn shifts between frames.
        /// </summary>
        private double _lastVerdrehungGrad;
        /// <summary>
        /// Shift direction of the last sent message in tenths of a degree, taken as atan2(x, y), so
        /// 0 points along +Y and 900 along +X.
        /// </summary>
        private double _richtungsWinkelZehntelGrad;
        private double _shiftPixel;
        private bool _isBildshiftFertig;
        private bool _disposed;
        /// <summary>
        /// SetMoveExpo ignores input until this UTC time; every IsInFallRohr change moves it one
        /// second ahead.
        /// </summary>
        private DateTime _ignoreJoystickUntil;
        /// <summary>
        /// False after autopilot shutdown or a completed alignment; the first autopilot tick that
        /// finds it false only retargets instead of shifting.
        /// </summary>
        private bool _lastAutoPilotState;
        /// <summary>
        /// True while the handler is sending autopilot corrections; AutoPilot reads it through the
        /// constructor lambda.
        /// </summary>
        private bool _autoPilotGeradeAktiv;
        /// <summary>
        /// Manual shift memory: either both null (cleared on entering normal mode or aligning) or
        /// both set to the null point; the autopilot handler retargets only when both have values.
        /// </summary>
        private Vector? _lastManualBildShiftVector;
        private double? _lastManualBildShiftWinkelGrad;
        private bool _autoPilotAktiv;
        /// <summary>
        /// Focus and light captured when leaving normal mode and restored with ALTE_POSITION; 100
        /// is used if nothing was captured yet.
        /// </summary>
        private double _lastNormalKameraFocus = 100;
        private double _lastNormalKameraLicht = 100;
        private bool _canChangeModus = true;
        /// <summary>
        /// The running animation task and its run flag; clearing the flag ends the step loop before
        /// its next step.
        /// </summary>
        private Task _bildShiftAnimation;
        private bool _keepBildShiftAnimationRunning;
        /// <summary>
        /// Last shift percentage sent; only autopilot sends compare against it when deciding
        /// whether to skip.
        /// </summary>
        private Vector? _lastPercent;
        private Vector? _lastMove;
        private double _temperatur;
        private bool _isTemperaturZuHoch;
        private bool _isTemperaturKritisch;
        private double _feuchtigkeit;
        private bool _isFeuchtigkeitZuHoch;
        private int _focusAusrichten = 100;
        /// <summary>
        /// Rounded values of the most recent autopilot send, replayed when normal mode is restored
        /// with ALTE_POSITION.
        /// </summary>
        private LastAutoPilotSendInfosK35HD _lastAutoPilotSendInfo;
        /// <summary>
        /// The first rotation seen, either through the KameraRotation setter or on the first
        /// IsInFallRohr change to true; later values do not overwrite it.
        /// </summary>
        private float? _initialKameraRotation;
        #endregion

        #region Protected properties

        protected override bool QuaternionToMatrixVertauscht => true;

        #endregion

        #region Public properties

        /// <summary>
        /// Focus applied by MakroAusrichten after it starts the alignment; default 100.
        /// </summary>
        public int FocusAusrichten { get => _focusAusrichten; set => _focusAusrichten = value; }

        /// <summary>
        /// Light level applied by MakroAusrichten; default 70.
        /// </summary>
        public int LichtAusrichten { get; set; } = 70;

        /// <summary>
        /// Gate checked by the IsNormal and IsHaltebetrieb setters: while false, every mode change
        /// is refused after KameraModusBlockedChanged is raised. MuffeAmBodenAnschauen clears and
        /// sets it.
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

        public override double FieldOfView => 48;

        public override Vector ShiftInGradCorrected => GetNullPunktCorrectedShift();

        public override Vector ShiftInGradActual => GetShiftGrad();

        /// <summary>
        /// A new value recomputes the warning flags before Temperatur itself is announced, so
        /// listeners of Temperatur see the updated flags.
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

        public bool IsTemperaturKritisch
        {
            get => _isTemperaturKritisch;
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
            get => _isTemperaturZuHoch;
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
            get => _isFeuchtigkeitZuHoch;
            private set
            {
                if (_isFeuchtigkeitZuHoch != value)
                {
                    _isFeuchtigkeitZuHoch = value;
                    OnPropertyChanged(nameof(IsFeuchtigkeitZuHoch));
                }
            }
        }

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

        /// <summary>
        /// Three bands: above 60 both flags are set, above 50 up to 60 only IsTemperaturKritisch,
        /// 50 or below neither. Example: 55 gives kritisch true and zu hoch false; exactly 60 is
        /// still only kritisch.
        /// </summary>
        private void UpdateIsTemperaturZuHoch()
        {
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

        /// <summary>
        /// Only values strictly above 80 count as too humid; 80 itself does not.
        /// </summary>
        private void UpdateIsFeuchtigkeitZuHoch()
        {
            if (Feuchtigkeit > 80)
            {
                IsFeuchtigkeitZuHoch = true;
            }
            else
            {
                IsFeuchtigkeitZuHoch = false;
            }
        }

        public override decimal StationierungOffsetVideoBild => -0.03m;

        public override decimal Kameralänge => 0.193m;

        public override decimal KameraDurchmesser => 0.050m;

        public override decimal OptikAbstandVomBoden => 0.025m;

        /// <summary>
        /// Every attempted change first raises KameraModusBlockedChanged with CanChangeModus; while
        /// modes are locked, nothing else happens and the value stays unchanged.
        /// </summary>
        public bool IsNormal
        {
            get => _isNormal;
            set
            {
                if (_isNormal != value)
                {
                    KameraModusBlockedChanged?.Invoke(CanChangeModus);
                    if (CanChangeModus)
                    {
                        _isNormal = value;
                        if (value)
                        {
                            KameraModusChanged?.Invoke();
                        }
                        OnPropertyChanged("IsNormal");
                        OnPropertyChanged("IsVermessenModusAktiv");

                        // Entering normal mode re-enables the autopilot if it was on before hold
                        // mode, resets the zoom, leaves hold mode and then realigns or restores
                        // the earlier view.
                        if (_isNormal)
                        {
                            #region Autopilot
                            // LastAutoPilotStateAktiv is written when hold mode begins;
                            // re-enabling here comes before the ALTE_POSITION branch, which
                            // depends on AutoPilotAktiv.
                            if (LastAutoPilotStateAktiv)
                            {
                                AutoPilotAktiv = true;
                            }
                            #endregion Autopilot

                            #region Digitalzoom
                            if (Zoom != StandardZoom)
                            {
                                KameraDigitalZoom.StarteZoomAnimation(StandardZoom);
                            }
                            #endregion Digitalzoom

                            IsZoomErlaubt = false;
                            // Clearing hold mode keeps the two modes exclusive; for false its
                            // setter only updates the flag, so the zoom flag sent below is 0.
                            IsHaltebetrieb = false;
                            AktK50DModus = CamFlexHDModus.NORMAL;

                            OnPropertyChanged("IsNormal");
                            SendeAktuellenZoom(IsHaltebetrieb ? (short)1 : (short)0);

                            // With the manual shift memory cleared, the autopilot will not
                            // retarget until an alignment or an autopilot shutdown stores it
                            // again.
                            _lastManualBildShiftVector = default;
                            _lastManualBildShiftWinkelGrad = default;

                            // ZurückAufSchiebenModus picks how to return. AUSRICHTEN realigns with
                            // the macro light and focus. ALTE_POSITION restores focus, light and,
                            // if the autopilot was on, its last shift. Other values leave the view
                            // as it is.
                            if (!DisableAusrichtenOnNormalMode)
                            {
                                switch (ZurückAufSchiebenModus)
                                {
                                    case ZURÜCK_AUF_SCHIEBEN_MODUS.AUSRICHTEN:
                                        MakroAusrichten();
                                        break;
                                    case ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION:
                                        if (bd?.KameraFocus != null)
                                        {
                                            bd.KameraFocus.Focus = _lastNormalKameraFocus;
                                        }
                                        if (bd?.KameraLicht != null)
                                        {
                                            bd.KameraLicht.Licht = _lastNormalKameraLicht;
                                        }
                                        // Requires the autopilot to be on now (perhaps just
                                        // re-enabled above) and to have been on when hold mode
                                        // began; the last autopilot shift is then resent directly
                                        // without animation, and the local shift fields and the
                                        // hold-mode vector are set to match.
                                        if (AutoPilotAktiv && LastAutoPilotSendInfo.IsAutoPilotAktiv)
                                        {
                                            var msg = _canMessageProviderHD.GetCamFlexHD_Schwenken(
                                                LastAutoPilotSendInfo.RichtungsWinkelZehntelGradGerundet,
                                                0,
                                                0,
                                                LastAutoPilotSendInfo.ShiftPixelGerundet);
                                            msg.IP_ADDRESS = (uint)IPAdresse;
                                            bd.SendToCan(msg);

                                            // AutoPilotAktiv is true here, so CameraMoved reports
                                            // a non-joystick move.
                                            OnCameraMoved(!AutoPilotAktiv);

                                            RichtungsWinkelZehntelGrad = LastAutoPilotSendInfo.RichtungsWinkelZehntelGradGerundet;
                                            ShiftPixel = LastAutoPilotSendInfo.ShiftPixelGerundet;
                                            KameraHaltebetriebMove.SetHalteBetriebValues(LastAutoPilotSendInfo.HalteBetriebVector.X, LastAutoPilotSendInfo.HalteBetriebVector.Y, true);
                                        }
                                        else
                                        {
                                            // Otherwise the view animates back to the null point
                                            // without changing light or focus.
                                            Ausrichten();
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            UpdateAutoPilotEnabled();
                        }
                        else
                        {
                            #region Merken Normal Licht und Fokus
                            // Leaving normal mode stores the current focus and light so
                            // ALTE_POSITION can restore them later.
                            if (bd?.KameraFocus != null)
                            {
                                _lastNormalKameraFocus = bd.KameraFocus.Focus;
                            }
                            if (bd?.KameraLicht != null)
                            {
                                _lastNormalKameraLicht = bd.KameraLicht.Licht;
                            }
                            #endregion Merken Normal Licht und Fokus
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like IsNormal, every attempted change raises KameraModusBlockedChanged and is refused
        /// while modes are locked. Only the switch to true does further work; the switch to false
        /// just updates the flag.
        /// </summary>
        public bool IsHaltebetrieb
        {
            get => _isHaltebetrieb;
            set
            {
                if (_isHaltebetrieb != value)
                {
                    KameraModusBlockedChanged?.Invoke(CanChangeModus);
                    if (CanChangeModus)
                    {
                        _isHaltebetrieb = value;
                        OnPropertyChanged("IsHaltebetrieb");

                        if (_isHaltebetrieb)
                        {
                            #region Autopilot
                            // The autopilot state is saved twice before it is switched off: in the
                            // send info for the ALTE_POSITION replay and in
                            // LastAutoPilotStateAktiv for re-enabling on return. Switching it off
                            // also stores the null point as manual shift memory.
                            LastAutoPilotSendInfo.IsAutoPilotAktiv = AutoPilotAktiv;
                            LastAutoPilotStateAktiv = AutoPilotAktiv;
                            IsZoomErlaubt = true;
                            AutoPilotAktiv = false;
                            #endregion Autopilot

                            // Going through the IsNormal setter saves focus and light for a later
                            // restore.
                            IsNormal = false;
                            AktK50DModus = CamFlexHDModus.HALTEBETRIEB;
                            OnPropertyChanged("IsHaltebetrieb");
                            KameraModusChanged?.Invoke();
                            // The zoom flag sent is 1 because hold mode is now set.
                            SendeAktuellenZoom(IsHaltebetrieb ? (short)1 : (short)0);
                            UpdateAutoPilotEnabled();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set to NORMAL or HALTEBETRIEB whenever the matching mode is entered.
        /// </summary>
        public CamFlexHDModus AktK50DModus { get; private set; }

        public KameraRenvenoHDHaltebetriebTimerMove KameraHaltebetriebMove { get; }

        public KameraDigitalZoom KameraDigitalZoom { get; }

        public double LastX => KameraHaltebetriebMove.LastX;

        public double LastY => KameraHaltebetriebMove.LastY;

        /// <summary>
        /// Converts tenths to degrees, e.g. 369 becomes 36.9.
        /// </summary>
        public double BildShiftRichtungsWinkelGrad => RichtungsWinkelZehntelGrad / 10;

        /// <summary>
        /// This setter and ShiftPixel's raise no notifications; they only keep the values last
        /// sent.
        /// </summary>
        public double RichtungsWinkelZehntelGrad
        {
            get => _richtungsWinkelZehntelGrad;
            set
            {
                if (value != _richtungsWinkelZehntelGrad)
                {
                    _richtungsWinkelZehntelGrad = value;
                }
            }
        }

        private double ShiftPixel
        {
            get => _shiftPixel;
            set
            {
                if (value != _shiftPixel)
                {
                    _shiftPixel = value;
                }
            }
        }

        /// <summary>
        /// Shift length capped at 300 pixels; IstShiftGrad divides it by ShiftProGrad, so with
        /// StandardZoom 1 the full 300 pixels are about 34.6 degrees.
        /// </summary>
        private double IstShiftPixel => Math.Min(ShiftPixel, MaxShiftPixel);

        public double IstShiftGrad => IstShiftPixel / ShiftProGrad;

        private double MaxShiftPixel => 300d;

        /// <summary>
        /// ShiftProGrad is pixels per degree and shrinks as StandardZoom grows;
        /// ShiftPixelProProzent is 3, so 100 percent equals the 300-pixel maximum.
        /// </summary>
        private double ShiftProGrad => 8.68 / StandardZoom;

        private double ShiftPixelProProzent => MaxShiftPixel / 100;

        /// <summary>
        /// The resting shift. Without ShiftNachObenAktiv it is all zero. With it, the X percent is
        /// 0, the pixel length is 10 * ShiftProGrad (that is 10 degrees), and the Y percent is that
        /// length divided by 3. The local 10 is passed as PipeOverlaySteigungGrad.
        /// </summary>
        private ShiftNullPunkt CurrentShiftNullPunkt
        {
            get
            {
                var shiftPixel = 10;
                ShiftNullPunkt res;
                if (!ShiftNachObenAktiv)
                {
                    res = new ShiftNullPunkt(0, 0, 0, 0);
                }
                else
                {
                    res = new ShiftNullPunkt(
                        shiftPixel,
                        0,
                        shiftPixel * ShiftProGrad / ShiftPixelProProzent,
                        shiftPixel * ShiftProGrad);
                }


                return res;
            }
        }

        /// <summary>
        /// ShiftNullPunktX is always 0. ShiftNullPunktY turns the Y percent back into pixels and
        /// truncates: about 86.8 becomes 86 when StandardZoom is 1, and it is 0 when
        /// ShiftNachObenAktiv is off.
        /// </summary>
        public short ShiftNullPunktX => (short)(CurrentShiftNullPunkt.ShiftProzentX * ShiftPixelProProzent);

        public short ShiftNullPunktY => (short)(CurrentShiftNullPunkt.ShiftProzentY * ShiftPixelProProzent);

        /// <summary>
        /// Switching off resets _lastAutoPilotState and stores the null point as manual shift
        /// memory: an angle of ShiftPixel / ShiftProGrad, which is 10 or 0, and its direction
        /// vector. AutoPilotChanged fires on every real change.
        /// </summary>
        public bool AutoPilotAktiv
        {
            get
            {
                return _autoPilotAktiv;
            }
            set
            {
                if (value != _autoPilotAktiv)
                {
                    _autoPilotAktiv = value;
                    if (!value) // Falls Autopilot aus
                    {
                        _lastAutoPilotState = false;
                        _lastManualBildShiftWinkelGrad = CurrentShiftNullPunkt.ShiftPixel / ShiftProGrad;
                        _lastManualBildShiftVector = CurrentShiftNullPunkt.ShiftRichtung;
                    }
                    AutoPilotChanged?.Invoke(value);
                    OnPropertyChanged("AutoPilotAktiv");
                }
            }
        }

        /// <summary>
        /// Offsets live in the hold-mode move object, so the animation and that object share them.
        /// </summary>
        public override float OffsetX { get => KameraHaltebetriebMove.OffsetX; set => KameraHaltebetriebMove.OffsetX = value; }

        public override float OffsetY { get => KameraHaltebetriebMove.OffsetY; set => KameraHaltebetriebMove.OffsetY = value; }

        public override bool IsChangeStationierungBlickwinkel => !IsVermessenModusAktiv;

        /// <summary>
        /// Measuring mode is normal mode; setting it goes through the IsNormal setter and its lock
        /// check.
        /// </summary>
        public override bool IsVermessenModusAktiv
        {
            get
            {
                return IsNormal;
            }

            set
            {
                IsNormal = value;
            }
        }

        /// <summary>
        /// True exactly while hold mode is active.
        /// </summary>
        public bool IsFeststellung
        {
            get
            {
                if (IsHaltebetrieb)
                {
                    return true;
                }
                return false;
            }
        }

        private LastAutoPilotSendInfosK35HD LastAutoPilotSendInfo => _lastAutoPilotSendInfo;

        /// <summary>
        /// Resends the image rotation only on a real change; CustomNorthRotation below resends on
        /// every assignment.
        /// </summary>
        public override double PlanVerdrehung
        {
            get => base.PlanVerdrehung; set
            {
                if (base.PlanVerdrehung != value)
                {
                    base.PlanVerdrehung = value;
                    UpdateVerdrehung(verdrehungGrad: null, correctShift: true);
                }
            }
        }

        public override double CustomNorthRotation
        {
            get => base.CustomNorthRotation; set
            {
                base.CustomNorthRotation = value;
                UpdateVerdrehung(verdrehungGrad: null, correctShift: true);
            }
        }

        /// <summary>
        /// Keeps the first rotation ever set in _initialKameraRotation, then resends the image
        /// rotation, which uses KameraRotation directly while ShiftNachObenAktiv.
        /// </summary>
        public override float KameraRotation
        {
            get => base.KameraRotation; set
            {
                if (!_initialKameraRotation.HasValue)
                {
                    _initialKameraRotation = value;
                }
                base.KameraRotation = value;
                UpdateVerdrehung(verdrehungGrad: null, correctShift: true);
            }
        }

        /// <summary>
        /// Every change locks joystick input for one second. On a change to true, the rotation is
        /// captured if none was yet and the image rotation is resent.
        /// </summary>
        public override bool IsInFallRohr
        {
            get => base.IsInFallRohr; protected set
            {
                if (base.IsInFallRohr != value)
                {
                    base.IsInFallRohr = value;
                    if (base.IsInFallRohr && !_initialKameraRotation.HasValue)
                    {
                        _initialKameraRotation = KameraRotation;
                    }
                    if (base.IsInFallRohr)
                    {
                        UpdateVerdrehung(verdrehungGrad: null, correctShift: true);
                    }
                    _ignoreJoystickUntil = DateTime.UtcNow.AddSeconds(1);
                }
            }
        }

        public override double ShiftNachObenGrad => 10;

        public decimal NennweiteAnMuffeZusätzlicherOffset => new decimal(0.012);

        public decimal OffsetNachUntenInMeter => new decimal(0.013);

        #endregion

        #region Constructors

        /// <summary>
        /// The send info, digital zoom and hold-mode move object are created before IsNormal is
        /// set, because the IsNormal setter uses them and, starting from false, runs the full entry
        /// path, possibly including an alignment animation. The subscription at the end is matched
        /// by Unsubscribe in Dispose.
        /// </summary>
        public KameraRenvenoK35HD(IPeripherie peripherie, IP_Devices ipAdresse)
            : base(peripherie, ipAdresse)
        {
            if (peripherie == null)
            {
                throw new ArgumentNullException("peripherie");
            }

            _lastAutoPilotSendInfo = new LastAutoPilotSendInfosK35HD();
            KameraDigitalZoom = new KameraDigitalZoom(this);
            KameraDigitalZoom.ZoomFinished += _kameraDigitalZoom_ZoomFinished;
            KameraHaltebetriebMove = new KameraRenvenoHDHaltebetriebTimerMove(this, 10);
            IsNormal = true;

            _autoPilot = new AutoPilot(
                () => AutoPilotAktiv,
                () => _autoPilotGeradeAktiv
            );
            _autoPilot.InfoChanged += _autoPilot_InfoChanged;

            // Subscribers are told that lens correction is inactive as soon as the camera is
            // created.
            EventAggregator.EventAggregator.Instance.Publish<LensCorrectionChanged>(new LensCorrectionChanged() { IsActive = false });
            EventAggregator.EventAggregator.Instance.Subscribe(this);
        }
        #endregion

        private void SetLichtStandardWert()
        {
            Licht = 50;
        }

        /// <summary>
        /// Returns the shift in degrees. The negated last rotation minus the sent direction is
        /// normalized to -180..180, turned into (sin, cos) and scaled by IstShiftGrad. Example:
        /// rotation 0 and direction 90 degrees give -90, so the vector points along -X.
        /// </summary>
        protected override Vector GetShiftGrad()
        {
            var winkelRad = NormalizeWinkel(-_lastVerdrehungGrad - BildShiftRichtungsWinkelGrad, -180, 180) / 180 * Math.PI;
            return new Vector(Math.Sin(winkelRad), Math.Cos(winkelRad)).AsNormalized() * IstShiftGrad;
        }

        /// <summary>
        /// With ShiftNachObenAktiv, subtracts the null-point part, ShiftPixel / ShiftProGrad = 10
        /// degrees along its own direction rotated the same way, so resting at the null point
        /// reports about zero.
        /// </summary>
        protected override Vector GetNullPunktCorrectedShift()
        {
            var shiftGrad = GetShiftGrad();
            if (ShiftNachObenAktiv)
            {
                var shiftNullPunkt = CurrentShiftNullPunkt;
                var shiftNullPunktRichtungWinkelRad = NormalizeWinkel(-_lastVerdrehungGrad - shiftNullPunkt.ShiftRichtungGrad, -180, 180) / 180 * Math.PI;
                var shiftNullPunktRichtung = new Vector(Math.Sin(shiftNullPunktRichtungWinkelRad), Math.Cos(shiftNullPunktRichtungWinkelRad));
                shiftGrad -= shiftNullPunktRichtung.AsNormalized() * (shiftNullPunkt.ShiftPixel / ShiftProGrad);
            }
            return shiftGrad;
        }

        public override void SetzeVermessenModus()
        {
            IsNormal = true;
        }

        public override void SetzeFeststellungModus()
        {
            RestoreLastAutoPilotState(false);
            IsHaltebetrieb = true;
        }

        private void OnCameraMoved(bool joystick)
        {
            CameraMoved?.Invoke(joystick);
        }

        /// <summary>
        /// SetMoveX, SetMoveY and their Expo variants only feed the hold-mode move object; they
        /// send nothing themselves and are ignored while _ignoreMoveXY is set.
        /// </summary>
        public void SetMoveX(sbyte value)
        {
            SetLastX(value);
        }

        public void SetMoveY(sbyte value)
        {
            SetLastY(value);
        }

        private void SetLastY(double y)
        {
            if (_ignoreMoveXY)
            {
                return;
            }
            KameraHaltebetriebMove.LastY = y;
        }

        private void SetLastX(double x)
        {
            if (_ignoreMoveXY)
            {
                return;
            }
            KameraHaltebetriebMove.LastX = x;
        }

        /// <summary>
        /// Unlike SetMoveExpo, this path is not blocked by _ignoreJoystickUntil; both resend the
        /// rotation and then send the shift as a joystick move.
        /// </summary>
        public void SetMove(sbyte x, sbyte y)
        {
            UpdateBildShiftUndRotation((double)x, (double)y);
        }

        /// <summary>
        /// Converts a shift in percent into the message's polar form: direction atan2(x, y) in
        /// tenths of a degree and length at 3 pixels per percent, capped at 300. Example: (30, 40)
        /// gives 50 percent, 150 pixels and 368.7 tenths, sent as 369. A zero length forces
        /// direction 0.
        /// </summary>
        private void BildShiftAnKameraSchicken(double percentX, double percentY, bool? autoPilot)
        {
            var richtungWinkelZehntelGrad = Math.Atan2(percentX, percentY) * 180 / Math.PI * 10;
            var shiftPixel = Math.Sqrt(percentX * percentX + percentY * percentY) * ShiftPixelProProzent;
            if (shiftPixel > MaxShiftPixel)
            {
                shiftPixel = MaxShiftPixel;
            }
            if (shiftPixel == 0)
            {
                richtungWinkelZehntelGrad = 0;
            }
            var willSend = true;
            var vecPercent = new Vector(percentX, percentY);
            // Only an autopilot send that follows an earlier one can be skipped, and only when it
            // moves less than 0.5 pixel; manual and animation sends always go out.
            if (autoPilot == true && _lastPercent.HasValue)
            {
                var a = vecPercent * ShiftPixelProProzent;
                var b = _lastPercent.Value * ShiftPixelProProzent;
                if ((a - b).Length < 0.5)
                {
                    if (Runde(RichtungsWinkelZehntelGrad) != Runde(richtungWinkelZehntelGrad) || Runde(ShiftPixel) != Runde(shiftPixel))
                    {
                        willSend = false;
                    }
                }
            }

            if (willSend)
            {
                // The unrounded values are stored so GetShiftGrad and the next animation start
                // from the exact position, while the message carries the rounded ones.
                _lastPercent = vecPercent;
                RichtungsWinkelZehntelGrad = richtungWinkelZehntelGrad;
                ShiftPixel = shiftPixel;
                var richtungsWinkelZehntelGradGerundet = Runde(richtungWinkelZehntelGrad);
                var shiftPixelGerundet = (short)Math.Round(shiftPixel);
                var msg = _canMessageProviderHD.GetCamFlexHD_Schwenken(richtungsWinkelZehntelGradGerundet, 0, 0, shiftPixelGerundet);
                msg.IP_ADDRESS = (uint)IPAdresse;
                bd.SendToCan(msg);
                // CameraMoved gets true only for autoPilot == false, so animation steps count as
                // joystick moves and autopilot sends do not.
                OnCameraMoved(autoPilot == false);

                #region Halteblickrichtungs Parameter setzen
                // Rebuilds the direction as a vector whose length is back in percent (150 pixels
                // become 50). Autopilot sends keep it for replay, and the hold-mode object gets it
                // on every send.
                var winkelRad = richtungWinkelZehntelGrad / 10 / 180 * Math.PI;
                Vector vectorRichtung = new Vector(Math.Sin(winkelRad), Math.Cos(winkelRad));
                vectorRichtung.Normalize();
                vectorRichtung *= shiftPixel / ShiftPixelProProzent; // Pixel wieder im % umwandeln

                if (autoPilot == true)
                {
                    LastAutoPilotSendInfo.RichtungsWinkelZehntelGradGerundet = richtungsWinkelZehntelGradGerundet;
                    LastAutoPilotSendInfo.ShiftPixelGerundet = shiftPixelGerundet;
                    LastAutoPilotSendInfo.HalteBetriebVector = vectorRichtung;
                }
                KameraHaltebetriebMove.SetHalteBetriebValues(vectorRichtung.X, vectorRichtung.Y, true);
                #endregion Halteblickrichtungs Parameter setzen
            }
        }

        /// <summary>
        /// Stops any running shift animation and blocks until its current step and final zoom send
        /// are done; handlers are detached before the helpers are disposed.
        /// </summary>
        public void Dispose()
        {
            EventAggregator.EventAggregator.Instance.Unsubscribe(this);
            StoppeBildShiftTimer();
            KameraDigitalZoom.ZoomFinished -= _kameraDigitalZoom_ZoomFinished;
            _autoPilot.InfoChanged -= _autoPilot_InfoChanged;
            _autoPilot.Dispose();
            KameraHaltebetriebMove.Dispose();

            _disposed = true;
        }

        /// <summary>
        /// Joystick input is dropped for one second after any IsInFallRohr change.
        /// </summary>
        public void SetMoveExpo(double x, double y, double changeX, double changeY)
        {
            if (DateTime.UtcNow > _ignoreJoystickUntil)
            {
                UpdateBildShiftUndRotation(x, y);
            }
        }

        public void SetMoveXExpo(double x)
        {
            SetLastX(x);
        }

        public void SetMoveYExpo(double y)
        {
            SetLastY(y);
        }

        /// <summary>
        /// Accepts gradients strictly between -70 and 70 degrees; exactly 70 or -70 is rejected.
        /// </summary>
        private bool SteigungValid(double steigungGrad)
        {
            return Math.Abs(steigungGrad) < 70;
        }

        /// <summary>
        /// Uses the physical direction as the target unless both a shift direction and an angle are
        /// given and AutoPilot.Shift returns a result, in which case the shifted direction becomes
        /// the destination.
        /// </summary>
        private void SetAutoPilotDestination(
            Vector3D physicalCameraDirection,
            Vector? shiftDirection,
            double? shiftGrad)
        {
            var newDirection = physicalCameraDirection;
            if (shiftDirection.HasValue && shiftGrad.HasValue)
            {
                var shiftedDirection = _autoPilot.Shift(
                    physicalCameraDirection,
                    shiftDirection.Value,
                    (float)shiftGrad.Value);
                if (shiftedDirection.HasValue)
                {
                    newDirection = new Vector3D(shiftedDirection.Value.X, shiftedDirection.Value.Y, shiftedDirection.Value.Z);
                }
            }

            _autoPilot.SetDestinationDirection(newDirection);
        }

        /// <summary>
        /// Runs on each autopilot update. It acts only while the autopilot is on, normal mode is
        /// active and at least 100 ms have passed since _lastManualInput; otherwise it clears
        /// _autoPilotGeradeAktiv. The first tick after a reset only retargets; later ticks send
        /// corrections.
        /// </summary>
        private void _autoPilot_InfoChanged(
            Vector3D physicalCameraDirection,
            Vector3D destinationDirection,
            Vector direction2D,
            Vector correctionDirection2D,
            double winkelGrad,
            Vector3D currentLookDirectionActual,
            Vector3D physicalXAxis,
            Vector3D physicalYAxis)
        {
            var currentDate = DateTime.UtcNow;
            if (AutoPilotAktiv && IsNormal && currentDate > _lastManualInput)
            {
                if ((currentDate - _lastManualInput).TotalMilliseconds >= 100)
                {
                    var newState = true;
                    // newState is always true, so this branch runs while _lastAutoPilotState is
                    // false: the first tick after activation, shutdown or a completed alignment.
                    if (_lastAutoPilotState != newState && newState)
                    {
                        // Retargeting needs stored manual shift memory, a non-zero look direction
                        // and a gradient from GetSteigungGrad. When all are present, the current
                        // look direction becomes the destination and the state flips to true.
                        // Otherwise the next tick tries again. No shift is sent in either case.
                        var canStop = false;
                        if (_lastManualBildShiftVector.HasValue && _lastManualBildShiftWinkelGrad.HasValue)
                        {
                            var currentDir = currentLookDirectionActual;
                            if (currentDir != new Vector3D(0, 0, 0))
                            {
                                var steigungGrad = _autoPilot.GetSteigungGrad(currentDir);
                                if (steigungGrad.HasValue)
                                {
                                    canStop = true;
                                }
                            }
                        }

                        if (canStop)
                        {
                            _lastAutoPilotState = newState;
                            var dir = currentLookDirectionActual;
                            _autoPilot.SetDestinationDirection(dir);
                        }
                        _lastMove = default;
                        return;
                    }

                    _autoPilotGeradeAktiv = true;
                    // Turns the angular error into shift percent: degrees times pixels per degree,
                    // divided by 3 pixels per percent. With StandardZoom 1, 3 degrees give 3 *
                    // 8.68 / 3 = 8.68 percent along correctionDirection2D.
                    var correctionDirection2DInC = correctionDirection2D * (winkelGrad * ShiftProGrad / ShiftPixelProProzent);
                    // The correction is rotated by the last sent image rotation; passing null as
                    // the rotation below makes UpdateVerdrehung recompute the angle from the
                    // current properties before the shift goes out.
                    var rotatedShift = System.Numerics.Vector2.Transform(new System.Numerics.Vector2((float)correctionDirection2DInC.X, (float)correctionDirection2DInC.Y), System.Numerics.Matrix3x2.CreateRotation((float)(_lastVerdrehungGrad / 180 * Math.PI)));
                    correctionDirection2DInC = rotatedShift.ToVector();

                    UpdateBildShiftUndRotation(correctionDirection2DInC.X, correctionDirection2DInC.Y, null, true);
                    return;
                }
            }
            _autoPilotGeradeAktiv = false;
        }

        /// <summary>
        /// After a digital zoom animation ends, the zoom is sent again with the flag for the
        /// current mode: 1 in hold mode, 0 otherwise.
        /// </summary>
        private void _kameraDigitalZoom_ZoomFinished()
        {
            SendeAktuellenZoom(IsHaltebetrieb ? (short)1 : (short)0);
        }

        /// <summary>
        /// Clearing the flag ends the step loop before its next step; the call then blocks the
        /// caller until the task has finished.
        /// </summary>
        public void StoppeBildShiftTimer()
        {
            _keepBildShiftAnimationRunning = false;
            var t = _bildShiftAnimation;
            if (t != null && !t.IsCompleted)
            {
                t.Wait();
            }
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        internal static short Runde(double d)
        {
            return (short)Math.Round(d);
        }

        /// <summary>
        /// Animates the shift from its current position to (shiftX, shiftY) pixels on a worker
        /// task. Any running animation is stopped first, so the new one replaces it. The result is
        /// true only if the loop ran to the end without being stopped.
        /// </summary>
        private Task<bool> BildShiftAnimation(short shiftX, short shiftY)
        {
            StoppeBildShiftTimer();
            _keepBildShiftAnimationRunning = true;

            var t = Task.Run(() =>
            {
                var fertig = false;
                try
                {
                    _isBildshiftFertig = false;

                    // The start comes from the last sent direction and the capped length; the
                    // target is clamped to 300 pixels and keeps its direction.
                    var winkelRad = RichtungsWinkelZehntelGrad / 10 / 180 * Math.PI;
                    Vector current = new Vector(Math.Sin(winkelRad), Math.Cos(winkelRad));
                    current.Normalize();
                    current *= IstShiftPixel;

                    Vector desired = new Vector(0, 0);
                    if (Math.Abs(shiftX) > 0 || Math.Abs(shiftY) > 0)
                    {
                        desired = new Vector(shiftX, shiftY);
                        var len = desired.Length;
                        desired.Normalize();
                        desired *= Math.Min(len, MaxShiftPixel);
                    }

                    var shiftDirAmountToMove = desired - current;
                    // The step count is ceil(distance / 300 * 15), because 70 / 70 is 1 and 600 /
                    // 40 is 15. A full 300-pixel move takes 15 steps, about 560 ms with 40 ms
                    // pauses between them. A zero distance gives zero steps and skips the loop.
                    var anzSchritte = (int)Math.Ceiling(shiftDirAmountToMove.Length / MaxShiftPixel * 70d / 70 * 600 / 40);
                    var offsetPerSchritt = new Vector(0, 0);

                    // If both the shift and the offset are non-zero, the offset keeps its length
                    // but is swung toward the target direction over the same steps; a zero target
                    // moves the offset to zero.
                    if (Math.Abs(IstShiftPixel) > 0)
                    {
                        var dirLenToOriginal = new Vector(OffsetX, OffsetY).Length / IstShiftPixel;
                        if (Math.Abs(dirLenToOriginal) > 0)
                        {
                            var currentOffset = new Vector(OffsetX, OffsetY);
                            var target = desired;
                            if (target.LengthSquared > 0)
                            {
                                target.Normalize();
                            }
                            offsetPerSchritt = (target * (IstShiftPixel * dirLenToOriginal) - currentOffset) / anzSchritte;
                        }
                    }
                    // Each step moves the shift by an equal share of the distance and sends it as
                    // a non-autopilot shift, which also updates the hold-mode vector.
                    var arithmetischerMittelwert = shiftDirAmountToMove / anzSchritte;

                    var currentDir = current;
                    for (int i = 0; i < anzSchritte && _keepBildShiftAnimationRunning; i++)
                    {
                        OffsetX += (float)offsetPerSchritt.X;
                        OffsetY += (float)offsetPerSchritt.Y;
                        PublishZoomChanged();

                        currentDir += arithmetischerMittelwert;
                        BildShiftAnKameraSchicken(currentDir.X / ShiftPixelProProzent, currentDir.Y / ShiftPixelProProzent, false);
                        // There is no pause after the last step, and none once the animation has
                        // been stopped.
                        if (i != anzSchritte - 1 && _keepBildShiftAnimationRunning)
                        {
                            System.Threading.Thread.Sleep(40);
                        }
                    }
                    // The zoom is resent even after an early stop; fertig then stays false, so the
                    // continuations in Ausrichten and MuffeAmBodenAnschauen do not store the null
                    // point.
                    SendeAktuellenZoom(IsHaltebetrieb ? (short)1 : (short)0);
                    if (_keepBildShiftAnimationRunning)
                    {
                        fertig = true;
                    }
                }
                finally
                {
                    // Set even when a step throws.
                    _isBildshiftFertig = true;
                }
                return fertig;
            });
            _bildShiftAnimation = t;
            return t;
        }

        /// <summary>
        /// DrehWinkel only triggers the update; the rotation sent is recomputed from the
        /// properties, and only while IsInFallRohr is true.
        /// </summary>
        public void OnEventHandler(HDKameraIsInFallRohrChanged e)
        {
            if (e.DrehWinkel != null && IsInFallRohr)
            {
                UpdateVerdrehung(correctShift: true);
            }
        }

        /// <summary>
        /// Adds or removes whole turns until the angle lies in [min, max], with both bounds
        /// included. Example for -180..180: 270 becomes -90, -190 becomes 170, and 180 stays 180.
        /// </summary>
        private static double NormalizeWinkel(double winkelGrad, double minGrad = 0, double maxGrad = 360)
        {
            while (winkelGrad < minGrad)
            {
                winkelGrad += 360;
            }

            while (winkelGrad > maxGrad)
            {
                winkelGrad -= 360;
            }

            return winkelGrad;
        }

        /// <summary>
        /// Computes and sends the image rotation. An explicit angle is used unchanged; with
        /// ShiftNachObenAktiv, KameraRotation is used. Otherwise the angle is built from the Y-axis
        /// twist, north and plan rotation. Example: all three at 0 give -90, which becomes 90 when
        /// the autopilot destination has a positive Y.
        /// </summary>
        private double UpdateVerdrehung(double? verdrehungGrad = null, bool correctShift = false)
        {
            double planRotationInDegree;
            double northRotationInDegree;
            if (verdrehungGrad != null)
            {
                planRotationInDegree = verdrehungGrad.Value;
            }
            else
            {
                if (ShiftNachObenAktiv)
                {
                    planRotationInDegree = KameraRotation;
                }
                else
                {
                    planRotationInDegree = -KameraYAchseVerdrehung - CustomNorthRotation - PlanVerdrehung - 90;
                    // A null destination makes the lifted comparison false, so the sign stays.
                    if (_autoPilot.DestinationDirection?.Y > 0)
                    {
                        planRotationInDegree *= -1;
                    }
                    planRotationInDegree = NormalizeWinkel(planRotationInDegree, -180, 180);
                }
            }

            // The north rotation is 0 while ShiftNachObenAktiv; otherwise it gets the same -90
            // offset, sign flip and normalization.
            northRotationInDegree = 0;
            if (!ShiftNachObenAktiv)
            {
                northRotationInDegree = CustomNorthRotation - PlanVerdrehung - 90;
                if (_autoPilot.DestinationDirection?.Y > 0)
                {
                    northRotationInDegree *= -1;
                }
                northRotationInDegree = NormalizeWinkel(northRotationInDegree, -180, 180);
            }

            // Both angles go out in tenths of a degree, truncated toward zero by the cast, so
            // -90.37 becomes -903.
            var msg = _canMessageProviderHD.GetK61HD_BildRotation((short)(planRotationInDegree * 10),
                (short)(northRotationInDegree * 10), !ShiftNachObenAktiv);
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);

            // Stored unrounded; every later shift conversion uses this value.
            _lastVerdrehungGrad = planRotationInDegree;

            return planRotationInDegree;
        }

        /// <summary>
        /// Missing percentages count as 0, so a call without arguments centers the shift. The
        /// rotation is always sent before the shift.
        /// </summary>
        private void UpdateBildShiftUndRotation(double? xPercent = null, double? yPercent = null, double? rotationWinkelGrad = null, bool autoPilot = false)
        {
            if (xPercent == null)
            {
                xPercent = 0;
            }

            if (yPercent == null)
            {
                yPercent = 0;
            }

            UpdateVerdrehung(rotationWinkelGrad, correctShift: true);
            BildShiftAnKameraSchicken(xPercent.Value, yPercent.Value, autoPilot);
        }

        /// <summary>
        /// Sends IsNormal as the enabled flag, so listeners see the autopilot as enabled exactly in
        /// normal mode.
        /// </summary>
        public void UpdateAutoPilotEnabled()
        {
            IsAutoPilotEnabledChanged?.Invoke(IsNormal);
        }

        /// <summary>
        /// true locks mode changes, sets light and focus to 50 and animates the full 300 pixels
        /// toward -Y (direction 180 degrees); when that completes, the null point is stored as
        /// manual shift memory. false unlocks and runs MakroAusrichten. Joystick X/Y values are
        /// ignored while the flag is true.
        /// </summary>
        public void MuffeAmBodenAnschauen(bool value)
        {
            if (value)
            {
                CanChangeModus = false;
                Licht = 50;
                Focus = 50;
                BildShiftAnimation(0, -300).ContinueWith(t =>
                {
                    if (t.Result)
                    {
                        _lastAutoPilotState = false;
                        _lastManualBildShiftWinkelGrad = CurrentShiftNullPunkt.ShiftPixel / ShiftProGrad;
                        _lastManualBildShiftVector = CurrentShiftNullPunkt.ShiftRichtung;
                    }
                });
            }
            else
            {
                CanChangeModus = true;
                MakroAusrichten();
            }

            _ignoreMoveXY = value;
        }

        /// <summary>
        /// Resets the zoom, clears the manual shift memory and animates to the null point. The
        /// memory is written back only if the animation completes, so an interrupted alignment
        /// leaves it empty.
        /// </summary>
        public void Ausrichten()
        {
            if (Zoom != StandardZoom)
            {
                KameraDigitalZoom.StarteZoomAnimation(StandardZoom);
            }
            SendeAktuellenZoom(IsHaltebetrieb ? (short)1 : (short)0);

            _lastManualBildShiftVector = default;
            _lastManualBildShiftWinkelGrad = default;

            BildShiftAnimation(ShiftNullPunktX, ShiftNullPunktY).ContinueWith(t =>
            {
                if (t.Result)
                {
                    _lastAutoPilotState = false;
                    _lastManualBildShiftWinkelGrad = CurrentShiftNullPunkt.ShiftPixel / ShiftProGrad;
                    _lastManualBildShiftVector = CurrentShiftNullPunkt.ShiftRichtung;
                }
            });
        }

        /// <summary>
        /// Starts the alignment animation, then sets light and focus at once without waiting for
        /// it.
        /// </summary>
        public void MakroAusrichten()
        {
            Ausrichten();
            Licht = LichtAusrichten;
            Focus = FocusAusrichten;
        }

        /// <summary>
        /// Describes a resting shift. ShiftRichtungGrad uses atan2(x, y), so (0, positive) is 0
        /// degrees, the same convention as the shift message.
        /// </summary>
        private class ShiftNullPunkt
        {
            public double PipeOverlaySteigungGrad { get; set; }

            public double ShiftProzentX { get; set; }

            public double ShiftProzentY { get; set; }

            public double ShiftPixel { get; set; }

            public Vector ShiftRichtung => new Vector(ShiftProzentX, ShiftProzentY);

            public double ShiftRichtungGrad => Math.Atan2(ShiftProzentX, ShiftProzentY) / Math.PI * 180;

            public ShiftNullPunkt(double pipeOverlaySteigungGrad, double shiftPixelProzentX, double shiftPixelProzentY, double shiftPixel)
            {
                PipeOverlaySteigungGrad = pipeOverlaySteigungGrad;
                ShiftProzentX = shiftPixelProzentX;
                ShiftProzentY = shiftPixelProzentY;
                ShiftPixel = shiftPixel;
            }

        }

        /// <summary>
        /// Snapshot of the last autopilot shift message, plus whether the autopilot was on when
        /// hold mode began. The setters are internal, and this class is what writes them.
        /// </summary>
        private class LastAutoPilotSendInfosK35HD
        {
            private short _shiftPixelGerundet;
            private short _richtungsWinkelZehntelGradGerundet;
            private bool _isAutoPilotAktiv;
            private Vector _halteBetriebVector;
            public short RichtungsWinkelZehntelGradGerundet
            {
                get { return _richtungsWinkelZehntelGradGerundet; }
                internal set { _richtungsWinkelZehntelGradGerundet = value; }
            }

            public Vector HalteBetriebVector
            {
                get { return _halteBetriebVector; }
                internal set { _halteBetriebVector = value; }
            }

            public short ShiftPixelGerundet
            {
                get { return _shiftPixelGerundet; }
                internal set { _shiftPixelGerundet = value; }
            }

            public bool IsAutoPilotAktiv
            {
                get { return _isAutoPilotAktiv; }
                internal set { _isAutoPilotAktiv = value; }
            }

            public LastAutoPilotSendInfosK35HD()
            {
            }
        }
        #region IKameraModusChanged
        /// <summary>
        /// KameraModusChanged fires on entering normal or hold mode; KameraModusBlockedChanged
        /// fires on every attempted mode change with the current CanChangeModus value.
        /// </summary>
        public event Action KameraModusChanged;
        public event Action<bool> KameraModusBlockedChanged;
        #endregion IKameraModusChanged

        #region IKameraMove
        /// <summary>
        /// Carries true for joystick and animation moves, false for autopilot sends and the
        /// ALTE_POSITION replay.
        /// </summary>
        public event Action<bool> CameraMoved;
        #endregion IKameraMove

        #region IKameraRenvenoAutoPilot
        /// <summary>
        /// Raised with the new value whenever AutoPilotAktiv actually changes.
        /// </summary>
        public event Action<bool> AutoPilotChanged;
        #endregion IKameraRenvenoAutoPilot

        #region IFeststellungEingabe
        /// <summary>
        /// Raised with IsNormal by UpdateAutoPilotEnabled.
        /// </summary>
        public event Action<bool> IsAutoPilotEnabledChanged;
        #endregion IFeststellungEingabe
    }
}
