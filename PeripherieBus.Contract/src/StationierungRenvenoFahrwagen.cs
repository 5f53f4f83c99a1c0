/*
 * Computes the crawler's position in metres from one of two sources, the averaged wheel counters
 * or the cable reel, and keeps one shared offset so the shown value stays continuous. Wheel
 * setters store raw counts with overflow correction. Only SetStationierungRadHL (four wheels) and
 * SetStationierungRadL (two wheels) recompute the averaged crawler position, so the other wheels
 * must be set first. Whenever the active reading crosses 2 m, the master source flips between
 * crawler and reel and the offset is recalculated. Motor telemetry feeds capped histories, and a
 * start/result pair compares reel travel with an expected speed, while most changes reach
 * listeners through StationierungChange and PropertyChanged.
 */
using Microsoft.Win32;
using PeripherieBus.Contract;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Utilities;
using static System.Net.Mime.MediaTypeNames;

namespace PeripherieBus.Contract
{
    public class StationierungRenvenoFahrwagen : IStationierung, IStationierungFahrwagen, INotifyPropertyChanged, IPrüfePrüfeRadDurchmesser, IStationierungGeschwindigkeit
    {
        

        decimal _stationierungOffsetBildVorsatz;
        private double _geschwindigkeitProSekunde;

        public decimal StationierungOffsetBildVorsatz
        {
            get => _stationierungOffsetBildVorsatz;
            private set
            {
                // The test is strictly greater than 0.01, so a change of exactly 0.01 is ignored,
                // unlike StationierungHaspel, which accepts it.
                if (Math.Abs(_stationierungOffsetBildVorsatz - value) > 0.01m)
                {
                    _stationierungOffsetBildVorsatz = value;
                    this.StationierungChange?.Invoke();
                    OnPropertyChanged(nameof(StationierungOffsetBildVorsatz));
                }
            }
        }

        private decimal _stationierungHaspel;
        private decimal _stationierungFahrwagen;
        /// <summary>
        /// This single offset is shared by both sources; CheckStationierungMasterChange rewrites it
        /// whenever the master flips, so the active reading does not jump.
        /// </summary>
        private decimal _stationierungOffset;

        /// <summary>
        /// Both histories are capped at 200 entries by SetLastLeistung, which removes the oldest
        /// entries first.
        /// </summary>
        private readonly ObservableCollection<double> _leistungVerlauf = new ObservableCollection<double>();
        private readonly ObservableCollection<short> _deadlockVerlauf = new ObservableCollection<short>();

        private bool _isFahreZuPositionEnabled;
        public bool IsFahreZuPositionEnabled
        {
            get => _isFahreZuPositionEnabled;
            set
            {
                _isFahreZuPositionEnabled = value;
                OnPropertyChanged(nameof(IsFahreZuPositionEnabled));
            }
        }

        /// <summary>
        /// These are the raw counter values as last received; the matching ÜberlaufKorrektur fields
        /// accumulate jumps, so raw plus correction forms a continuous count.
        /// </summary>
        private decimal _stationierungRadVL = 0m;
        private decimal _stationierungRadVR = 0m;
        private decimal _stationierungRadHL = 0m;
        private decimal _stationierungRadHR = 0m;
        private decimal _stationierungRadL = 0m;
        private decimal _stationierungRadR = 0m;
        private StationierungModus _modus = StationierungModus.Auto;
        private StationierungMaster _master = StationierungMaster.Fahrwagen;

        private int _überlastCount = 0;
        private short? _rpm;
        private short? _pwm;
        private short? _current;
        private short? _deadlock;
        private bool _isRückwärts = false;
        private bool _reifenDurchmesserChanged = false;
        private decimal _stationierungRadLÜberlaufKorrektur = 0.0m;
        private decimal _stationierungRadRÜberlaufKorrektur = 0.0m;
        private decimal _stationierungRadHLÜberlaufKorrektur = 0.0m;
        private decimal _stationierungRadHRÜberlaufKorrektur = 0.0m;
        private decimal _stationierungRadVLÜberlaufKorrektur = 0.0m;
        private decimal _stationierungRadVRÜberlaufKorrektur = 0.0m;
        private int _seriennummer;
        private IPeripherie _peripherieBus;
        private IP_Devices? _ipAdresse;

        /// <summary>
        /// This is a plain flag; setting it raises no PropertyChanged.
        /// </summary>
        public bool ReifenDurchmesserChanged
        {
            get => _reifenDurchmesserChanged;
            set
            {
                _reifenDurchmesserChanged = value;
            }
        }


        /// <summary>
        /// Each of these is a continuous count, the raw value plus its accumulated overflow jumps,
        /// and they feed the averages in SetStationierungRadHL and SetStationierungRadL.
        /// </summary>
        private decimal StationierungLMitÜberlaufKorrektur => _stationierungRadL + _stationierungRadLÜberlaufKorrektur;
        private decimal StationierungRMitÜberlaufKorrektur => _stationierungRadR + _stationierungRadRÜberlaufKorrektur;

        private decimal StationierungHLMitÜberlaufKorrektur => _stationierungRadHL + _stationierungRadHLÜberlaufKorrektur;
        private decimal StationierungHRMitÜberlaufKorrektur => _stationierungRadHR + _stationierungRadHRÜberlaufKorrektur;

        private decimal StationierungVLMitÜberlaufKorrektur => _stationierungRadVL + _stationierungRadVLÜberlaufKorrektur;
        private decimal StationierungVRMitÜberlaufKorrektur => _stationierungRadVR + _stationierungRadVRÜberlaufKorrektur;

        /// <summary>
        /// The maximum is recomputed over the whole history on each read, and an empty history
        /// gives 0.
        /// </summary>
        public double MaxLeistung
        {
            get
            {
                if (_leistungVerlauf.Count > 0)
                {
                    return _leistungVerlauf.Max();
                }
                return 0.0;
            }
        }

        public double MaxDeadlock
        {
            get
            {
                if (_deadlockVerlauf.Count > 0)
                {
                    return _deadlockVerlauf.Max();
                }
                return 0.0;
            }
        }

        public ObservableCollection<double> LeistungVerlauf => _leistungVerlauf;
        public ObservableCollection<short> DeadlockVerlauf => _deadlockVerlauf;

        /// <summary>
        /// The telemetry setters notify only on a real change, and SetLastLeistung is the only
        /// caller that writes them.
        /// </summary>
        public short? Rpm
        {
            get => _rpm;
            private set
            {
                if (this._rpm != value)
                {
                    this._rpm = value;
                    OnPropertyChanged(nameof(Rpm));
                }
            }
        }

        public short? Pwm
        {
            get => _pwm;
            private set
            {
                if (this._pwm != value)
                {
                    this._pwm = value;
                    OnPropertyChanged(nameof(Pwm));
                }
            }
        }

        public short? Current
        {
            get => _current;
            private set
            {
                if (this._current != value)
                {
                    this._current = value;
                    OnPropertyChanged(nameof(Current));
                }
            }
        }

        public short? Deadlock
        {
            get => _deadlock;
            private set
            {
                if (this._deadlock != value)
                {
                    this._deadlock = value;
                    OnPropertyChanged(nameof(Deadlock));
                }
            }
        }

        /// <summary>
        /// StationierungChange is raised without arguments after any change that may move the
        /// reading, so listeners must re-read StationierungMeter.
        /// </summary>
        public event EventStationierungChange? StationierungChange;
        public event Action<StationierungModus>? ModusChange;
        public event Action? ÜberlastDetected;
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CentimeterProSekunde returns this same value, so both names are raised together.
        /// </summary>
        public double GeschwindigkeitProSekunde
        {
            get => _geschwindigkeitProSekunde;
            set
            {
                _geschwindigkeitProSekunde = value;
                OnPropertyChanged(nameof(GeschwindigkeitProSekunde));
                OnPropertyChanged(nameof(CentimeterProSekunde));
            }
        }
        /// <summary>
        /// The reading is wheel position plus shared offset plus image offset, and in reverse the
        /// whole sum is negated; for example 1.2 + 0.5 + 0.1 reads -1.8.
        /// </summary>
        public decimal FahrwagenStationierung => _isRückwärts ? -(_stationierungFahrwagen + _stationierungOffset + _stationierungOffsetBildVorsatz) : _stationierungFahrwagen + _stationierungOffset + _stationierungOffsetBildVorsatz;
        public decimal StationierungFahrwagen => _stationierungFahrwagen;
        public StationierungMaster Master { get => _master; set => _master = value; }
        /// <summary>
        /// Changes of 0.01 or more are accepted, and StationierungMeterGesamt is notified too,
        /// since it returns this raw value without offset or sign.
        /// </summary>
        public decimal StationierungHaspel
        {
            get => _stationierungHaspel;
            set
            {
                if (Math.Abs(_stationierungHaspel - value) >= 0.01m)
                {
                    _stationierungHaspel = value;
                    OnPropertyChanged(nameof(StationierungHaspel));
                    OnPropertyChanged(nameof(StationierungMeterGesamt));
                }
            }
        }
        public StationierungModus Modus => _modus;
        public decimal KabeltrommelStationierung => _isRückwärts ? -(StationierungHaspel + _stationierungOffset + _stationierungOffsetBildVorsatz): StationierungHaspel + _stationierungOffset + _stationierungOffsetBildVorsatz;
        /// <summary>
        /// This is the active reading: the reel when the master is Kabeltrommel, otherwise the
        /// crawler.
        /// </summary>
        public decimal StationierungMeter => _master == StationierungMaster.Kabeltrommel ? KabeltrommelStationierung : FahrwagenStationierung;
        public decimal? StationierungMeterGesamt => _stationierungHaspel;

        public bool CanRückwärts => true;

        /// <summary>
        /// Flipping the direction negates both readings at once, and listeners are told only when
        /// the value actually changes.
        /// </summary>
        public bool IsRückwärts
        {
            get => _isRückwärts;
            set
            {
                if (_isRückwärts == value)
                {
                    return;
                }
                _isRückwärts = value;
                StationierungChange?.Invoke();
            }
        }

        /// <summary>
        /// Dieser Wert wird wenn nicht null beim setzen der Stationierung gesetzt. Dann wird das Setzen der Fahrwagen Stationierung ignoriert und dieser Wert gesetzt! Nur 2 mal ignorieren und dann wird es auf diesen Wert gesetzt!
        /// </summary>
        
        public decimal? ForceFahrwagenStationierungAfterNewValue { get; set; }

        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged;
        /// SetÜberlastDetected increments it.
        /// </summary>
        public int ÜberlastCount
        {
            get => _überlastCount;
            internal set
            {
                _überlastCount = value;
                OnPropertyChanged(nameof(ÜberlastCount));
            }
        }

        public double CentimeterProSekunde => GeschwindigkeitProSekunde;

        decimal _prüfeRadDurchmesserMillimeterProSekunde;
        public decimal PrüfeRadDurchmesserMillimeterProSekunde { get => _prüfeRadDurchmesserMillimeterProSekunde; set { _prüfeRadDurchmesserMillimeterProSekunde = value; OnPropertyChanged(nameof(CentimeterProSekunde)); } }

        /// <summary>
        /// Stores the reel value (ignored if less than 0.01 away), may flip the master, and always
        /// raises StationierungChange, even when nothing changed.
        /// </summary>
        public void SetStationierungHaspel(decimal value)
        {
            this.StationierungHaspel = value;
            this.CheckStationierungMasterChange();

            StationierungChange?.Invoke();
        }

        /// <summary>
        /// Solves the shared offset so the current master reads value in the forward direction; for
        /// example value 5.0, crawler 1.2 and image offset 0.3 give offset 3.5, and 1.2 + 3.5 + 0.3
        /// = 5.0.
        /// </summary>
        public void SetStationierungMeter(decimal value)
        {
            if (_master == StationierungMaster.Fahrwagen)
            {
                _stationierungOffset = value - _stationierungFahrwagen - _stationierungOffsetBildVorsatz;
            }
            else
            {
                _stationierungOffset = value - StationierungHaspel - _stationierungOffsetBildVorsatz;
            }
            CheckStationierungMasterChange();
            StationierungChange?.Invoke();
        }

        /// <summary>
        /// Switches source at the 2 m boundary and rewrites the offset so the active reading does
        /// not jump; for example, with the crawler at 2.05 m, the reel at 1.80 and image offset 0,
        /// the master becomes the reel and the offset 0.25, so the reel reads 1.80 + 0.25 = 2.05.
        /// </summary>
        private void CheckStationierungMasterChange()
        {
            decimal stationierungMeter = _isRückwärts ? -StationierungMeter : StationierungMeter;
            if (stationierungMeter > 2.0m && _master == StationierungMaster.Fahrwagen)
            {
                //obergrenze fahrwagen überschritten
                ForceFahrwagenStationierungAfterNewValue = null;
                _master = StationierungMaster.Kabeltrommel;
                // The offset is rounded to two decimals, so the reading can shift by up to 0.005
                // at the switch.
                _stationierungOffset = Math.Round(stationierungMeter - StationierungHaspel - _stationierungOffsetBildVorsatz, 2);
            }
            else if (stationierungMeter <= 2.0m && _master == StationierungMaster.Kabeltrommel && !(_peripherieBus.FahrwagenRenveno is FahrwagenRenvenoKlein))
            {
                //2er variante untergrenze
                _master = StationierungMaster.Fahrwagen;
                _stationierungOffset = Math.Round(stationierungMeter - _stationierungFahrwagen - _stationierungOffsetBildVorsatz, 2);
            }
        }

        public void SetModus(StationierungModus modus)
        {
            this._modus = modus;
            ModusChange?.Invoke(modus); 
        }

        public int Seriennummer
        {
            get => _seriennummer;
            set
            {
                _seriennummer = value;
                OnPropertyChanged(nameof(Seriennummer));
            }
        }

        public IP_Devices? IpAdresse
        {
            get => _ipAdresse;
            set
            {
                _ipAdresse = value;
                OnPropertyChanged(nameof(IpAdresse));
            }
        }

        /// <summary>
        /// The small crawler variant always uses the reel; other variants start on the crawler only
        /// when the restored total lastStationierungHaspel + lastOffset is at most 2 m.
        /// </summary>
        public StationierungRenvenoFahrwagen(decimal lastOffset, decimal lastStationierungHaspel, IPeripherie peripherieBus, IP_Devices? ipAdresse = null)
        {
            this._peripherieBus = peripherieBus;
            _ipAdresse = ipAdresse;
            if (_peripherieBus.FahrwagenRenveno is FahrwagenRenvenoKlein)
            {
                this._master = StationierungMaster.Kabeltrommel;
            }
            else
            {
                //2er Variante und 3er Variante
                if (lastStationierungHaspel + lastOffset > 2.0m)
                {
                    this._master = StationierungMaster.Kabeltrommel;
                }
                else
                {
                    this._master = StationierungMaster.Fahrwagen;
                }
            }
            // The reel field starts at 0, so folding the old reel value into the offset makes the
            // reading restart at the previous total; for example 1.5 + 0.7 gives offset 2.2.
            this._stationierungOffset = lastOffset + lastStationierungHaspel;
            StationierungChange?.Invoke();
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// For overflow correction, diff is old minus new, and a jump beyond ±60 is added to the
        /// correction so raw plus correction stays at the old value; for example old 100 and new 30
        /// give diff 70 and a corrected value of 100, and a following 35 then reads 105, while
        /// steps of 60 or less pass unchanged.
        /// </summary>
        public void SetStationierungRadVL(decimal stationierung)
        {
            decimal diff = _stationierungRadVL - stationierung;
            if (diff > 60.0m)
            {
                _stationierungRadVLÜberlaufKorrektur += diff;
            }
            else if (diff < -60.0m)
            {
                _stationierungRadVLÜberlaufKorrektur += diff;
            }
            _stationierungRadVL = stationierung;
        }

        /// <summary>
        /// The same ±60 overflow rule applies here; this setter only stores, and the average is
        /// built in SetStationierungRadHL.
        /// </summary>
        public void SetStationierungRadVR(decimal stationierung)
        {
            decimal diff = _stationierungRadVR - stationierung;
            if (diff > 60.0m)
            {
                _stationierungRadVRÜberlaufKorrektur += diff;
            }
            else if (diff < -60.0m)
            {
                _stationierungRadVRÜberlaufKorrektur += diff;
            }
            _stationierungRadVR = stationierung;
        }

        /// <summary>
        /// The same ±60 overflow rule applies here; this setter only stores, so call it before
        /// SetStationierungRadHL.
        /// </summary>
        public void SetStationierungRadHR(decimal stationierung)
        {
            decimal diff = _stationierungRadHR - stationierung;
            if (diff > 60.0m)
            {
                _stationierungRadHRÜberlaufKorrektur += diff;
            }
            else if (diff < -60.0m)
            {
                _stationierungRadHRÜberlaufKorrektur += diff;
            }
            _stationierungRadHR = stationierung;
        }

        /// <summary>
        /// This is the entry point for four-wheel crawlers and must come after VL, VR and HR in
        /// each update, since only this call averages the four corrected counts.
        /// </summary>
        public void SetStationierungRadHL(decimal stationierung)
        {
            // While a forced value is pending, a jump is not treated as overflow, so a counter
            // reset is taken as real movement.
            if (this.ForceFahrwagenStationierungAfterNewValue == null)
            {
                decimal diff = _stationierungRadHL - stationierung;
                if (diff > 60.0m)
                {
                    _stationierungRadHLÜberlaufKorrektur += diff;
                }
                else if (diff < -60.0m)
                {
                    _stationierungRadHLÜberlaufKorrektur += diff;
                }
            }
            _stationierungRadHL = stationierung;

            // The average of the four corrected counts divided by 10 gives metres; for example
            // counts 120, 122, 118 and 120 give 120 / 10 = 12.0.
            decimal newFahrwagenStationierung = ((StationierungHLMitÜberlaufKorrektur + StationierungHRMitÜberlaufKorrektur
                + StationierungVLMitÜberlaufKorrektur + StationierungVRMitÜberlaufKorrektur) / 4.0m) / 10.0m; 

            if (Math.Abs(_stationierungFahrwagen - newFahrwagenStationierung) >= 0.01m)
            {
                // With a forced value pending, the first two changed results only increment the
                // counter (0→1, 1→2) and the third is applied; results within 0.01 do not count.
                if (ForceFahrwagenStationierungAfterNewValue == null || forceFahrwagenStationierungAfterNewValueHelpCounter >= 2)
                {
                    // The new value must be stored before SetStationierungMeter, which solves the
                    // offset from it so the reading equals the forced value.
                    _stationierungFahrwagen = newFahrwagenStationierung;
                    if (this.ForceFahrwagenStationierungAfterNewValue != null)
                    {
                        // SetStationierungMeter already checks the master and raises
                        // StationierungChange, and the calls below run both again with the new
                        // crawler value.
                        this.SetStationierungMeter(this.ForceFahrwagenStationierungAfterNewValue!.Value);
                        ForceFahrwagenStationierungAfterNewValue = null;
                    }

                    OnPropertyChanged(nameof(StationierungFahrwagen));
                    CheckStationierungMasterChange();
                    StationierungChange?.Invoke();
                    forceFahrwagenStationierungAfterNewValueHelpCounter = 0;
                }
                else
                {
                    ++forceFahrwagenStationierungAfterNewValueHelpCounter;
                }
            }
        }

        /// <summary>
        /// Counts and announces an overload; ÜberlastCount notifies bindings of the new count.
        /// </summary>
        public void SetÜberlastDetected()
        {
            ÜberlastCount++;
            ÜberlastDetected?.Invoke();
        }

        /// <summary>
        /// This counts changed wheel averages held back while a forced value is pending, and it is
        /// reset to 0 only when a value is applied.
        /// </summary>
        int forceFahrwagenStationierungAfterNewValueHelpCounter = 0;
        /// <summary>
        /// Setting the offset here bypasses the master check that SetStationierungMeter performs.
        /// </summary>
        public decimal StationierungOffset
        {
            get => _stationierungOffset;
            set
            {
                _stationierungOffset = value;
                StationierungChange?.Invoke();
            }
        }

        /// <summary>
        /// This is the second wheel of the two-wheel variant; it only stores the value with the ±60
        /// rule, so call it before SetStationierungRadL.
        /// </summary>
        public void SetStationierungRadR(decimal stationierung)
        {
            decimal diff = _stationierungRadR - stationierung;
            if (diff > 60.0m)
            {
                _stationierungRadRÜberlaufKorrektur += diff;
            }
            else if (diff < -60.0m)
            {

                _stationierungRadRÜberlaufKorrektur += diff;
            }
            _stationierungRadR = stationierung;
        }

        /// <summary>
        /// Two-wheel counterpart of SetStationierungRadHL: the average of L and R divided by 10,
        /// with the same hold-back for a forced value, but overflow correction runs even while a
        /// forced value is pending.
        /// </summary>
        public void SetStationierungRadL(decimal stationierung)
        {
            decimal diff = _stationierungRadL - stationierung;
            if (diff > 60.0m)
            {
                _stationierungRadLÜberlaufKorrektur += diff;
            }
            else if (diff < -60.0m)
            {
                _stationierungRadLÜberlaufKorrektur += diff;
            }
            _stationierungRadL = stationierung;

            decimal newFahrwagenStationierung = (StationierungLMitÜberlaufKorrektur + StationierungRMitÜberlaufKorrektur) / 2.0m /10.0m;

            if (Math.Abs(_stationierungFahrwagen - newFahrwagenStationierung) >= 0.01m)
            {
                if (ForceFahrwagenStationierungAfterNewValue == null || forceFahrwagenStationierungAfterNewValueHelpCounter >= 2)
                {
                    _stationierungFahrwagen = newFahrwagenStationierung;
                    if (this.ForceFahrwagenStationierungAfterNewValue != null)
                    {
                        this.SetStationierungMeter(this.ForceFahrwagenStationierungAfterNewValue!.Value);
                        ForceFahrwagenStationierungAfterNewValue = null;
                    }

                    OnPropertyChanged(nameof(StationierungFahrwagen));
                    CheckStationierungMasterChange();
                    StationierungChange?.Invoke();
                    forceFahrwagenStationierungAfterNewValueHelpCounter = 0;
                }
                else
                {
                    ++forceFahrwagenStationierungAfterNewValueHelpCounter;
                }
            }
        }

        /// <summary>
        /// Zeros the reel and the offset; only the Haspel property notifications go out, with no
        /// StationierungChange and no master check.
        /// </summary>
        public void ResetStationierung()
        {
            this.StationierungHaspel = decimal.Zero;
            this._stationierungOffset = 0;
        }

        public event Action? HaspelDigitalTypSetzen;
        public event Action? Send48VAusschaltenEvent;

        public decimal StationierungFuss { get; set; }

        public void Send48VAusschalten()
        {
            Send48VAusschaltenEvent?.Invoke();
        }

        decimal _prüfeRadDurchmesserKabeltrommelStationierung;
        decimal _prüfeRadDurchmesserFahrwagenSationierung;

        /// <summary>
        /// Records the expected speed and the current readings as a baseline; call this before
        /// ErgebnisPrüfeRadDurchmesser, which measures reel travel from this point.
        /// </summary>
        public void SetzeStartParameter(double millimeterProSekunde)
        {
            PrüfeRadDurchmesserMillimeterProSekunde = (decimal)millimeterProSekunde;
            _prüfeRadDurchmesserKabeltrommelStationierung = KabeltrommelStationierung;
            _prüfeRadDurchmesserFahrwagenSationierung = FahrwagenStationierung;
        }

        /// <summary>
        /// Returns true when reel travel deviates strongly from the expected distance; for 10000 ms
        /// at 50 mm/s sollDiff is 0.5, so a travel of 0.6 gives istDiff 0.15 and factor 30 (true),
        /// while a travel of 0.45 gives 0 (false).
        /// </summary>
        public bool ErgebnisPrüfeRadDurchmesser(int milliseconds)
        {
            bool ok = false;
            decimal sollDiff = (decimal)milliseconds / 1000.0m * PrüfeRadDurchmesserMillimeterProSekunde / 1000.0m;
            decimal istDiff = KabeltrommelStationierung - _prüfeRadDurchmesserKabeltrommelStationierung + PrüfeRadDurchmesserMillimeterProSekunde / 1000.0m - sollDiff;
            // A zero speed or zero time leaves the result false instead of dividing by zero.
            if (sollDiff != 0.0m)
            {
                decimal faktorDurchmesserKorrektur = (istDiff * 100.0m) / sollDiff;
                if (Math.Abs(faktorDurchmesserKorrektur) > 20.0m || faktorDurchmesserKorrektur < -10m)
                {
                    ok = true;
                }
            }
            return ok;
        }

        

        public void SetStationierungOffsetBildVorsatz(decimal value)
        {
            this.StationierungOffsetBildVorsatz = value;
        }

        /// <summary>
        /// Power is pwm*96/4000 times current/1000, stored as an absolute value; for example pwm
        /// 2000 and current 1500 give 48 * 1.5 = 72.
        /// </summary>
        internal void SetLastLeistung(short rpm, short pwm, short current, short deadlock)
        {
            this.Rpm = rpm;
            this.Pwm = pwm;
            this.Current = current;
            this.Deadlock = deadlock;
            var leistung = (((double)pwm * 96) / 4000.0) * ((double)current / 1000.0);
            _leistungVerlauf.Add(Math.Abs(leistung));
            _deadlockVerlauf.Add(deadlock);
            // Both histories keep only the newest 200 samples by removing from the front.
            while (_leistungVerlauf.Count > 200)
            {
                _leistungVerlauf.RemoveAt(0);
            }
            while (_deadlockVerlauf.Count > 200)
            {
                _deadlockVerlauf.RemoveAt(0);
            }

            // The maxima are computed on read, so they are raised after every sample.
            OnPropertyChanged(nameof(MaxLeistung));
            OnPropertyChanged(nameof(MaxDeadlock));
        }
    }
}
