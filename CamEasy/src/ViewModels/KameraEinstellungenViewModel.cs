/*
 * Backs a camera settings screen. It reads calibrated focus and light values from an HD camera
 * over the peripheral bus, lets the user adjust light, focus window, contrast curve and the
 * ZurückAufSchiebenModus, and sends changes at once as CAN messages through SendToCan. The
 * constructor first calls GetKalibrierteWerte, which assigns _iHDKamera and subscribes to its
 * FokusMinMaxStandardChanged event. Only then does it pick the mode flag from the camera's stored
 * mode. Three save flags record which groups differ from the camera's stored state, and
 * SpeichernEinstellungen saves only the flagged groups. Dispose removes the event subscription
 * again.
 */
using Caliburn.Micro;
using Action = System.Action;
using pelriRel;
using CamEasy.UserControls;
using LiveVideoProviderManager;
using System;
using System.Globalization;
using PeripherieBus.Contract;

namespace CamEasy.ViewModels
{
    /// <summary>
    /// Closing is signalled only through the WindowClosed event, which Abbruch and its confirmation
    /// handler raise; this class never calls TryClose itself.
    /// </summary>
    public class KameraEinstellungenViewModel : ScreenWithOverlay
    {
        /// <summary>
        /// Focus change per FokusPlus or FokusMinus press, in the same units as MinFokus and
        /// MaxFokus.
        /// </summary>
        private const double STEP = 1;
        // Die Kontrastwerte stehen mit Dezimalkomma ("1,2").
        private static readonly CultureInfo KONTRAST_KULTUR = CultureInfo.GetCultureInfo("de-DE");

        private PeripherieBus.PeripherieBus _peripherieBus;
        private IKameraHD _iHDKamera;

        private double _prozentFokus;

        /// <summary>
        /// These initial values hold until the camera reports its own; the factory-default methods
        /// and the usual branch of FokusPlus and FokusMinus set MinFokus to MaxFokus minus 20.
        /// </summary>
        private double _minFokus = 100;
        private double _maxFokus = 150;
        private double _ausrichtenFokus = 120;

        /// <summary>
        /// Contrast curve parameters as comma-formatted text, filled by the three contrast presets
        /// and parsed in SpeichernGammakurve.
        /// </summary>
        private string _startWertKontrast;
        private string _endWertKontrast;

        /// <summary>
        /// Preset selectors; each setter fills the contrast strings only when set to true and does
        /// not clear the other two presets.
        /// </summary>
        private bool _isHoherKontrast;
        private bool _isMittlererKontrast;
        private bool _isNiedrigerKontrast;

        /// <summary>
        /// Time of the last gamma curve send; it starts at DateTime.MinValue, so the first
        /// SpeichernGammakurve call is never throttled.
        /// </summary>
        private DateTime _lastSendGammakurve;

        /// <summary>
        /// Per-group save flags, exposed through properties whose setters raise a change for
        /// IsAnySpeichernErlaubt.
        /// </summary>
        private bool _isSpeichernGammaKurveErlaubt;
        private bool _isSpeichernLichtFokusErlaubt;
        private bool _isSpeichernSchiebepositionErlaubt;

        private KameraRenvenoLicht _kameraRenvenoLicht;

        /// <summary>
        /// Mode choices that exclude each other: the setters of IsAltePosition, IsAusrichten and
        /// IsPositionHalten clear the other two when one becomes true.
        /// </summary>
        private bool _isAltePosition;
        private bool _isAusrichten;
        private bool _isPositionHalten;
        private bool _isCamFlexHd;

        /// <summary>
        /// Light value sent with the last focus calibration; while null,
        /// PrüfenSpeichernLichtFokusErlaubt compares the light with the camera's Helligkeit
        /// instead.
        /// </summary>
        private short? _lastSendLicht = null;

        public event Action WindowClosed;

        public bool IsCamFlexHd
        {
            get => _isCamFlexHd;
            set
            {
                if (_isCamFlexHd != value)
                {
                    _isCamFlexHd = value;
                    NotifyOfPropertyChange(nameof(IsCamFlexHd));
                }
            }
        }

        public bool IsAltePosition
        {
            get => _isAltePosition;
            set
            {
                if (_isAltePosition != value)
                {
                    _isAltePosition = value;
                    NotifyOfPropertyChange(nameof(IsAltePosition));

                    // The nested setters below receive false and then do nothing more, so there is
                    // no recursion; the save check runs only after the other two flags are
                    // cleared.
                    if (value)
                    {
                        IsAusrichten = false;
                        IsPositionHalten = false;

                        PrüfenSpeichernSchiebepositionErlaubt();
                    }
                }
            }
        }

        public bool IsAusrichten
        {
            get { return _isAusrichten; }
            set
            {
                if (_isAusrichten != value)
                {
                    _isAusrichten = value;
                    NotifyOfPropertyChange(nameof(IsAusrichten));

                    if (value)
                    {
                        IsAltePosition = false;
                        IsPositionHalten = false;

                        PrüfenSpeichernSchiebepositionErlaubt();
                    }
                }
            }
        }

        public bool IsPositionHalten
        {
            get => _isPositionHalten;
            set
            {
                if (_isPositionHalten != value)
                {
                    _isPositionHalten = value;
                    NotifyOfPropertyChange(nameof(IsPositionHalten));

                    if (value)
                    {
                        IsAusrichten = false;
                        IsAltePosition = false;

                        PrüfenSpeichernSchiebepositionErlaubt();
                    }
                }
            }
        }

        public KameraRenvenoLicht KameraRenvenoLicht
        {
            get { return _kameraRenvenoLicht; }
            set
            {
                _kameraRenvenoLicht = value;

                NotifyOfPropertyChange(nameof(KameraRenvenoLicht));
            }
        }

        /// <summary>
        /// True when at least one group has unsaved changes; it has no backing field and is
        /// refreshed by the three flag setters.
        /// </summary>
        public bool IsAnySpeichernErlaubt
        {
            get
            {
                if (this.IsSpeichernGammaKurveErlaubt || this.IsSpeichernLichtFokusErlaubt || this.IsSpeichernSchiebepositionErlaubt)
                    return true;
                return false;
            }
        }

        public bool IsSpeichernLichtFokusErlaubt
        {
            get => _isSpeichernLichtFokusErlaubt;
            set
            {
                // Raises a change only for IsAnySpeichernErlaubt, not for its own name; the same
                // holds for the two flag setters below.
                _isSpeichernLichtFokusErlaubt = value;
                NotifyOfPropertyChange(nameof(IsAnySpeichernErlaubt));
            }
        }
        public bool IsSpeichernGammaKurveErlaubt
        {
            get => _isSpeichernGammaKurveErlaubt;
            set
            {
                _isSpeichernGammaKurveErlaubt = value;
                NotifyOfPropertyChange(nameof(IsAnySpeichernErlaubt));
            }
        }
        public bool IsSpeichernSchiebepositionErlaubt
        {
            get => _isSpeichernSchiebepositionErlaubt;
            set
            {
                _isSpeichernSchiebepositionErlaubt = value;
                NotifyOfPropertyChange(nameof(IsAnySpeichernErlaubt));
            }
        }

        public double MinFokus
        {
            get => _minFokus;
            set
            {
                _minFokus = value;
                // SendeFokusAbsolut sends AusrichtenFokus, not this value, so changing the window
                // resends the current absolute focus.
                SendeFokusAbsolut();
                NotifyOfPropertyChange(nameof(MinFokus));
            }
        }

        public double MaxFokus
        {
            get => _maxFokus;
            set
            {
                _maxFokus = value;
                SendeFokusAbsolut();
                // The local MaxFokus is compared with the camera's MaxFokus, so every change
                // rechecks whether light and focus may be saved.
                PrüfenSpeichernLichtFokusErlaubt();
                NotifyOfPropertyChange(nameof(MaxFokus));
            }
        }

        public string StartWertKontrast
        {
            get => _startWertKontrast;
            set
            {
                _startWertKontrast = value;
                NotifyOfPropertyChange(nameof(StartWertKontrast));
            }
        }

        public string EndWertKontrast
        {
            get => _endWertKontrast;
            set
            {
                _endWertKontrast = value;
                NotifyOfPropertyChange(nameof(EndWertKontrast));
            }
        }

        public double AusrichtenFokus
        {
            get { return _ausrichtenFokus; }
            set
            {
                _ausrichtenFokus = value;
                // Changes go to KameraFocus through SendeFokus, not as an absolute CAN focus;
                // callers that need the absolute focus call SendeFokusAbsolut themselves.
                SendeFokus();
                NotifyOfPropertyChange(nameof(AusrichtenFokus));
            }
        }

        public double ProzentFokus
        {
            get
            {
                _ = MaxFokus;
                _ = MinFokus;

                _prozentFokus = 100;
                return _prozentFokus;
            }
        }

        public KameraEinstellungenViewModel(PeripherieBus.PeripherieBus peripherieBus)
        {
            _peripherieBus = peripherieBus;

            // Must come first: it assigns _iHDKamera, which the mode selection below and the mode
            // setters read.
            GetKalibrierteWerte();

            // KameraRenvenoLicht stays null when the bus camera is not a KameraRenvenoLicht;
            // LichtPlus, LichtMinus and the light checks read it.
            if (_peripherieBus.KameraRenveno is KameraRenvenoLicht kameraRenvenoLicht)
            {
                KameraRenvenoLicht = kameraRenvenoLicht;

                if (_peripherieBus.KameraRenveno is KameraRenvenoCamFlexHD)
                {
                    IsCamFlexHd = true;
                }
            }

            // Without a camera the null-conditional reads make both comparisons false, and the
            // last branch leaves all three flags false. Any other mode,
            // AUSRICHTENPOSITION_SPEICHERN included, selects IsAusrichten. Each flag setter runs
            // PrüfenSpeichernSchiebepositionErlaubt, so a mode that matches the camera starts with
            // saving disabled.
            if (_iHDKamera?.ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.POSITION_HALTEN)
            {
                IsPositionHalten = true;
            }
            else if (_iHDKamera?.ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION)
            {
                IsAltePosition = true;
            }
            else if (_iHDKamera != null)
            {
                IsAusrichten = true;
            }
        }

        /// <summary>
        /// Saves only the groups whose flag is set, in the order SpeichernSchiebeposition,
        /// SpeichernLichtFokus, SpeichernGammakurve.
        /// </summary>
        public void SpeichernEinstellungen()
        {
            if (IsSpeichernSchiebepositionErlaubt)
            {
                SpeichernSchiebeposition();
            }
            if (IsSpeichernLichtFokusErlaubt)
            {
                SpeichernLichtFokus();
            }
            if (IsSpeichernGammaKurveErlaubt)
            {
                SpeichernGammakurve();
            }
        }

        /// <summary>
        /// Writes the chosen mode to the camera and mirrors the hold choice in the application
        /// settings; ALTE_POSITION leaves KameraPositionHalten unchanged. The settings are saved
        /// even when no mode flag is set.
        /// </summary>
        public void SpeichernSchiebeposition()
        {
            if (IsAltePosition)
            {
                _iHDKamera.ZurückAufSchiebenModus = ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION;
            }
            else if (IsAusrichten)
            {
                _iHDKamera.ZurückAufSchiebenModus = ZURÜCK_AUF_SCHIEBEN_MODUS.AUSRICHTENPOSITION_SPEICHERN;
                Properties.Settings.Default.KameraPositionHalten = false;
            }
            else if (IsPositionHalten)
            {
                _iHDKamera.ZurückAufSchiebenModus = ZURÜCK_AUF_SCHIEBEN_MODUS.POSITION_HALTEN;
                Properties.Settings.Default.KameraPositionHalten = true;
            }

            Properties.Settings.Default.Save();

            IsSpeichernSchiebepositionErlaubt = false;
        }



        /// <summary>
        /// Enables saving when the camera's MaxFokus differs from the local one or the light
        /// differs. Before any calibration was sent, the light is compared with Helligkeit with a
        /// tolerance of 1: Helligkeit 100 with Licht 101 counts as equal, Licht 102 does not. After
        /// a calibration the light must equal _lastSendLicht exactly. Without a camera the flag is
        /// left unchanged.
        /// </summary>
        public void PrüfenSpeichernLichtFokusErlaubt()
        {
            if (_iHDKamera != null)
            {
                if (_iHDKamera.MaxFokus != _maxFokus || (_lastSendLicht == null && Math.Abs(_iHDKamera.Helligkeit - KameraRenvenoLicht.Licht) > 1) || (_lastSendLicht != null && _lastSendLicht.Value != KameraRenvenoLicht.Licht))
                {
                    this.IsSpeichernLichtFokusErlaubt = true;
                }
                else
                {
                    IsSpeichernLichtFokusErlaubt = false;
                }
            }
        }

        /// <summary>
        /// Saving the mode is allowed exactly when the selected flag differs from the camera's
        /// stored mode, and it is always allowed when no flag is selected. It reads _iHDKamera
        /// directly, so it needs a camera; the constructor sets a flag only when one exists.
        /// </summary>
        public void PrüfenSpeichernSchiebepositionErlaubt()
        {
            if ((IsAltePosition && _iHDKamera.ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION)
                || (IsAusrichten && _iHDKamera.ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.AUSRICHTENPOSITION_SPEICHERN)
                || (IsPositionHalten && _iHDKamera.ZurückAufSchiebenModus == ZURÜCK_AUF_SCHIEBEN_MODUS.POSITION_HALTEN))
            {
                IsSpeichernSchiebepositionErlaubt = false;
            }
            else
            {
                IsSpeichernSchiebepositionErlaubt = true;
            }
        }

        /// <summary>
        /// With unsaved light or focus changes it asks for confirmation and closes only after a
        /// yes; otherwise it raises WindowClosed at once. The handler is attached after Show and
        /// removed inside the handler.
        /// </summary>
        public void Abbruch()
        {
            if (_iHDKamera != null)
            {
                if (this.IsSpeichernLichtFokusErlaubt)
                {
                    Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, pelriRel.App.GetResourceString("s2642"));
                    Global.MeldungViewModel.ResultChanged += AbbruchMeldungViewModel_ResultChanged;
                }
                else
                {
                    WindowClosed?.Invoke();
                }
            }
            else
            {
                WindowClosed?.Invoke();
            }
        }
        private void AbbruchMeldungViewModel_ResultChanged(bool obj)
        {
            // On yes it drops the light edit by restoring the camera's Helligkeit and requests the
            // calibrated values again before closing; on no the screen stays open. It unsubscribes
            // in both cases, so later cancels do not stack handlers.
            if (obj)
            {
                KameraRenvenoLicht.Licht = _iHDKamera.Helligkeit;
                GetKalibrierteWerte();
                WindowClosed?.Invoke();
            }
            Global.MeldungViewModel.ResultChanged -= AbbruchMeldungViewModel_ResultChanged;
        }

        /// <summary>
        /// Light moves in steps of 2 with no bound here, then the absolute focus is resent and the
        /// save flag rechecked. One step from a value equal to Helligkeit already exceeds the
        /// tolerance of 1.
        /// </summary>
        public void LichtPlus()
        {
            KameraRenvenoLicht.Licht += 2;

            SendeFokusAbsolut();
            PrüfenSpeichernLichtFokusErlaubt();
        }

        public void LichtMinus()
        {
            KameraRenvenoLicht.Licht -= 2;

            SendeFokusAbsolut();
            PrüfenSpeichernLichtFokusErlaubt();
        }

        /// <summary>
        /// Shifts the focus window up by STEP, capped at 255. Each property assignment sends its
        /// own message, and only the final SendeFokusAbsolut carries the new AusrichtenFokus; the
        /// sends from the MaxFokus and MinFokus setters still use the old one. Example: Max 150,
        /// Min 130 becomes Max 151, Min 131, AusrichtenFokus 151.
        /// </summary>
        public void FokusPlus()
        {
            MaxFokus += STEP;

            if (MaxFokus > 255)
            {
                MaxFokus = 255;
            }

            var newMin = MaxFokus - 20;

            if (MinFokus < 0)
            {
                MinFokus = 0;
                MaxFokus = 20;
            }
            else
            {
                MinFokus = newMin;
            }

            AusrichtenFokus = MaxFokus;
            SendeFokusAbsolut();
        }

        public bool IsHoherKontrast
        {
            get => _isHoherKontrast;
            set
            {
                _isHoherKontrast = value;
                // StartWertKontrast becomes the root and EndWertKontrast the divisor of the gamma
                // table in SpeichernGammakurve; the medium and low presets raise both values.
                // Setting false only stores the flag, and the strings keep the last preset.
                if (value)
                {
                    IsSpeichernGammaKurveErlaubt = true;
                    StartWertKontrast = "1,2";
                    EndWertKontrast = "3,8";
                }
                NotifyOfPropertyChange(nameof(IsHoherKontrast));
            }
        }

        public bool IsMittlererKontrast
        {
            get => _isMittlererKontrast;
            set
            {
                _isMittlererKontrast = value;
                if (value)
                {
                    IsSpeichernGammaKurveErlaubt = true;
                    StartWertKontrast = "1,4";
                    EndWertKontrast = "4,0";
                }
                NotifyOfPropertyChange(nameof(IsMittlererKontrast));
            }
        }
        public bool IsNiedrigerKontrast
        {
            get => _isNiedrigerKontrast;
            set
            {
                _isNiedrigerKontrast = value;
                if (value)
                {
                    IsSpeichernGammaKurveErlaubt = true;
                    StartWertKontrast = "1,6";
                    EndWertKontrast = "4,2";
                }
                NotifyOfPropertyChange(nameof(IsNiedrigerKontrast));
            }
        }

        /// <summary>
        /// Does nothing when one step down would reach MinFokus. Otherwise it lowers MaxFokus by
        /// STEP, not below 20, and moves MinFokus to 20 below it. Example: Max 121 and Min 101 give
        /// 120 &gt; 101, so the result is Max 120, Min 100.
        /// </summary>
        public void FokusMinus()
        {
            if (MaxFokus - STEP <= MinFokus)
            {
                return;
            }
            MaxFokus -= STEP;

            if (MaxFokus < 20)
            {
                MaxFokus = 20;
            }

            var newMin = MaxFokus - 20;

            if (MinFokus < 0)
            {
                MinFokus = 0;
                MaxFokus = 20;
            }
            else
            {
                MinFokus = newMin;
            }

            AusrichtenFokus = MaxFokus;
            SendeFokusAbsolut();
        }

        public void GetKalibrierteWerte()
        {
            if (_peripherieBus != null && _peripherieBus.KameraRenveno != null)
            {
                _iHDKamera = _peripherieBus.KameraRenveno as IKameraHD;

                if (_iHDKamera != null)
                {
                    // Removing before adding keeps a single subscription, since this method runs
                    // from the constructor, after a confirmed cancel and after each light and
                    // focus save.
                    _iHDKamera.FokusMinMaxStandardChanged -= _iHDKamera_FokusMinMaxStandardChanged;
                    _iHDKamera.FokusMinMaxStandardChanged += _iHDKamera_FokusMinMaxStandardChanged;

                    // Requests the calibration values from the camera, addressed by its IP; the
                    // handler is already attached when the request goes out.
                    var can = _peripherieBus.CanMessageProviderHD.GetKalibrierungswerteFokusLicht();
                    can.IP_ADDRESS = (uint)_iHDKamera.IPAdresse;
                    _peripherieBus.SendToCan(can);
                }
            }
        }

        private void SendeFokus()
        {
            if (_peripherieBus != null && _peripherieBus.KameraFocus != null)
            {
                // Does nothing when the bus has no KameraFocus.
                _peripherieBus.KameraFocus.Focus = (short)ProzentFokus;
            }
        }

        private void SendeFokusAbsolut()
        {
            if (_peripherieBus != null)
            {
                // AusrichtenFokus is truncated to short; without a known camera the message is
                // sent with no IP assigned here.
                var fokus = (short)AusrichtenFokus;

                var can = _peripherieBus.CanMessageProviderHD.GetSetzeFokusAbsolut(fokus);

                if (_iHDKamera != null)
                {
                    can.IP_ADDRESS = (uint)_iHDKamera.IPAdresse;
                }
                _peripherieBus.SendToCan(can);
            }
        }

        private void _iHDKamera_FokusMinMaxStandardChanged()
        {
            // Copies the camera's window into this model. AusrichtenFokus is set first, so the
            // sends triggered by the MinFokus and MaxFokus setters already carry the new value.
            // MaxFokus comes last, so its save check compares against the camera's maximum, which
            // is now equal.
            if (_iHDKamera != null)
            {
                var maxFokus = _iHDKamera.MaxFokus;
                var minFokus = _iHDKamera.MinFokus;
                var standardFokus = _iHDKamera.StandardFokus;

                AusrichtenFokus = maxFokus;
                MinFokus = minFokus;
                MaxFokus = maxFokus;
            }
        }

        public void Dispose()
        {
            // Removes the event subscription so the camera no longer calls into this model;
            // nothing else is released.
            if (_iHDKamera != null)
            {
                _iHDKamera.FokusMinMaxStandardChanged -= _iHDKamera_FokusMinMaxStandardChanged;
            }
        }

        public void WerkseinstellungLichtLaden()
        {
            // Factory light per camera type; other types keep the current light. The save flag is
            // rechecked afterwards.
            if (_iHDKamera is KameraRenvenoK50HD)
                KameraRenvenoLicht.Licht = 100;
            else if (_iHDKamera is KameraRenvenoCamFlexHD)
                KameraRenvenoLicht.Licht = 80;
            else if (_iHDKamera is KameraRenvenoK61HD)
                KameraRenvenoLicht.Licht = 100;

            PrüfenSpeichernLichtFokusErlaubt();
        }

        public void WerkseinstellungFokusLaden()
        {
            // Factory focus per type, then a window 20 wide below it: for K50HD, AusrichtenFokus
            // 120 gives MaxFokus 120 and MinFokus 100. Other types keep AusrichtenFokus and only
            // get the window rebuilt around it.
            if (_iHDKamera is KameraRenvenoK50HD)
                AusrichtenFokus = 120;
            else if (_iHDKamera is KameraRenvenoCamFlexHD)
                AusrichtenFokus = 110;
            else if (_iHDKamera is KameraRenvenoK61HD)
                AusrichtenFokus = 120;

            MaxFokus = AusrichtenFokus;
            MinFokus = MaxFokus - 20;
            SendeFokusAbsolut();
        }

        public void WerkseinstellungLichtFokusLaden()
        {
            // Sets light and focus together; unlike the two separate methods, this one also covers
            // K70HD.
            if (_iHDKamera is KameraRenvenoK50HD)
            {
                KameraRenvenoLicht.Licht = 100;
                AusrichtenFokus = 120;
            }
            else if (_iHDKamera is KameraRenvenoCamFlexHD)
            {
                KameraRenvenoLicht.Licht = 80;
                AusrichtenFokus = 110;
            }
            else if (_iHDKamera is KameraRenvenoK61HD)
            {
                KameraRenvenoLicht.Licht = 100;
                AusrichtenFokus = 120;
            }
            else if (_iHDKamera is KameraRenvenoK70HD)
            {
                KameraRenvenoLicht.Licht = 100;
                AusrichtenFokus = 120;
            }

            MaxFokus = AusrichtenFokus;
            MinFokus = MaxFokus - 20;
            SendeFokusAbsolut();
        }

        public void SpeichernLichtFokus()
        {
            // Sends the current window and light as calibration, then requests the values back,
            // which also renews the event subscription.
            SendeFokusKalibrieren();
            GetKalibrierteWerte();
        }

        public void SpeichernGammakurve()
        {
            // Calls within 2 seconds of the previous send return at once and leave the flag set.
            // Otherwise the timestamp is updated before parsing, so a failed parse still counts as
            // a send. The flag is cleared whenever the camera is an IKameraHD, even when parsing
            // failed.
            if ((DateTime.Now - _lastSendGammakurve).TotalSeconds < 2)
            {
                return;
            }

            _lastSendGammakurve = DateTime.Now;

            if (_peripherieBus.KameraRenveno is IKameraHD e)
            {
                double paramPow = 1.2;
                double paramFak = 4.0;

                if (double.TryParse(StartWertKontrast, NumberStyles.Float, KONTRAST_KULTUR, out paramPow) && double.TryParse(EndWertKontrast, NumberStyles.Float, KONTRAST_KULTUR, out paramFak))
                {
                    Global.State.LiveVideoProviderManager.IgnoreNextBildWeg();

                    int arrSize = 1024;
                    byte[] arr = new byte[arrSize];
                    // Builds a 1024-entry curve: entry i-1 is (i/1024)^(1/StartWert) times 1024
                    // divided by EndWert, rounded and capped at 255. With 1,2 and 4,0: i = 512
                    // gives 0.5^0.833 ≈ 0.561, times 256 ≈ 143.7, stored as 144; i = 1024 gives
                    // 256, capped to 255.
                    for (int i = 1; i <= arrSize; i++)
                    {
                        var d = Math.Round((Math.Pow((((double)i) / arrSize), (1.0 / paramPow)) * (arrSize) / paramFak), 0);
                        if (d > 255)
                            d = 255;
                        arr[i - 1] = (byte)d;
                    }


                    // The whole table goes out in one message whose LEN matches the array size,
                    // addressed to the camera's IP.
                    var can = new CANMsg(8) { ID = 0x800, LEN = 1024, UseUdpMax = true, DATA = arr, IP_ADDRESS = (uint)e.IPAdresse };
                    _peripherieBus.SendToCan(can);
                }

                IsSpeichernGammaKurveErlaubt = false;
            }
        }

        private void SendeFokusKalibrieren()
        {
            if (_peripherieBus != null)
            {
                Global.State.LiveVideoProviderManager?.IgnoreNextBildWeg();

                // Sends MinFokus, MaxFokus as standard, MaxFokus again and the light, each
                // truncated to short. Setting AusrichtenFokus to MaxFokus also runs its
                // SendeFokus. Recording _lastSendLicht switches PrüfenSpeichernLichtFokusErlaubt
                // from the Helligkeit comparison to an exact comparison with this value.
                var maxFokus = MaxFokus;
                var minFokus = MinFokus;
                var standardFokus = AusrichtenFokus = MaxFokus;
                _lastSendLicht = (short)KameraRenvenoLicht.Licht;

                var can = _peripherieBus.CanMessageProviderHD.GetFokusKalibrieren((short)minFokus, (short)standardFokus, (short)maxFokus, _lastSendLicht.Value);

                if (_iHDKamera != null)
                {
                    can.IP_ADDRESS = (uint)_iHDKamera.IPAdresse;
                }
                _peripherieBus.SendToCan(can);
            }
        }
    }
}
