/*
 * Holds the digital feed state: speed, direction, mode, spreader direction and the recording and
 * boost flags. Speed requests enter through SetGeschwindigkeit, which blocks cameras that are not
 * KameraRenvenoHD, scales by 5 outside slow-reverse mode and cancels any running drive to a
 * position. The lazily created DigitalVorschubFahreAufStationierung writes Geschwindigkeit and
 * IsVorwärts directly and pushes updates through ForceUpdateGeschwindigkeit. Listeners learn of
 * speed and spreader changes through the two events.
 */
namespace PeripherieBus.Contract
{
    using System;
    using System.Threading.Tasks;
    using Utilities;

    public class StationierungRenvenoDigitalVorschub : StationierungRenvenoDigital
    {
        private IPeripherie _peripherie;
        private double _maxGeschwindigkeitRecord = 150;
        private double _maxGeschwindigkeitVorwärts = 100;
        private double _maxGeschwindigkeitRückwärts = 100;
        private bool _isRecord = false;
        private DigitalVorschubFahreAufStationierung _digitalVorschubFahreAufStationierung = null;
        private int _geschwindigkeit;
        private bool _isVorwärts;
        private bool _isStufenlos;
        private bool _showAnalogInformation = true;
        private Modus _aktModus;
        private byte _spreizerRichtung;
        private bool _isBoostWarnung;
        private bool _showBoostWarnung = true;
        private bool _isBoostRecordMeldung;
        private bool _isBoostAktiv;

        /// <summary>
        /// The Geschwindigkeit setter raises this only on a real change, while
        /// ForceUpdateGeschwindigkeit raises it unconditionally.
        /// </summary>
        public event Action<int> OnGeschwindigkeitChanged;

        public event Action<byte> OnSpreizerRichtung;

        public Modus AktModus
        {
            get { return _aktModus; }
            set { _aktModus = value; }
        }

        public bool IsRecord => _isRecord;
        
        public int Geschwindigkeit
        {
            get
            {
                return _geschwindigkeit;
            }
            set
            {
                if (_geschwindigkeit != value)
                {
                    _geschwindigkeit = value;
                    OnGeschwindigkeitChanged?.Invoke(value);
                }
            }
        }

        public bool IsVorwärts { get => _isVorwärts; set => _isVorwärts = value; }
        public bool IsStufenlos => _isStufenlos;
        public bool GeschwindigkeitChanged { get; set; }
        public StationierungRenvenoDigitalVorschub(IPeripherie peripherie) : base(peripherie)
        {
            _peripherie = peripherie;
        }

        /// <summary>
        /// Created on first access with this instance as its feed, so the getter never returns
        /// null.
        /// </summary>
        public DigitalVorschubFahreAufStationierung DigitalVorschubFahreAufStationierung
        {
            get
            {
                if (_digitalVorschubFahreAufStationierung == null)
                {
                    _digitalVorschubFahreAufStationierung = new DigitalVorschubFahreAufStationierung(_peripherie, this);
                }
                return _digitalVorschubFahreAufStationierung;
            }
        }

        public double MaxGeschwindigkeitRecord { get => _maxGeschwindigkeitRecord; set => _maxGeschwindigkeitRecord = value; }
        public double MaxGeschwindigkeitRückwärts { get => _maxGeschwindigkeitRückwärts; set => _maxGeschwindigkeitRückwärts = value; }
        public double MaxGeschwindigkeitVorwärts { get => _maxGeschwindigkeitVorwärts; set => _maxGeschwindigkeitVorwärts = value; }

        public byte SpreizerRichtung
        {
            get
            {
                return _spreizerRichtung;
            }
            set
            {
                if (_spreizerRichtung != value)
                {
                    _spreizerRichtung = value;
                    OnSpreizerRichtung?.Invoke(value);
                }
            }
        }

        public void SetIsRecord(bool isRecord)
        {
            _isRecord = isRecord;
        }

        public void SetGeschwindigkeit(int geschwindigkeit, bool isVorwärts, bool isStufenlos)
        {
            var kamera = _peripherie?.KameraRenveno;
            // With a camera that is not KameraRenvenoHD, any nonzero request stops the feed and
            // shows a notice once on a background task; direction and stepping flags stay as they
            // were.
            if (kamera != null && !(kamera is KameraRenvenoHD))
            {
                //Analog wird die Drehrichtung schon bestimmt, Geschwindigkeit muss nicht negativ int geschickt werden
                if (geschwindigkeit != 0)
                {
                    if (Geschwindigkeit != 0)
                    {
                        Geschwindigkeit = 0;
                        GeschwindigkeitChanged = true;
                    }
                    if (_showAnalogInformation)
                    {
                        _showAnalogInformation = false;
                        Task.Run(() =>
                        {
                            return RenvenoMessageBox.Show("PushBuddy unterstützt nur digitale Haspeln/Kameras", "PushBuddy unterstützt nur digitale Haspeln/Kameras");
                        });
                    }
                }
                return;
            }
            int geschw = geschwindigkeit * 5;
            // A zero request must not cancel an active drive to a position, so it is ignored while
            // one runs.
            if (this.DigitalVorschubFahreAufStationierung.IsAktiv && geschw == 0)
                return;

            // In slow-reverse mode, forward requests stop the feed, and only reverse requests
            // below -10 pass, unscaled: -20 gives -20, -8 gives 0.
            if (AktModus == Modus.LANGSAM_ZURÜCK)
            {
                if (geschw > 0)
                {
                    Geschwindigkeit = 0;
                }
                else
                {
                    if (geschwindigkeit < -10)
                    {
                        Geschwindigkeit = geschwindigkeit;
                    }
                    else
                    {
                        Geschwindigkeit = 0;
                    }
                }
            }
            else
            {
                // All other modes scale by 5, so a request of 30 becomes 150.
                Geschwindigkeit = geschwindigkeit * 5;
            }

            IsVorwärts = isVorwärts;
            _isStufenlos = isStufenlos;
            
            GeschwindigkeitChanged = true;

            // Any request that gets this far overrides an active drive to a position, which then
            // ends with Finished(false).
            if (this.DigitalVorschubFahreAufStationierung.IsAktiv)
                this.DigitalVorschubFahreAufStationierung.Dispose(false);
        }

        /// <summary>
        /// Goes through SetGeschwindigkeit, so while a drive to a position runs the zero request is
        /// ignored, but the boost flag still clears.
        /// </summary>
        public void DeaktiviereBoost()
        {
            SetGeschwindigkeit(0, true, true);
            _isBoostAktiv = false;
        }

        public bool IsBoostAktiv => _isBoostAktiv;

        /// <summary>
        /// Until the warning is confirmed, a call only shows the Yes/No warning, one at a time, and
        /// Yes clears it, so the boost needs another call. During recording a notice is shown
        /// instead. Otherwise ±150 passes through SetGeschwindigkeit, giving ±750 in normal mode,
        /// or -150 and 0 in slow-reverse mode.
        /// </summary>
        public void SetBoost(bool vorwärts)
        {
            if(_showBoostWarnung)
            {
                if (!_isBoostWarnung)
                {
                    _isBoostWarnung = true;
                    Task.Run(() =>
                    {
                        if (RenvenoMessageBox.Show("Achtung! Diese Funktion kann zu Schäden an der Kamera/Haspel führen. Fortfahren?",
                            "Achtung! Diese Funktion kann zu Schäden an der Kamera/Haspel führen.",
                            KMessageBoxButton.YesNo,KMessageBoxImage.Warning) == KMessageBoxResult.Yes)
                        {
                            _showBoostWarnung = false;
                        }
                        _isBoostWarnung = false;
                    });
                }
            } else if (_isRecord)
            {
                if (!_isBoostRecordMeldung)
                {
                    _isBoostRecordMeldung = true;
                    Task.Run(() =>
                    {
                        RenvenoMessageBox.Show("Funktion während der Videoaufnahme nicht möglich!", "Funktion während der Videoaufnahme nicht möglich");
                        _isBoostRecordMeldung = false;
                    });
                }
            }
            else
            {
                _isBoostAktiv = true;
                if (vorwärts)
                {
                    SetGeschwindigkeit(150, vorwärts, true);
                }
                else
                {
                    SetGeschwindigkeit(-150, vorwärts, true);
                }
            }
        }

        /// <summary>
        /// Ends a running drive to a position with Finished(false) before the base class is
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            DigitalVorschubFahreAufStationierung?.Dispose(false);
            base.Dispose();
        }

        public void SetzeAktModus(Modus modus)
        {
            AktModus = modus;
        }

        /// <summary>
        /// Lets the drive-to-position loop send the current speed again even when it has not
        /// changed.
        /// </summary>
        internal void ForceUpdateGeschwindigkeit()
        {
            OnGeschwindigkeitChanged?.Invoke(Geschwindigkeit);
        }

        /// <summary>
        /// Only LANGSAM_ZURÜCK changes how SetGeschwindigkeit behaves; every other value takes the
        /// scaled path.
        /// </summary>
        public enum Modus
        {
            NORMAL,
            LANGSAM_ZURÜCK,
            NICHT_FAHREN,
            // Modi, die der DigitalVorschubManager (007) für die PushBuddy-Geschwindigkeit abfragt
            Auto,
            Gesperrt
        }
    }
}
