/*
 * Holds the shared state of an HD camera and turns its orientation quaternion into look
 * directions. UpdateLookDirection rotates the quaternion into a world frame, applies the actual
 * and corrected image shifts and CustomNorthRotation, stores the results in the
 * CurrentLookDirection properties and publishes them through the EventAggregator singleton.
 * FreezeLookDirection and CustomNorthRotation feed back into that calculation. Pitch is read from
 * the Y component of a direction: UpdateIsInFallRohr and UpdateShiftNachObenAktiv switch flags
 * with 60/80 degree hysteresis and publish events when they change. Zoom, focus, brightness and
 * locator settings go out as CANMsg objects tagged with IPAdresse, while derived classes supply
 * field of view, shift angles and the measuring mode.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Timers;
using System.Windows;
using System.Windows.Media.Media3D;
using EventAggregator;
using EventAggregator.Events.Hardware;
using PeripherieBus.Contract.Hardware.Kamera.HD;
using Utilities;
using Quaternion = System.Numerics.Quaternion;

namespace PeripherieBus.Contract
{
    public abstract class KameraRenvenoHD : KameraRenvenoLichtFocus, IKameraHDFokusKalibriert, IKameraHD, IDigitalKey, IKameraOrtung
    {
        /// <summary>
        /// Backing field for CustomNorthRotation in degrees; UpdateLookDirection turns every look
        /// direction by this angle about -Y, and unfreezing FreezeLookDirection adjusts it.
        /// </summary>
        double _customNorthRotation;

        public ZURÜCK_AUF_SCHIEBEN_MODUS ZurückAufSchiebenModus
        {
            get { return this._zurückAufSchiebenModus; }
            set { this._zurückAufSchiebenModus = value; }
        }

        private float _zoom = 1f;
        private const float DEFAULT_ZOOM = 1f;
        private bool _hasOrtung = true;
        private IP_Devices _ipAdresse;
        private bool _isKameraNachObenOderUnten;
        private short _minFokus;
        private short _maxFokus;
        private short _standardFokus;
        private short _helligkeit;
        private double _steigungInGrad;
        private float _offsetX;
        private float _offsetY;
        private int _seriennummer;
        private bool _isZoomErlaubt;
        /// <summary>
        /// The first holds the direction after the corrected shift and north rotation, or the
        /// frozen direction; the second holds the direction after the actual shift and north
        /// rotation.
        /// </summary>
        private Vector3D _currentLookDirection,
                         _currentLookDirectionActual;
        /// <summary>
        /// World direction after the corrected shift and north rotation, never replaced by the
        /// frozen value; FreezeLookDirection compares against it when unfreezing.
        /// </summary>
        private Vector3 _currentLookDirectionKamera;
        private bool _lastAutoPilotStateAktiv;
        private double _zoomAnzeige;
        private bool _isInFallRohr;
        private ZURÜCK_AUF_SCHIEBEN_MODUS _zurückAufSchiebenModus = ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION;
        private bool _shiftNachObenAktiv;

        public event Action<bool> IsKameraNachObenOderUntenChanged;

        public KameraRenvenoHD(IPeripherie peripherie, IP_Devices ipAdresse)
            : base(peripherie)
        {
            IPAdresse = ipAdresse;
            // Flips the flag from its default false to true, so one
            // HDKameraBildShiftNachObenChanged event is published during construction, carrying
            // the concrete class's ShiftNachObenGrad.
            ShiftNachObenAktiv = true;
        }

        public bool DisableAusrichtenOnNormalMode { get; set; }

        public bool ForceAutoPilotDisabled { get; set; }

        public virtual void SetInputVideoResolution(int width, int height) { }

        public Vector3D CurrentLookDirection
        {
            get { return _currentLookDirection; }
            private set
            {
                // Vector3D comparison is component-wise, so a notification is raised only when the
                // direction actually differs.
                if (_currentLookDirection != value)
                {
                    _currentLookDirection = value;
                    OnPropertyChanged("CurrentLookDirection");
                }
            }
        }

        public Vector3D CurrentLookDirectionActual
        {
            get { return _currentLookDirectionActual; }
            private set
            {
                if (_currentLookDirectionActual != value)
                {
                    _currentLookDirectionActual = value;
                    OnPropertyChanged("CurrentLookDirectionActual");
                }
            }
        }

        /// <summary>
        /// CurrentLookDirection ohne CustomNorthRotation, nur für den KameraVideoMenuSymbolViewer
        /// </summary>
        public Vector3D CurrentLookDirectionWithoutCustomNorthRotation { get; private set; }

        public virtual double CustomNorthRotation
        {
            get { return _customNorthRotation; }
            set { if (_customNorthRotation != value) { _customNorthRotation = value; OnPropertyChanged("CustomNorthRotation"); } }
        }

        public virtual bool CanVermessen { get { return true; } }

        public float StandardZoom
        {
            get { return bd.IsCompactPlus ? 1f : DEFAULT_ZOOM; }
        }

        public virtual decimal StationierungOffsetVideoBild { get { return 0m; } }
        public virtual decimal Kameralänge { get { return 0m; } }
        public virtual decimal KameraDurchmesser { get { return 0m; } }
        public virtual decimal OptikAbstandVomBoden { get { return 0m; } }

        public bool IsZoomErlaubt
        {
            get { return _isZoomErlaubt; }
            set { _isZoomErlaubt = value; OnPropertyChanged("IsZoomErlaubt"); }
        }

        public bool HasOrtung
        {
            get { return _hasOrtung; }
            set { _hasOrtung = value; OnPropertyChanged("HasOrtung"); }
        }

        public int IpAdressNumber
        {
            // The enum value of IPAdresse as an integer; the outgoing messages cast the same value
            // to uint for IP_ADDRESS.
            get { return (int)IPAdresse; }
        }

        public int Seriennummer
        {
            get { return _seriennummer; }
            set { _seriennummer = value; OnPropertyChanged("Seriennummer"); }
        }

        public float Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = value;
            }
        }

        public double ZoomAnzeige
        {
            get { return _zoomAnzeige; }
            set
            {
                if (_zoomAnzeige != value)
                {
                    _zoomAnzeige = value;
                    OnPropertyChanged("ZoomAnzeige");
                }
            }
        }

        /// <summary>
        /// Stores the raw zoom factor; ZoomAnzeige is only updated when showÄnderung is set and
        /// otherwise keeps its previous value.
        /// </summary>
        public void SetZoom(float änderung, bool showÄnderung)
        {
            Zoom = änderung;

            if (showÄnderung)
            {
                // Display value is the factor times 10 minus 10, rounded: factor 1.0 shows 0 and
                // factor 1.5 shows 5.
                double zoom = Math.Round((Zoom * 10d) - 10d, 0);
                ZoomAnzeige = zoom;
                OnPropertyChanged("ZoomAnzeige");
            }
        }

        public virtual float OffsetX
        {
            get { return _offsetX; }
            set
            {
                if (_offsetX == value)
                    return;

                _offsetX = value;
            }
        }

        public virtual float OffsetY
        {
            get { return _offsetY; }
            set
            {
                _offsetY = value;
            }
        }

        public IP_Devices IPAdresse
        {
            get { return _ipAdresse; }
            set
            {
                _ipAdresse = value;
            }
        }

        public short MinFokus
        {
            get { return _minFokus; }
            set { _minFokus = value; }
        }

        public short MaxFokus
        {
            get { return _maxFokus; }
            set { _maxFokus = value; }
        }

        public short StandardFokus
        {
            get { return _standardFokus; }
            set { _standardFokus = value; }
        }

        public short Helligkeit
        {
            get { return _helligkeit; }
            set { _helligkeit = value; }
        }

        public double SteigungInGrad
        {
            get { return _steigungInGrad; }
            set
            {
                if (_steigungInGrad != value)
                {
                    _steigungInGrad = value;

                    // More than 70 degrees either way counts as looking up or down: -75 sets the
                    // flag, while exactly 70 clears it. The flag's setter raises its event only
                    // when the result differs.
                    if (Math.Abs(_steigungInGrad) > 70)
                    {
                        IsKameraNachObenOderUnten = true;
                    }
                    else
                    {
                        IsKameraNachObenOderUnten = false;
                    }
                }
            }
        }

        public virtual bool IsInFallRohr
        {
            get { return _isInFallRohr; }
            protected set
            {
                if (_isInFallRohr != value)
                {
                    _isInFallRohr = value;

                    // Published only on a real change and carries the new state.
                    EventAggregator.EventAggregator.Instance.Publish<HDKameraIsInFallRohrChanged>(new HDKameraIsInFallRohrChanged()
                    {
                        IsInFallRohr = _isInFallRohr
                    });
                }
            }
        }

        /// <summary>
        /// Null while not in a downpipe; UpdateIsInFallRohr sets it before IsInFallRohr, so it
        /// already holds the new value when the change event goes out.
        /// </summary>
        public virtual bool? IsFallRohrNachOben { get; protected set; }
        public virtual double ShiftNachObenGrad { get { return 0; } }
        protected bool ShiftNachObenAktiv
        {
            get { return _shiftNachObenAktiv; }
            set
            {
                if (_shiftNachObenAktiv != value)
                {
                    _shiftNachObenAktiv = value;
                    // The event also carries ShiftNachObenGrad, which is 0 unless a derived class
                    // overrides it.
                    EventAggregator.EventAggregator.Instance.Publish<HDKameraBildShiftNachObenChanged>(
                        new HDKameraBildShiftNachObenChanged()
                        {
                            Aktiv = _shiftNachObenAktiv,
                            Grad = ShiftNachObenGrad
                        });
                }
            }
        }

        public bool IsKameraNachObenOderUnten
        {
            get { return _isKameraNachObenOderUnten; }
            set
            {
                if (_isKameraNachObenOderUnten != value)
                {
                    _isKameraNachObenOderUnten = value;
                    IsKameraNachObenOderUntenChanged?.Invoke(_isKameraNachObenOderUnten);
                }
            }
        }

        public abstract double FieldOfView { get; }

        public abstract bool IsVermessenModusAktiv { get; set; }

        public abstract bool IsChangeStationierungBlickwinkel { get; }

        public virtual double KameraYAchseVerdrehung
        {
            get { return _kameraYAchseVerdrehung; }
            set
            {
                if (_kameraYAchseVerdrehung != value)
                {
                    _kameraYAchseVerdrehung = value;
                }
            }
        }
        protected double _kameraYAchseVerdrehung;

        public virtual double PlanVerdrehung { get; set; }

        public virtual Vector ShiftInGradActual { get { return new Vector(); } }

        public virtual Vector ShiftInGradCorrected { get { return new Vector(); } }

        public DateTime LastManualMove { get; set; }

        public bool AutoPilotExplicitlySet { get; set; }

        /// <summary>
        /// Pitch is the asin of the normalized Y component, in degrees. Entering requires more than
        /// 80 degrees and leaving requires less than 60, so any value in between keeps the current
        /// state. Example: Y = 0.99 gives about 81.9 degrees and enters with IsFallRohrNachOben
        /// true, and Y = -0.99 enters with it false.
        /// </summary>
        public virtual void UpdateIsInFallRohr(Vector3D direction)
        {
            var winkelSteigung = (Math.Asin(direction.AsNormalized().Y) / Math.PI) * 180.0;

            if (!IsInFallRohr)
            {
                if (Math.Abs(winkelSteigung) > 80)
                {
                    this.IsFallRohrNachOben = winkelSteigung > 0;
                    IsInFallRohr = true;
                }
            }
            else
            {
                if (Math.Abs(winkelSteigung) < 60)
                {
                    IsFallRohrNachOben = null;
                    IsInFallRohr = false;
                }
            }
        }

        /// <summary>
        /// Uses the same pitch measure with the hysteresis reversed: the upward shift turns off
        /// above 80 degrees and turns back on only below 60, so 70 degrees leaves whichever state
        /// is current.
        /// </summary>
        public virtual void UpdateShiftNachObenAktiv(Vector3D direction)
        {
            var winkelSteigung = (Math.Asin(direction.AsNormalized().Y) / Math.PI) * 180.0;

            if (!ShiftNachObenAktiv)
            {
                if (Math.Abs(winkelSteigung) < 60)
                {
                    ShiftNachObenAktiv = true;
                }
            }
            else
            {
                if (Math.Abs(winkelSteigung) > 80)
                {
                    ShiftNachObenAktiv = false;
                }
            }
        }

        public virtual void SetzeVermessenModus()
        {
        }

        public virtual void SetzeFeststellungModus()
        {
        }

        private bool _freezeLookDirection;
        /// <summary>
        /// Turning the freeze on only sets the flag, and the next UpdateLookDirection captures the
        /// frozen vector and north rotation. Turning it off folds the azimuth difference between
        /// the shown direction and the live camera direction into CustomNorthRotation, then drops
        /// the captured values.
        /// </summary>
        public bool FreezeLookDirection
        {
            get { return _freezeLookDirection; }
            set
            {
                if (_freezeLookDirection != value)
                {
                    if (!value)
                    {
                        var dir = CurrentLookDirection;
                        var dirKamera = _currentLookDirectionKamera;
                        // sorgt dafür, dass sich die absolute Blickrichtung des Schiebers nicht ändert
                        var absBlickwinkelNeu = Math.Atan2(dir.Z, dir.X) * 180.0 / Math.PI;
                        // Azimuths come from atan2(Z, X) in degrees: a shown direction at 30 and a
                        // camera direction at 10 raise CustomNorthRotation by 20.
                        var absBlickwinkelKameraAltOhneCustomNorthVerschieben = Math.Atan2(dirKamera.Z, dirKamera.X) * 180.0 / Math.PI;
                        CustomNorthRotation += absBlickwinkelNeu - absBlickwinkelKameraAltOhneCustomNorthVerschieben;

                        _freezeLookDirectionVector = null;
                        _freezeCustomNorthRotation = null;
                    }
                    _freezeLookDirection = value;
                }
            }
        }
        /// <summary>
        /// Captured on the first UpdateLookDirection after freezing; both are null while not frozen
        /// and before that update.
        /// </summary>
        Vector3D? _freezeLookDirectionVector;
        double? _freezeCustomNorthRotation;

        /// <summary>
        /// Autopilot state stored by SaveLastAutoPilotState for RestoreLastAutoPilotState.
        /// </summary>
        public bool LastAutoPilotStateAktiv
        {
            get { return _lastAutoPilotStateAktiv; }
            set { _lastAutoPilotStateAktiv = value; }
        }

        private bool _lastKameraGroßerBereich;
        public bool LastKameraGroßerBereichErlaubt
        {
            get { return _lastKameraGroßerBereich; }
            set { _lastKameraGroßerBereich = value; }
        }

        public virtual float KameraRotation { get; set; }

        /// <summary>
        /// Acts only when the concrete camera also implements IKameraRenvenoAutoPilot. The current
        /// state is stored before autoPilotOff can switch it off, and AutoPilotExplicitlySet stays
        /// raised until the restore clears it.
        /// </summary>
        public void SaveLastAutoPilotState(bool autoPilotOff)
        {
            var autopilot = this as IKameraRenvenoAutoPilot;
            if (autopilot != null)
            {
                LastAutoPilotStateAktiv = autopilot.AutoPilotAktiv;
                if (autoPilotOff)
                    autopilot.AutoPilotAktiv = false;
                autopilot.AutoPilotExplicitlySet = true;
            }
        }

        /// <summary>
        /// Writes back the state saved by SaveLastAutoPilotState and clears AutoPilotExplicitlySet;
        /// without a prior save it writes the default false.
        /// </summary>
        public virtual void RestoreLastAutoPilotState(bool useCurrentDirectionAsDestination)
        {
            var autopilot = this as IKameraRenvenoAutoPilot;
            if (autopilot != null)
            {
                autopilot.AutoPilotAktiv = LastAutoPilotStateAktiv;
                autopilot.AutoPilotExplicitlySet = false;
            }
        }

        /// <summary>
        /// The base class has no shift; derived cameras override these.
        /// </summary>
        protected virtual Vector GetShiftGrad()
        {
            return new Vector(0, 0);
        }

        protected virtual Vector GetNullPunktCorrectedShift()
        {
            return new Vector(0, 0);
        }

        /// <summary>
        /// Selects which of two fixed axis conventions UpdateLookDirection uses to turn the sensor
        /// quaternion into a world matrix.
        /// </summary>
        protected virtual bool QuaternionToMatrixVertauscht { get { return false; } }
        /// <summary>
        /// Recomputes every look direction from a new orientation quaternion and publishes the
        /// results. The order of steps matters: _currentLookDirectionKamera is taken before the
        /// freeze is applied, and the freeze capture at the end reads the finished
        /// CurrentLookDirection.
        /// </summary>
        public virtual void UpdateLookDirection(float w, float x, float y, float z)
        {
            // System.Numerics uses row vectors, so in each product the left matrix is applied
            // first: -90 degrees about Z, then the normalized quaternion with sign-changed
            // components, then 0 or 180 degrees about Y, and finally -90 degrees about X.
            var m = QuaternionToMatrixVertauscht
                        ?
                          Matrix4x4.CreateFromAxisAngle(new Vector3(0f, 0f, 1f), (float)(-90f / 180d * Math.PI))
                        * Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(-x, -y, -z, -w)))
                        * Matrix4x4.CreateFromAxisAngle(new Vector3(0f, 1f, 0f), (float)(0f / 180d * Math.PI))
                        * Matrix4x4.CreateFromAxisAngle(new Vector3(1f, 0f, 0f), (float)(-90f / 180d * Math.PI))
                        : Matrix4x4.CreateFromAxisAngle(new Vector3(0f, 0f, 1f), (float)(-90f / 180d * Math.PI))
                        * Matrix4x4.CreateFromQuaternion(Quaternion.Normalize(new Quaternion(x, -y, -z, w)))
                        * Matrix4x4.CreateFromAxisAngle(new Vector3(0f, 1f, 0f), (float)(180f / 180d * Math.PI))
                        * Matrix4x4.CreateFromAxisAngle(new Vector3(1f, 0f, 0f), (float)(-90f / 180d * Math.PI));

            // In the camera's own frame forward is -Z and up is +Y; both are carried into the
            // world frame and normalized.
            var lookDir = Vector3.Transform(new Vector3(0, 0, -1),
                                            m).AsNormalized();

            var kameraOben = Vector3.Transform(new Vector3(0, 1, 0),
                                            m).AsNormalized();

            // Camera right axis (forward × up); together with up it spans the image plane used by
            // the shift rotations.
            var cross = Vector3.Cross(lookDir, kameraOben).AsNormalized();

            var shift = ShiftInGradActual;
            var shiftRotationMatrix = Matrix4x4.Identity;
            // A shift (X, Y) in degrees becomes one rotation by the shift length about the axis
            // cross*Y + up*X, so (3, 4) turns 5 degrees. A zero shift keeps the identity and never
            // normalizes a zero axis.
            if (shift.Length > 0)
                shiftRotationMatrix = Matrix4x4.CreateFromAxisAngle(Vector3.Normalize(cross * (float)shift.Y +
                                                                                      kameraOben * (float)shift.X),
                                                                    (float)(shift.Length / 180.0 * Math.PI));
            // Damit stimmt die Richtung zum Zielpunkt
            // aber der Bildhorizont entspricht noch nicht
            // der Mitte des TFT
            var lookDirShifted = Vector3.Transform(lookDir,
                                                   shiftRotationMatrix);

            var shiftCorrected = ShiftInGradCorrected;
            var shiftRotationMatrixCorrected = Matrix4x4.Identity;
            // Same construction with ShiftInGradCorrected; lookDirCorrected feeds
            // CurrentLookDirection, the published MitBildShift direction and the variant without
            // north rotation.
            if (shiftCorrected.Length > 0)
                shiftRotationMatrixCorrected = Matrix4x4.CreateFromAxisAngle(Vector3.Normalize(cross * (float)shiftCorrected.Y +
                                                                                               kameraOben * (float)shiftCorrected.X),
                                                                             (float)(shiftCorrected.Length / 180.0 * Math.PI));
            var lookDirCorrected = Vector3.Transform(lookDir,
                                                     shiftRotationMatrixCorrected);

            // A rotation by CustomNorthRotation degrees about -Y is the same as a negative
            // rotation about +Y.
            var lookDirPostCustomNorthRotation = Vector3.Transform(lookDirCorrected,
                                                                   Matrix4x4.CreateFromAxisAngle(new Vector3(0, -1, 0), (float)(CustomNorthRotation / 180.0 * Math.PI)));

            // muss nach Nullpunktkorrektur aber vor FreezeLookDirection stehen
            // SaveLastAutoPilotState muss auf die Nullpunkt korrigierte Richtung arbeiten
            _currentLookDirectionKamera = lookDirPostCustomNorthRotation;

            // While frozen with captured values, X and Z come from the frozen vector and only Y
            // follows the camera; that vector is turned by however much CustomNorthRotation has
            // changed since the freeze. Otherwise the live north-rotated direction is used.
            CurrentLookDirection = (FreezeLookDirection && _freezeLookDirectionVector != null && _freezeCustomNorthRotation != null)
                                    ? Vector3.Transform(new Vector3((float)_freezeLookDirectionVector.Value.X,
                                                                    lookDirCorrected.Y,
                                                                    (float)_freezeLookDirectionVector.Value.Z),
                                                        Matrix4x4.CreateFromAxisAngle(new Vector3(0, -1, 0),
                                                                                      (float)((CustomNorthRotation -
                                                                                               _freezeCustomNorthRotation.Value) /
                                                                                               180.0 *
                                                                                               Math.PI))).ToVector3D()
                                    : lookDirPostCustomNorthRotation.ToVector3D();
            // Built from the actual shift rather than the corrected one, and never frozen.
            CurrentLookDirectionActual = Vector3.Transform(lookDirShifted,
                                                           Matrix4x4.CreateFromAxisAngle(new Vector3(0, -1, 0),
                                                                                         (float)(CustomNorthRotation / 180.0 * Math.PI))).ToVector3D();
            CurrentLookDirectionWithoutCustomNorthRotation = lookDirCorrected.ToVector3D();

            var newLook = new double[] { CurrentLookDirection.X, CurrentLookDirection.Y, CurrentLookDirection.Z };

            // The 3D direction event is skipped when any component is NaN, while the absolute
            // direction event below is always sent, on a background thread.
            if (newLook.All(d => !double.IsNaN(d)))
                EventAggregator.EventAggregator.Instance.Publish(
                    new HDKamera3DLookDirectionChanged()
                    {
                        LookDirection = CurrentLookDirection,
                        LookDirectionActual = CurrentLookDirectionActual
                    });

            EventAggregator.EventAggregator.Instance.Publish<KameraAbsoluteRichtungChanged>(
                new KameraAbsoluteRichtungChanged()
                {
                    PhysikalischeRichtung = lookDir.ToVector3D(),
                    PhysikalischeXRichtung = cross.ToVector3D(),
                    PhysikalischeYRichtung = kameraOben.ToVector3D(),
                    PhysikalischeRichtungMitBildShift = lookDirCorrected.ToVector3D(),
                    PhysikalischeRichtungMitBildShiftActual = lookDirShifted.ToVector3D()
                },
                publishThread: PublishThread.Background);

            // First call after the freeze was turned on: captures the direction just computed,
            // which is still unfrozen because the vector was null, together with the north
            // rotation it used.
            if (FreezeLookDirection && _freezeLookDirectionVector == null)
            {
                _freezeLookDirectionVector = CurrentLookDirection;
                _freezeCustomNorthRotation = CustomNorthRotation;
            }
        }

        protected bool IsFallRohrDirection(Vector3D v)
        {
            // A single 70 degree pitch threshold without hysteresis, the same limit
            // IsKameraNachObenOderUnten uses.
            return Math.Abs(Math.Asin(v.AsNormalized().Y) / Math.PI * 180d) > 70d;
        }

        private short _lastKameraModus;
        public short LastKameraModus
        {
            get { return _lastKameraModus; }
            set
            {
                if (_lastKameraModus != value)
                {
                    _lastKameraModus = value;
                    OnPropertyChanged("LastKameraModus");
                }
            }
        }

        /// <summary>
        /// Sends the zoom in tenths, so factor 1.5 becomes 15, together with the camera mode. The
        /// mode is then written to the backing field directly, so no LastKameraModus notification
        /// is raised.
        /// </summary>
        protected void SendeAktuellenZoom(short kameraModus)
        {
            CANMsg msg = bd.CanMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, (short)(Zoom * 10), kameraModus);
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);

            if (_lastKameraModus != kameraModus)
            {
                _lastKameraModus = kameraModus;
            }
        }

        /// <summary>
        /// Builds the locator message for the given frequency and tags it with this camera's
        /// address before sending.
        /// </summary>
        public void SetOrtung(short frequenz)
        {
            CANMsg msg = _canMessageProvider.GetOrtungssonde(frequenz);
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);
        }

        public void PublishZoomChanged()
        {
            EventAggregator.EventAggregator.Instance.Publish<VideoBildZoomPositionChanged>(new VideoBildZoomPositionChanged()
            {
                Zoom = Zoom,
                OffsetX = OffsetX,
                OffsetY = OffsetY
            });
        }

        internal void AddGravitätsdaten(short x, short y, short z)
        { }

        /// <summary>
        /// Converts a slope angle to percent grade with one decimal: 45 degrees gives 100.0 and 10
        /// degrees gives 17.6.
        /// </summary>
        public double GetProzent(double grad)
        {
            return Math.Round(Math.Tan(grad / 180 * Math.PI) * 100.0, 1);
        }

        /// <summary>
        /// Focus changes and light changes send the same combined message, so each one also carries
        /// the current value of the other.
        /// </summary>
        protected override void SendFocusChanged(double focus)
        {
            SendLichtFocusChanged();
        }

        public override void SendLichtChanged()
        {
            SendLichtFocusChanged();
        }

        private void SendLichtFocusChanged()
        {
            // Focus and Licht are cast to short for the message.
            CANMsg msg = _canMessageProviderHD.GetFokusUndHelligkeit((short)Focus, (short)Licht);
            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);
        }

        public event Action FokusMinMaxStandardChanged;

        public void SendFokusMinMaxStandardChanged()
        {
            // Copying the delegate first keeps a handler that is removed between the check and the
            // call from causing a NullReferenceException.
            var fokusChanged = this.FokusMinMaxStandardChanged;
            if (fokusChanged != null)
                fokusChanged();
        }

        public event Action ModusChanged;
    }
}
