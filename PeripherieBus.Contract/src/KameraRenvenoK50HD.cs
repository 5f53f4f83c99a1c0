/*
 * Drives a camera head over CAN. It turns joystick, rotation and autopilot input into image-shift
 * commands (a direction in tenths of a degree plus a length in pixels) and keeps the overlay
 * offset in step through KameraHaltebetriebMove. It resends the image rotation whenever the
 * camera, plan or north rotation changes, and UpdateBildShiftUndRotation sends rotation before
 * shift. Normal and Haltebetrieb mode are switched through IsNormal and IsHaltebetrieb, both gated
 * by CanChangeModus. Leaving normal mode saves the autopilot state, focus and light, and returning
 * restores or realigns them. Alignment runs as a background task in 40 ms steps, and Move sends
 * nothing while it runs.
 */
using EventAggregator;
using EventAggregator.Events;
using EventAggregator.Events.Hardware;
using System;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using Utilities;
using System.Windows;
using System.Runtime.CompilerServices;
using Vector = System.Windows.Vector;

namespace PeripherieBus.Contract
{
   public class KameraRenvenoK50HD : KameraRenvenoHD, IKameraMove, IKameraVerlaufsmessung, IKameraModusChanged, IKameraMoveExponential, IKameraRenvenoAutoPilot, ISubscriber<EventAggregator.Events.Hardware.HDKameraIsInFallRohrChanged>, IKameraTemperatur, IKameraFeuchtigkeit, IFeststellungEingabe, IKameraAusrichten, IMakroAusrichten, ILichtAusrichten, INennweiteAnMuffe
   {
      #region Private Fields

      /// <summary>
      /// Created in the constructor with lambdas that read AutoPilotAktiv and _autoPilotGeradeAktiv
      /// live. Its InfoChanged event is what produces the autopilot shift corrections.
      /// </summary>
      private readonly AutoPilot _autoPilot;
      /// <summary>
      /// Set by MuffeAmBodenAnschauen while the floor view is active. SetLastX and SetLastY then
      /// drop joystick axis values so the forced downward shift is not disturbed.
      /// </summary>
      private bool _ignoreMoveXY;
      private bool _isNormal;
      private bool _isHaltebetrieb;
      /// <summary>
      /// Direction of the last sent shift in tenths of a degree, measured from +Y towards +X, so
      /// 900 means 90 degrees. It is stored unrounded, and the CAN message gets the rounded value.
      /// </summary>
      private double _richtungsWinkelZehntelGrad;
      /// <summary>
      /// Length of the last sent shift in pixels, clamped to 0..MaxShiftPixel (300) before it is
      /// stored.
      /// </summary>
      private double _shiftPixel;
      /// <summary>
      /// Starts false and is only set true in the finally block of a BildShiftAnimation task. Move
      /// therefore sends no shift until such a task has finished, and it sends none while one is
      /// running.
      /// </summary>
      private bool _isBildshiftFertig;
      private bool _disposed;
      /// <summary>
      /// False means the autopilot must first capture the current look direction as its
      /// destination. True means InfoChanged is applying corrections towards that destination.
      /// </summary>
      private bool _lastAutoPilotState;
      /// <summary>
      /// True only while InfoChanged is in its correction branch. AutoPilot reads it through the
      /// lambda passed in the constructor.
      /// </summary>
      private bool _autoPilotGeradeAktiv;
      /// <summary>
      /// Last manual shift as a vector and its size in degrees. The autopilot locks on only when
      /// both are non-null, and an autopilot shift or a realignment clears them.
      /// </summary>
      private Vector? _lastManualBildShiftVector;
      private double? _lastManualBildShiftWinkelGrad;
      private bool _autoPilotAktiv;
      /// <summary>
      /// Running alignment task, together with the flag its loop checks on every step so that
      /// StoppeBildShiftTimer can end it early.
      /// </summary>
      private Task _bildShiftAnimation;
      private bool _keepBildShiftAnimationRunning;
      /// <summary>
      /// Percent vector of the last shift actually sent. Autopilot updates closer than half a pixel
      /// to it may be suppressed.
      /// </summary>
      private Vector? _lastPercent;
      private Vector? _lastMove;
      private double _temperatur;
      private bool _isTemperaturZuHoch;
      private bool _isTemperaturKritisch;
      private double _feuchtigkeit;
      private bool _isFeuchtigkeitZuHoch;
      /// <summary>
      /// Snapshot of the last autopilot shift and whether the autopilot was on. Returning to normal
      /// mode with ALTE_POSITION replays it without an animation.
      /// </summary>
      private LastAutoPilotSendInfosK50HD _lastAutoPilotSendInfo;
      private float? _initialKameraRotation;
      /// <summary>
      /// Rotation last sent by UpdateVerdrehung. It is used to rotate shift vectors into image
      /// space and to compute how much the rotation changed.
      /// </summary>
      private double _lastVerdrehungGrad;
      /// <summary>
      /// SetMoveExpo ignores joystick input until this time, which is set one second ahead whenever
      /// IsInFallRohr changes.
      /// </summary>
      private DateTime _ignoreJoystickUntil;
      /// <summary>
      /// Time of the last joystick shift. The autopilot skips corrections for 100 ms after it, and
      /// MinValue means it never blocks at start.
      /// </summary>
      private DateTime _lastManualInput = DateTime.MinValue;
      /// <summary>
      /// Focus and light saved when normal mode is left, and written back when returning with
      /// ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION.
      /// </summary>
      private double _lastNormalKameraFocus = 100;
      private double _lastNormalKameraLicht = 100;
      /// <summary>
      /// Cleared while MuffeAmBodenAnschauen is active. IsNormal and IsHaltebetrieb then refuse
      /// every change.
      /// </summary>
      private bool _canChangeModus = true;
      private int _focusAusrichten = 100; 

      #endregion Private Fields

      #region Public Properties

      public int FocusAusrichten
      {
         get
         {
            return _focusAusrichten;
         }
         set
         {
            _focusAusrichten = value;
         }
      }

      /// <summary>
      /// Light level applied by MakroAusrichten after it starts the alignment, with FocusAusrichten
      /// as its focus counterpart.
      /// </summary>
      public int LichtAusrichten { get; set; } = 70;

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

      public override double FieldOfView
      {
         get
         {
            return 48;

         }
      }

      public override Vector ShiftInGradCorrected
      {
         get
         {
            return GetNullPunktCorrectedShift();
         }
      }

      public override Vector ShiftInGradActual
      {
         get
         {
            return GetShiftGrad();
         }
      }

      /// <summary>
      /// A changed value first recomputes the two warning flags, so listeners of Temperatur already
      /// see consistent flags.
      /// </summary>
      public double Temperatur
      {
         get { return _temperatur; }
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

      public double Feuchtigkeit
      {
         get { return _feuchtigkeit; }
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
      /// Two thresholds apply. Above 60 both flags are set, from above 50 up to 60 only
      /// IsTemperaturKritisch is set, so 55 gives kritisch true and zu hoch false, and 50 or less
      /// clears both.
      /// </summary>
      void UpdateIsTemperaturZuHoch()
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
      /// The comparison is strict, so 80 exactly is not too high but 80.1 is.
      /// </summary>
      void UpdateIsFeuchtigkeitZuHoch()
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

      public override decimal StationierungOffsetVideoBild
      {
         get
         {
            return (decimal)-0.03;
         }
      }

      public override decimal Kameralänge
      {
         get
         {
            return (decimal)0.193;
         }
      }

      public override decimal KameraDurchmesser
      {
         get
         {
            return (decimal)0.050;
         }
      }

      public override decimal OptikAbstandVomBoden
      {
         get
         {
            return (decimal)0.025;
         }
      }

      /// <summary>
      /// KameraModusBlockedChanged is raised on every attempted change, before the block check, so
      /// listeners learn about a refused switch too. Setting false only saves focus and light and
      /// does not set IsHaltebetrieb.
      /// </summary>
      public bool IsNormal
      {
         get { return _isNormal; }
         set
         {
            if (_isNormal != value)
            {
               KameraModusBlockedChanged?.Invoke(CanChangeModus);
               if (CanChangeModus)
               {

                  _isNormal = value;

                  if (value) KameraModusChanged?.Invoke();

                  OnPropertyChanged(nameof(IsNormal));
                  OnPropertyChanged(nameof(IsVermessenModusAktiv));

                  if (_isNormal)
                  {//Von Non-Normalmode nach Normalmode => Ausrichten
                     // Turns the autopilot back on if it was active when Haltebetrieb was entered
                     // (IsHaltebetrieb saves that state).
                     if(LastAutoPilotStateAktiv)
                     {
                        AutoPilotAktiv = true;
                     }      
                     if (Zoom != StandardZoom) this.KameraDigitalZoom.StarteZoomAnimation((float)StandardZoom, 0, 0);

                     // IsHaltebetrieb is already false at this point, so SendeAktuellenZoom below
                     // sends 0.
                     IsZoomErlaubt = false;
                     IsHaltebetrieb = false;

                     AktK50DModus = CamFlexHDModus.NORMAL;
                     OnPropertyChanged(nameof(IsNormal));
                     SendeAktuellenZoom(Convert.ToInt16(IsHaltebetrieb));

                     // Manual shift values are cleared, so the autopilot cannot lock again until a
                     // joystick move or a finished Ausrichten sets them.
                     _lastManualBildShiftVector = null;
                     _lastManualBildShiftWinkelGrad = null;

                     if (DisableAusrichtenOnNormalMode == false)
                     {

                        if (ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION)
                        {
                           if (bd?.KameraFocus is not null)
                              bd.KameraFocus.Focus = _lastNormalKameraFocus;
                           if (bd?.KameraLicht is not null)
                              bd.KameraLicht.Licht = _lastNormalKameraLicht;

                           // If the autopilot was running before Haltebetrieb, its last shift is
                           // replayed directly, including the overlay vector. Otherwise the camera
                           // realigns with an animation.
                           if (AutoPilotAktiv && LastAutoPilotSendInfo.IsAutoPilotAktiv)
                           {
                              CANMsg msg = _canMessageProviderHD.GetCamFlexHD_Schwenken(LastAutoPilotSendInfo.RichtungsWinkelZehntelGradGerundet, 0, 0, LastAutoPilotSendInfo.ShiftPixelGerundet);
                              msg.IP_ADDRESS = (uint)IPAdresse;
                              bd.SendToCan(msg);
                              // AutoPilotAktiv is true inside this branch, so CameraMoved reports
                              // false here, meaning not the joystick.
                              OnCameraMoved(!AutoPilotAktiv);

                              RichtungsWinkelZehntelGrad = LastAutoPilotSendInfo.RichtungsWinkelZehntelGradGerundet;
                              ShiftPixel = LastAutoPilotSendInfo.ShiftPixelGerundet;

                              KameraHaltebetriebMove.SetHalteBetriebValues(LastAutoPilotSendInfo.HalteBetriebVector.X, LastAutoPilotSendInfo.HalteBetriebVector.Y, true);
                           }
                           else Ausrichten();
                        }
                        else if (ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.AUSRICHTEN)
                        {
                           MakroAusrichten();
                        }
                        else if (ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.KEIN_AUSRICHTEN)
                        {
                           // Nichts tun
                        }

                     }
                     UpdateAutoPilotEnabled();
                  }
                  else
                  {
                     // Saved only when leaving normal mode. These are the values that
                     // ALTE_POSITION restores.
                     if (bd?.KameraFocus is not null)
                        _lastNormalKameraFocus = bd.KameraFocus.Focus;
                     if (bd?.KameraLicht is not null)
                        _lastNormalKameraLicht = bd.KameraLicht.Licht;

                     //Alles andere nicht-normal. Zum Beispiel Haltebetrieb
                  }
               }
            }
         }
      }

      /// <summary>
      /// Only switching on has side effects. Switching off just clears the flag, and setting
      /// IsNormal to true is what turns Haltebetrieb off.
      /// </summary>
      public bool IsHaltebetrieb
      {
         get { return _isHaltebetrieb; }
         set
         {
            if (_isHaltebetrieb != value)
            {
               KameraModusBlockedChanged?.Invoke(CanChangeModus);
               if (CanChangeModus)
               {
                  _isHaltebetrieb = value;
                  OnPropertyChanged(nameof(IsHaltebetrieb));
                  if (_isHaltebetrieb)
                  {//Von Normalmode nach Non-Normalmode => Bild einfrieren
                     // The autopilot state must be saved before AutoPilotAktiv is cleared below,
                     // otherwise the snapshot would always read false.
                     LastAutoPilotSendInfo.IsAutoPilotAktiv = AutoPilotAktiv;
                     LastAutoPilotStateAktiv = AutoPilotAktiv;
                     IsZoomErlaubt = true;
                     AutoPilotAktiv = false;
                     // This goes through the IsNormal setter, which saves focus and light before
                     // Haltebetrieb takes over.
                     IsNormal = false;
                     AktK50DModus = CamFlexHDModus.HALTEBETRIEB;
                     OnPropertyChanged(nameof(IsHaltebetrieb));
                     KameraModusChanged?.Invoke();
                     SendeAktuellenZoom(Convert.ToInt16(IsHaltebetrieb));
                     UpdateAutoPilotEnabled();
                  }
               }
            }
         }
      }

      public CamFlexHDModus AktK50DModus { get; private set; }

      public KameraRenvenoHDHaltebetriebTimerMove KameraHaltebetriebMove { get; }

      public KameraDigitalZoom KameraDigitalZoom { get; }

      public double LastX
      {
         get
         {
            return KameraHaltebetriebMove.LastX;
         }
      }

      public double LastY
      {
         get
         {
            return KameraHaltebetriebMove.LastY;
         }
      }

      /// <summary>
      /// Converts tenths to degrees, so 1800 becomes 180.
      /// </summary>
      public double BildShiftRichtungsWinkelGrad { get => RichtungsWinkelZehntelGrad / 10; }

      public double RichtungsWinkelZehntelGrad
      {
         get { return _richtungsWinkelZehntelGrad; }
         set
         {
            if (value != _richtungsWinkelZehntelGrad)
            {
               _richtungsWinkelZehntelGrad = value;
            }
         }
      }

      double ShiftPixel
      {
         get { return _shiftPixel; }
         set
         {
            if (value != _shiftPixel)
            {
               _shiftPixel = value;
            }
         }
      }


      /// <summary>
      /// Stored shift limited to 300 px, even if a larger value were ever set.
      /// </summary>
      double IstShiftPixel => Math.Min(ShiftPixel, MaxShiftPixel);

      /// <summary>
      /// ShiftProGrad is pixels per degree (8.68 / StandardZoom). With StandardZoom 1, the maximum
      /// of 300 px corresponds to about 34.6 degrees.
      /// </summary>
      public double IstShiftGrad => IstShiftPixel / ShiftProGrad;

      double MaxShiftPixel => 300;

      double ShiftProGrad
      {
         get
         {
            return 8.68 / StandardZoom;
         }
      }


      /// <summary>
      /// Percent inputs are scaled to pixels, so 100 % equals 300 px and 1 % equals 3 px.
      /// </summary>
      double ShiftPixelProProzent
      {
         get
         {
            return MaxShiftPixel / 100;
         }
      }


      #endregion Public Properties

      #region Private Properties

      /// <summary>
      /// Computed fresh on every read. With ShiftNachObenAktiv the zero point is 10 degrees
      /// straight up (X 0). With ShiftProGrad 8.68 that gives ShiftPixel 86.8 and ShiftProzentY
      /// 28.93, and without it everything is zero.
      /// </summary>
      private ShiftNullPunkt CurrentShiftNullPunkt
      {
         get
         {
            const double shiftNullPunkt = 10;
            ShiftNullPunkt result;
            if (ShiftNachObenAktiv)
            {
               result = new(shiftNullPunkt, 0, shiftNullPunkt * ShiftProGrad / ShiftPixelProProzent, shiftNullPunkt * ShiftProGrad);
            }
            else
            {
               result = new(0, 0, 0, 0);
            }
            return result;
         }
      }

      /// <summary>
      /// X is 0 in both branches. Y truncates, so 28.93 % × 3 becomes (short)86.8, which is 86 px.
      /// </summary>
      public short ShiftNullPunktX
      {
         get
         {
            return (short)(CurrentShiftNullPunkt.ShiftProzentX * ShiftPixelProProzent);
         }
      }

      public short ShiftNullPunktY
      {
         get
         {
            return (short)(CurrentShiftNullPunkt.ShiftProzentY * ShiftPixelProProzent);
         }
      }

      /// <summary>
      /// Switching off resets the lock and records the zero point as the last manual shift. The
      /// next switch-on then makes InfoChanged capture a new destination first.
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
               if (!value)
               {
                  _lastAutoPilotState = false;//Sonst unten schlägt die Bedingung des 'IF' fehl!
                  _lastManualBildShiftWinkelGrad = CurrentShiftNullPunkt.ShiftPixel / ShiftProGrad;
                  _lastManualBildShiftVector = CurrentShiftNullPunkt.ShiftRichtung;
               }
               AutoPilotChanged?.Invoke(value);
               OnPropertyChanged(nameof(AutoPilotAktiv));
            }
         }
      }

      /// <summary>
      /// Overlay offsets live in KameraHaltebetriebMove, and BildShiftAnimation steps them through
      /// these properties.
      /// </summary>
      public override float OffsetX
      {
         get { return KameraHaltebetriebMove.OffsetX; }
         set { KameraHaltebetriebMove.OffsetX = value; }
      }

      public override float OffsetY
      {
         get { return KameraHaltebetriebMove.OffsetY; }
         set { KameraHaltebetriebMove.OffsetY = value; }
      }

      public override bool IsChangeStationierungBlickwinkel => IsVermessenModusAktiv == false;

      /// <summary>
      /// Measuring mode and normal mode are the same state, so setting this runs the full IsNormal
      /// transition.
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

      public bool IsFeststellung
      {
         get
         {
            if (this.IsHaltebetrieb)
               return true;

            return false;
         }
      }

      private LastAutoPilotSendInfosK50HD LastAutoPilotSendInfo => _lastAutoPilotSendInfo;

      /// <summary>
      /// Rotation is resent and the shift corrected only on a real change. CustomNorthRotation
      /// below does it on every assignment.
      /// </summary>
      public override double PlanVerdrehung
      {
         get => base.PlanVerdrehung;
         set
         {
            if (base.PlanVerdrehung != value)
            {
               base.PlanVerdrehung = value;
               UpdateVerdrehung(correctShift: true);
            }
         }
      }

      public override double CustomNorthRotation
      {
         get => base.CustomNorthRotation;
         set
         {
            base.CustomNorthRotation = value;
            UpdateVerdrehung(correctShift: true);
         }
      }

      /// <summary>
      /// The first value ever set is remembered. Every assignment resends the rotation and rotates
      /// the current shift with it.
      /// </summary>
      public override float KameraRotation
      {
         get => base.KameraRotation;
         set
         {
            if (_initialKameraRotation is null)
            {
               _initialKameraRotation = value;
            }
            base.KameraRotation = value;
            UpdateVerdrehung(correctShift: true);
         }
      }

      /// <summary>
      /// Entering the fall pipe resends the rotation. Any change in either direction blocks expo
      /// joystick input for one second so a held stick does not jump the image.
      /// </summary>
      public override bool IsInFallRohr
      {
         get => base.IsInFallRohr;
         protected set
         {
            if (base.IsInFallRohr != value)
            {
               base.IsInFallRohr = value;
               if (base.IsInFallRohr && _initialKameraRotation is null)
               {
                  _initialKameraRotation = KameraRotation;
               }
               if (base.IsInFallRohr)
               {
                  UpdateVerdrehung(correctShift: true);
               }
               _ignoreJoystickUntil = DateTime.UtcNow.AddSeconds(1);
            }
         }
      }

      public override double ShiftNachObenGrad => 10;

      public decimal NennweiteAnMuffeZusätzlicherOffset
      {
         get
         {
            return (decimal)0.012;
         }
      }

      public decimal OffsetNachUntenInMeter
      {
         get
         {
            return (decimal)0.013;
         }
      }

      #endregion Private Properties

      //Constructor

      #region Public Constructors

      public KameraRenvenoK50HD(IPeripherie peripherie, IP_Devices ipAdresse) : base(peripherie, ipAdresse)
      {
         // The digital zoom and KameraHaltebetriebMove are created before IsNormal is set, because
         // the normal-mode transition uses both (zoom reset, SetHalteBetriebValues).
         if (peripherie == null) throw new ArgumentNullException(nameof(peripherie));
         _lastAutoPilotSendInfo = new LastAutoPilotSendInfosK50HD();

         this.KameraDigitalZoom = new KameraDigitalZoom(this);
         this.KameraDigitalZoom.ZoomFinished += _kameraDigitalZoom_ZoomFinished;

         this.KameraHaltebetriebMove = new KameraRenvenoHDHaltebetriebTimerMove(this, 10);
         IsNormal = true;

         // The lambdas let the autopilot read the current flags on each evaluation instead of
         // copies.
         _autoPilot = new AutoPilot(() => AutoPilotAktiv, () => _autoPilotGeradeAktiv);
         _autoPilot.InfoChanged += _autoPilot_InfoChanged;

         EventAggregator.EventAggregator.Instance.Publish(new LensCorrectionChanged { IsActive = false });
         // Registers for HDKameraIsInFallRohrChanged, which is handled by OnEventHandler. Dispose
         // unregisters.
         EventAggregator.EventAggregator.Instance.Subscribe(this);


      }

      private void SetLichtStandardWert()
      {
         Licht = 50;
      }

      #endregion Public Constructors

      #region Protected Methods

      /// <summary>
      /// Gibt den 2D Vektor zurück, um den das Video-Overlay verschoben ist. Berücksichtigt nur aktuellen Shift, Rotation geht nicht mit ein. Ist in Grad.
      /// </summary>
      protected override Vector GetShiftGrad()
      {
         // Direction is minus the last sent rotation minus the shift direction, normalised to ±180
         // and turned into a unit vector (sin, cos) scaled by IstShiftGrad. For example, rotation
         // 0 and direction 900 give -90 degrees, so (-1, 0) × IstShiftGrad.
         var richtung = NormalizeWinkel(-_lastVerdrehungGrad - BildShiftRichtungsWinkelGrad, -180, 180) / 180 * Math.PI;
         return (new Vector(Math.Sin(richtung), Math.Cos(richtung))).AsNormalized() * IstShiftGrad;
      }

      /// <summary>
      /// Gibt den 2D Vektor zurück, um den das Video-Overlay eigentlich verschoben sein sollte. Berücksichtigt aktuellen Shift und Rotation. Ist in Grad.
      /// </summary>
      protected override Vector GetNullPunktCorrectedShift()
      {
         // Subtracts the zero-point shift, rotated the same way, from the actual shift. A shift
         // exactly at the zero point (direction 0, 86.8 px, ShiftProGrad 8.68) gives (0,10) −
         // (0,10), which is a zero vector.
         Vector shift = this.GetShiftGrad();
         if (ShiftNachObenAktiv == true)
         {
            ShiftNullPunkt nullShift = this.CurrentShiftNullPunkt;
            var winkelRichtung = NormalizeWinkel(-_lastVerdrehungGrad - nullShift.ShiftRichtungGrad, -180, 180) / 180 * Math.PI;
            Vector nullPunktShift = new(Math.Sin(winkelRichtung), Math.Cos(winkelRichtung));
            shift -= nullPunktShift.AsNormalized() * (nullShift.ShiftPixel / ShiftProGrad);
         } 

         return shift;
      }

      /// <summary>
      /// Setzt die Kamera auf den Vermessensmodus
      /// </summary>
      public override void SetzeVermessenModus()
      {
         IsNormal = true;
      }

      /// <summary>
      /// Setzt die Kamera auf den Feststellungsmodus
      /// </summary>
      public override void SetzeFeststellungModus()
      {
         this.RestoreLastAutoPilotState(false);
         IsHaltebetrieb = true;
      }

      #endregion Protected Methods

      #region Private Methods

      void OnCameraMoved(bool joystick)
      {
         CameraMoved?.Invoke(joystick);
      }

      public void SetMoveX(sbyte value)
      {
         SetLastX(value);
      }

      public void SetMoveY(sbyte value)
      {
         SetLastY(value);
      }

      /// <summary>
      /// Both axis setters are no-ops while _ignoreMoveXY is set and otherwise only update the
      /// overlay helper; no CAN message is sent.
      /// </summary>
      private void SetLastY(double y)
      {
         if (_ignoreMoveXY)
            return;
         KameraHaltebetriebMove.LastY = y;
      }

      private void SetLastX(double x)
      {
         if (_ignoreMoveXY)
            return;
         KameraHaltebetriebMove.LastX = x;
      }

      /// <summary>
      /// x and y are percent of the maximum shift. The rotation is recomputed first, then the shift
      /// is sent as joystick input.
      /// </summary>
      public void SetMove(sbyte x, sbyte y)
      {
         UpdateBildShiftUndRotation(x, y, autoPilot: false);
      }

      /// <summary>
      /// Turns a percent vector into polar form. The angle is atan2(x, y) in tenths of a degree and
      /// the length is percent × 3 px, capped at 300. For example, (10, 0) gives 900 and 30 px, and
      /// (0, −100) gives 1800 and 300 px.
      /// </summary>
      private void BildShiftAnKameraSchicken(double percentX, double percentY, bool? autoPilot)
      {
         double winkel = Math.Atan2(percentX, percentY) * 180 / Math.PI * 10;
         double shiftPixel = Math.Sqrt(percentX * percentX + percentY * percentY) * this.ShiftPixelProProzent;

         if (shiftPixel > MaxShiftPixel)
         {
            shiftPixel = MaxShiftPixel;
         }

         // With no shift the angle is meaningless, so it is set to 0.
         if (shiftPixel == 0)
            winkel = 0;


         bool sendToCam = true;
         Vector perc = new(percentX, percentY);
         // Only autopilot updates are filtered. If the new point lies under half a pixel from the
         // last sent one and its rounded angle or length differs from the stored values, nothing
         // is sent and _lastPercent stays unchanged.
         if (autoPilot == true && _lastPercent is not null)
         {
            Vector p = perc * ShiftPixelProProzent;
            Vector lastP = _lastPercent.Value * ShiftPixelProProzent;
            if ((p - lastP).Length < 0.5)
            {
               if (Runde(RichtungsWinkelZehntelGrad) != Runde(winkel) || Runde(ShiftPixel) != Runde(shiftPixel))
               {
                  sendToCam = false;
               }
            }
         }


         if (sendToCam)
         {
            _lastPercent = perc;
            RichtungsWinkelZehntelGrad = (winkel);
            ShiftPixel = shiftPixel;

            var winkelGerundet = Runde(winkel);
            var shiftPixelGerundet = Runde(shiftPixel);

            // The rounded angle and pixel length go to the camera, while the properties keep the
            // unrounded values.
            CANMsg msg = _canMessageProviderHD.GetCamFlexHD_Schwenken(winkelGerundet, 0 , 0 , shiftPixelGerundet);



            msg.IP_ADDRESS = (uint)IPAdresse;
            bd.SendToCan(msg);

            // Reports true only for joystick input (autoPilot false). A null source counts like
            // the autopilot.
            OnCameraMoved(!(autoPilot ?? true));
            // Rebuilds the shift as a percent vector for the overlay. Because of the cap its
            // length is at most 100, so (10, 0) stays (10, 0).
            var radiant = winkel / 10 / 180 * Math.PI;
            Vector direction = new(Math.Sin(radiant), Math.Cos(radiant));
            direction.Normalize();
            direction *= shiftPixel / ShiftPixelProProzent;

            // The autopilot snapshot is taken only for autopilot sends, so manual moves never
            // overwrite what ALTE_POSITION replays.
            if (autoPilot == true)
            {
               LastAutoPilotSendInfo.RichtungsWinkelZehntelGradGerundet = winkelGerundet;
               LastAutoPilotSendInfo.ShiftPixelGerundet = shiftPixelGerundet;
               LastAutoPilotSendInfo.HalteBetriebVector = direction;
            }

            KameraHaltebetriebMove.SetHalteBetriebValues(direction.X, direction.Y, true);
         }
      }

      /// <summary>
      /// Shift mit der aktuell eingestellt Richtung und Stärke.
      /// </summary>
      /// <param name="x">Die X-Achse</param>
      /// <param name="y">Die Y-Achse</param>
      /// <param name="autoPilot">ist der Automatische Vektor der Autopilot: true aber BildShift von Joystick: false aber BildShift-Vektor Maufrad: null</param>
      private void Move(double x, double y, bool? autoPilot = null)
      {
         // Joystick input stamps the time, stores the vector in pixels and its size in degrees,
         // and unlocks the autopilot. Autopilot input clears the manual values. UpdateVerdrehung
         // calls this with null, which leaves them untouched.
         if (autoPilot == false)
         {
            _lastManualInput = DateTime.UtcNow;
            _lastManualBildShiftVector = new Vector(x, y) * ShiftPixelProProzent;
            _lastManualBildShiftWinkelGrad = _lastManualBildShiftVector.Value.Length / ShiftProGrad;
            _lastAutoPilotState = false;
         }
         else if (autoPilot == true)
         {
            _lastManualBildShiftVector = null;
            _lastManualBildShiftWinkelGrad = null;
         }
         // Nothing is sent while an alignment animation or zoom animation is running. CameraMoved
         // is still raised below.
         if (_isBildshiftFertig && KameraDigitalZoom.IsZoomFertig)
         {
            BildShiftAnKameraSchicken(x, y, autoPilot);
            PublishZoomChanged();
         }
         OnCameraMoved(!(autoPilot ?? true));

         if (autoPilot == false)
            LastManualMove = DateTime.UtcNow;
      }

      #endregion Private Methods

      #region IDisposable Implementation

      /// <summary>
      /// Declared with new, so it runs only when called through this type and not through a
      /// base-typed reference. The animation is stopped first because its loop keeps sending
      /// through the bus.
      /// </summary>
      public new void Dispose()
      {
         EventAggregator.EventAggregator.Instance.Unsubscribe(this);
         this.StoppeBildShiftTimer();
         this.KameraDigitalZoom.ZoomFinished -= new Action(this._kameraDigitalZoom_ZoomFinished);
         _autoPilot.InfoChanged -= _autoPilot_InfoChanged;
         _autoPilot.Dispose();
         KameraHaltebetriebMove.Dispose();
         _disposed = true;
      }

      #endregion IDisposable Implementation

      #region Private Methods

      private void _kameraDigitalZoom_ZoomFinished()
      {
         this.SendeAktuellenZoom(Convert.ToInt16(IsHaltebetrieb));
      }

      /// <summary>
      /// Clears the loop flag and then blocks until the task ends. The loop checks the flag before
      /// each step, so the wait is at most one step plus its send.
      /// </summary>
      public void StoppeBildShiftTimer()
      {
         _keepBildShiftAnimationRunning = false;
         if (_bildShiftAnimation is Task task && !task.IsCompleted)
         {
            task.Wait();
         }
      }


      /// <summary>
      /// Stops any running animation, then moves from the current shift vector to the target in
      /// pixels, with the target length capped at 300. The step count reduces to ceil(length of
      /// delta / 20), so a 300 px move takes 15 steps about 40 ms apart.
      /// </summary>
      private Task<bool> BildShiftAnimation(short shiftX, short shiftY)
      {

         StoppeBildShiftTimer();
         _keepBildShiftAnimationRunning = true;

         Task<bool> task = Task.Run<bool>(() =>
         {
            bool result = false;
            try
            {
               _isBildshiftFertig = false;
               var start = RichtungsWinkelZehntelGrad / 10;
               var startwinkel = (start) / 180 * Math.PI;
               Vector startVector = new(Math.Sin(startwinkel), Math.Cos(startwinkel));

               startVector.Normalize();
               startVector *= IstShiftPixel;

               Vector endVector = new();
               if (Math.Abs(shiftX) > 0 || Math.Abs(shiftY) > 0)
               {
                  endVector = new(shiftX, shiftY);
                  double length = endVector.Length;
                  endVector.Normalize();
                  endVector *= Math.Min(length, MaxShiftPixel);
               }

               Vector delta = endVector - startVector;

               int steps = (int)Math.Ceiling(delta.Length / MaxShiftPixel * 70 / 70 * 600 / 40); // Länge des Pendelwegs / Max länge des Pendels * Winkel des Pendel / Länge des Pendels * Fallbeschleunigung / Anzahl Schritte pro Sekunde

               Vector shiftOffset = new(0, 0);


               // The ratio of the current overlay offset to the current shift. When non-zero, the
               // overlay offset is moved towards the target direction in equal increments so it
               // ends at the same ratio.
               double zoomFactor = 0;
               if (Math.Abs(IstShiftPixel) > 0)
               {
                  zoomFactor = new Vector(OffsetX, OffsetY).Length / IstShiftPixel;
               }

               if (Math.Abs(zoomFactor) > 0)
               {
                  Vector currentOffset = new(OffsetX, OffsetY);

                  Vector targetRotation = endVector;
                  if (targetRotation.LengthSquared > 0)
                  {
                     targetRotation.Normalize();
                  }
                  shiftOffset = (targetRotation * (IstShiftPixel * zoomFactor) - currentOffset) / steps;
               }

               Vector stepSize = delta / steps;
               Vector shiftStart = startVector;
               // Each step sends directly through BildShiftAnKameraSchicken, which bypasses Move
               // and its _isBildshiftFertig gate. No sleep follows the last step.
               for (int i = 0; i < steps && _keepBildShiftAnimationRunning; i++)
               {
                  this.OffsetX += (float)shiftOffset.X;
                  this.OffsetY += (float)shiftOffset.Y;

                  PublishZoomChanged();
                  shiftStart += stepSize;
                  BildShiftAnKameraSchicken(shiftStart.X / ShiftPixelProProzent, shiftStart.Y / ShiftPixelProProzent, false);
                  if (i != steps - 1 && _keepBildShiftAnimationRunning == true)
                     Thread.Sleep(40);
               }
               SendeAktuellenZoom(IsHaltebetrieb ? (short)1 : (short)0);
               // The result is true only if the animation was not stopped. The Ausrichten and
               // MuffeAmBodenAnschauen continuations record the zero point only in that case.
               if (_keepBildShiftAnimationRunning) result = true;
            }
            finally
            {
               _isBildshiftFertig = true;
            }
            return result;
         });
         _bildShiftAnimation = task;
         return task;
      }

      /// <summary>
      /// Acts only when the event carries a rotation angle and the camera is in the fall pipe. The
      /// angle itself is not used, and the rotation is recomputed from the properties.
      /// </summary>
      public void OnEventHandler(HDKameraIsInFallRohrChanged e)
      {
         if (e.DrehWinkel is not null && IsInFallRohr)
         {
            UpdateVerdrehung(correctShift: true);
         }
      }


      /// <summary>
      /// Shifts by whole turns into the range. For example, with −180..180, 270 becomes −90 and
      /// −190 becomes 170.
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
      /// An explicit angle wins. Without the upward shift, the angle is −axis rotation − north −
      /// plan − 90, negated when the autopilot destination has positive Y. With the upward shift,
      /// KameraRotation is used. So all zeros give −90 and −900 is sent.
      /// </summary>
      private double UpdateVerdrehung(double? verdrehungGrad = null, bool correctShift = false)
      {
         double verdrehung;
         if (verdrehungGrad is not null)
         {
            verdrehung = verdrehungGrad.Value;
         }
         else if (ShiftNachObenAktiv == false)
         {
            verdrehung = -KameraYAchseVerdrehung - CustomNorthRotation - PlanVerdrehung - 90;
            if (_autoPilot.DestinationDirection is Vector3D v && v.Y > 0)
            {
               verdrehung *= -1;
            }
            verdrehung = NormalizeWinkel(verdrehung, -180, 180);
         }
         else
         {
            verdrehung = KameraRotation;
         }



         // The overlay rotation is only computed without the upward shift. Otherwise it stays 0,
         // and the last argument tells the camera which case applies.
         double verdrehungOverlay = 0;
         if (ShiftNachObenAktiv == false)
         {
            verdrehungOverlay = CustomNorthRotation - PlanVerdrehung - 90;
            if (_autoPilot.DestinationDirection is Vector3D v && v.Y > 0)
            {
               verdrehungOverlay *= -1;
            }
            verdrehungOverlay = NormalizeWinkel(verdrehungOverlay, -180, 180);
         }

         var msg = _canMessageProviderHD.GetK61HD_BildRotation((short)(verdrehung * 10), (short)(verdrehungOverlay * 10), !ShiftNachObenAktiv);
         msg.IP_ADDRESS = (uint)IPAdresse;
         bd.SendToCan(msg);


         // The change must be computed before _lastVerdrehungGrad is overwritten below. The
         // current overlay vector is rotated by it, so a 90-degree change turns (10, 0) into (0,
         // 10), which is then resent.
         if (correctShift)
         {
            double changeGrad = verdrehung - _lastVerdrehungGrad;
            if (Math.Abs(changeGrad) > 0)
            {
               Vector2 changed = Vector2.Transform(new Vector2((float)KameraHaltebetriebMove.AktHalteBetriebX, (float)KameraHaltebetriebMove.AktHalteBetriebY), Matrix3x2.CreateRotation((float)(changeGrad / 180 * Math.PI)));
               Move(changed.X, changed.Y);
            }
         }
         _lastVerdrehungGrad = verdrehung;

         return verdrehung;
      }

      /// <summary>
      /// Missing shift values become 0. Because the rotation correction also calls Move, one call
      /// can send twice: first the rotated old shift, then the requested one.
      /// </summary>
      private void UpdateBildShiftUndRotation(double? xPercent = null, double? yPercent = null, double? rotationWinkelGrad = null, bool autoPilot = false)
      {
         xPercent ??= 0;
         yPercent ??= 0;
         UpdateVerdrehung(rotationWinkelGrad, true);
         Move(xPercent.Value, yPercent.Value, autoPilot);
      }
      #endregion Private Methods

      #region IKameraVerlaufsmessung Implementation

      public event Action<bool> CameraMoved;

      #endregion IKameraVerlaufsmessung Implementation

      #region IKameraModusChanged Implementation

      /// <summary>
      /// The autopilot is offered only in normal mode, and listeners receive IsNormal.
      /// </summary>
      public void UpdateAutoPilotEnabled()
      {
         IsAutoPilotEnabledChanged?.Invoke(IsNormal);
      }

      /// <summary>
      /// Switching on blocks mode changes, sets light and focus to 50 and animates to a full
      /// downward shift (angle 1800, 300 px). Switching off unblocks and realigns. The axis-ignore
      /// flag is set last, while the animation is already running.
      /// </summary>
      public void MuffeAmBodenAnschauen(bool value)
      {
         if (value)
         {
            CanChangeModus = false;
            Licht = 50;
            Focus = 50;
            BildShiftAnimation(0, -300).ContinueWith((Task<bool> t) =>
            {

               if (t.Result)
               {
                  _lastAutoPilotState = false;//Sonst unten schlägt die Bedingung des 'IF' fehl!
                  _lastManualBildShiftWinkelGrad = CurrentShiftNullPunkt.ShiftPixel / ShiftProGrad;
                  _lastManualBildShiftVector = CurrentShiftNullPunkt.ShiftRichtung;
               }
            });
         }
         else
         {
            CanChangeModus = true;
            this.MakroAusrichten();
         }
         _ignoreMoveXY = value;
      }

      public event Action KameraModusChanged;

      public event Action<bool> AutoPilotChanged;

      public event Action<bool> IsAutoPilotEnabledChanged;

      public event Action<bool> KameraModusBlockedChanged;

      /// <summary>
      /// Resets the zoom, clears the manual shift and animates to the zero point (0, 86 px at
      /// ShiftProGrad 8.68). Only a completed run marks the zero point as the manual shift, which
      /// lets the autopilot lock.
      /// </summary>
      public void Ausrichten()
      {
         if (Zoom != StandardZoom) this.KameraDigitalZoom.StarteZoomAnimation((float)StandardZoom, 0, 0);
         SendeAktuellenZoom(Convert.ToInt16(IsHaltebetrieb));

         _lastManualBildShiftVector = null;
         _lastManualBildShiftWinkelGrad = null;
         BildShiftAnimation(ShiftNullPunktX, ShiftNullPunktY).ContinueWith((Task<bool> t) =>
         {
            if (t.Result)
            {
               _lastAutoPilotState = false;//Sonst unten schlägt die Bedingung des 'IF' fehl!
               _lastManualBildShiftWinkelGrad = CurrentShiftNullPunkt.ShiftPixel / ShiftProGrad;
               _lastManualBildShiftVector = CurrentShiftNullPunkt.ShiftRichtung;
            }
         });
      }

      /// <summary>
      /// Light and focus are set right after the alignment has started, not after it finishes,
      /// because Ausrichten does not wait for its task.
      /// </summary>
      public void MakroAusrichten()
      {
         Ausrichten();
         Licht = LichtAusrichten;
         Focus = FocusAusrichten;
      }

      #endregion IKameraModusChanged Implementation

      #region IKameraMoveExponential Implementation
      /// <summary>
      /// changeX and changeY are not used here. Input is dropped for one second after a fall-pipe
      /// change.
      /// </summary>
      public void SetMoveExpo(double x, double y, double changeX, double changeY)
      {
         if (DateTime.UtcNow > _ignoreJoystickUntil)
         {
            UpdateBildShiftUndRotation(x, y, autoPilot: false);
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
      #endregion IKameraMoveExponential Implementation

      #region IKameraRenvenoAutoPilot Implementation

      private bool SteigungValid(double steigungGrad)
      {
         return Math.Abs(steigungGrad) < 70;
      }

      /// <summary>
      /// Uses the physical look direction, or that direction shifted by shiftGrad towards
      /// shiftDirection when both are given and the shift succeeds, as the autopilot target.
      /// </summary>
      private void SetAutoPilotDestination(Vector3D physicalCameraDirection, Vector? shiftDirection, double? shiftGrad)
      {

         Vector3D zielImBild = physicalCameraDirection;//Default, falls Shift-Modul nix gefunden hat oder physical Cam nicht im Base-Steuerdaten steht.

         if (shiftDirection is not null && shiftGrad is not null)
         {


            Vector3D? shifted = _autoPilot.Shift(physicalCameraDirection, shiftDirection.Value, (float)shiftGrad.Value);
            if (shifted is not null)
               zielImBild = new Vector3D(shifted.Value.X, shifted.Value.Y, shifted.Value.Z);
         }


         _autoPilot.SetDestinationDirection(zielImBild);
      }

      /// <summary>
      /// Works only when the autopilot is on, the camera is in normal mode and the last manual
      /// input is in the past. For 100 ms after a joystick move it does nothing and reports itself
      /// inactive.
      /// </summary>
      private void _autoPilot_InfoChanged(Vector3D physicalCameraDirection, Vector3D destinationDirection, Vector direction2D, Vector correctionDirection2D, double winkelGrad, Vector3D currentLookDirectionActual, Vector3D physicalXAxis, Vector3D physicalYAxis)
      {
         DateTime dtNow = DateTime.UtcNow;

         if (AutoPilotAktiv && IsNormal && dtNow > _lastManualInput)
         {
            if ((dtNow - _lastManualInput).TotalMilliseconds < 100)
            {
               _autoPilotGeradeAktiv = false;
               return;
            }


            //AutoPilot-Aktiv. Korrekturen berechnen

            if (_lastAutoPilotState != true && true)
            {
               // Lock phase: a stored manual shift and a known slope of the current look direction
               // make that direction the new destination. This event sends nothing either way, and
               // the next event corrects.
               bool autoPilotEnable = false;
               if (_lastManualBildShiftVector is not null && _lastManualBildShiftWinkelGrad is not null)
               {
                  var camDir = currentLookDirectionActual;
                  if (camDir != default)
                  {
                     var steigung = _autoPilot.GetSteigungGrad(camDir);
                     if (steigung is not null)
                     {
                        autoPilotEnable = true;
                     }
                  }
               }
               if (autoPilotEnable)
               {
                  _lastAutoPilotState = true;

                  var currentCamDir = currentLookDirectionActual;
                  _autoPilot.SetDestinationDirection(currentCamDir);

               }
               _lastMove = null;
               return;
            }
            else
            {
               // Correction phase: the 2D correction scaled by winkelGrad × ShiftProGrad / 3 gives
               // percent, so 1 degree at 8.68 px per degree is 2.89 %. It is rotated by the last
               // sent rotation and sent as autopilot input.
               _autoPilotGeradeAktiv = true;
               Vector vec = (correctionDirection2D * (winkelGrad * ShiftProGrad / ShiftPixelProProzent));



               vec = System.Numerics.Vector2.Transform(new System.Numerics.Vector2((float)vec.X, (float)vec.Y), System.Numerics.Matrix3x2.CreateRotation((float)(_lastVerdrehungGrad / 180 * Math.PI))).ToVector();
               UpdateBildShiftUndRotation(vec.X, vec.Y, autoPilot: true);
            }
         }
         else
         {
            _autoPilotGeradeAktiv = false;
         }
      }

      #endregion IKameraRenvenoAutoPilot Implementation

      #region Private classes
      /// <summary>
      /// Zero point of the shift in percent (X, Y) and pixels. ShiftRichtungGrad is atan2(X, Y),
      /// which is 0 for (0, positive Y) and also 0 for (0, 0).
      /// </summary>
      private class ShiftNullPunkt
      {
         public double PipeOverlaySteigungGrad { get; set; }


         public double ShiftProzentX { get; set; }
         public double ShiftProzentY { get; set; }

         public double ShiftPixel { get; set; }



         public Vector ShiftRichtung => new(ShiftProzentX, ShiftProzentY);
         public double ShiftRichtungGrad => Math.Atan2(ShiftProzentX, ShiftProzentY) / Math.PI * 180;

         public ShiftNullPunkt(double pipeOverlaySteigungGrad, double shiftPixelProzentX, double shiftPixelProzentY, double shiftPixel)
         {
            PipeOverlaySteigungGrad = pipeOverlaySteigungGrad;
            ShiftProzentX = shiftPixelProzentX;
            ShiftProzentY = shiftPixelProzentY;
            ShiftPixel = shiftPixel;
         }
      }

      #endregion Private classes

      /// <summary>
      /// Math.Round defaults to round-half-to-even, so 2.5 becomes 2 and 3.5 becomes 4, and the
      /// result is cast to short for the CAN messages.
      /// </summary>
      internal static short Runde(double d)
      {
         return (short)Math.Round(d);
      }

      /// <summary>
      /// Written by autopilot sends in BildShiftAnKameraSchicken and by IsHaltebetrieb. It is read
      /// when returning to normal mode with ALTE_POSITION.
      /// </summary>
      private class LastAutoPilotSendInfosK50HD
      {
         private short _shiftPixelGerundet;
         private short _richtungsWinkelZehntelGradGerundet;
         private bool _isAutoPilotAktiv;
         private Vector _halteBetriebVector;

         public short RichtungsWinkelZehntelGradGerundet { get => _richtungsWinkelZehntelGradGerundet; internal set => _richtungsWinkelZehntelGradGerundet = value; }
         public short ShiftPixelGerundet { get => _shiftPixelGerundet; internal set => _shiftPixelGerundet = value; }
         public bool IsAutoPilotAktiv { get => _isAutoPilotAktiv; internal set => _isAutoPilotAktiv = value; }
         public Vector HalteBetriebVector { get => _halteBetriebVector; internal set => _halteBetriebVector = value; }
      }
   }
}
