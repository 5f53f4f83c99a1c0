/*
 * Keeps the cable drum's raw metres, a user offset and an image-attachment offset, and computes
 * the displayed stationing from them. Every change that affects the displayed value goes through
 * OnStationierungChange. That method raises StationierungChange and a PropertyChanged for
 * StationierungMeter. StationierungRenvenoDigital overrides SetStationierungHaspel and
 * Send48VAusschalten and raises HaspelDigitalTypSetzen through OnHaspelDigitalTypSetzen.
 */
using System;
using System.ComponentModel;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Meterzählung über die Kabeltrommel (Haspel). SetStationierungHaspel bekommt den Rohwert der
    /// Trommel in Metern (Meldungen 1793, 1798, 1536/1811, 1809); angezeigt wird Trommel + Offset +
    /// Bildvorsatz, rückwärts mit umgekehrtem Vorzeichen. SetStationierungMeter setzt den Offset so,
    /// dass die Anzeige den gewünschten Wert zeigt.
    /// </summary>
    public class StationierungRenveno : IStationierung, INotifyPropertyChanged
    {
        private decimal _stationierungHaspel;
        private decimal _stationierungOffset;
        private decimal _stationierungOffsetBildVorsatz;
        private decimal? _stationierungMeterGesamt;
        private bool _isRückwärts;

        public event EventStationierungChange StationierungChange;

        public event Action HaspelDigitalTypSetzen;

        public event Action Send48VAusschaltenEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Rohwert der Trommel in Metern, ohne Offset.
        /// </summary>
        public decimal StationierungHaspel => _stationierungHaspel;

        public decimal StationierungOffset
        {
            get { return _stationierungOffset; }
            set
            {
                if (_stationierungOffset != value)
                {
                    _stationierungOffset = value;
                    OnStationierungChange();
                }
            }
        }

        public decimal StationierungOffsetBildVorsatz => _stationierungOffsetBildVorsatz;

        /// <summary>
        /// Gesamte abgewickelte Kabellänge (Trommelwert), null bis zur ersten Meldung.
        /// </summary>
        public decimal? StationierungMeterGesamt
        {
            get { return _stationierungMeterGesamt; }
            // Setting this directly raises no notification, and each SetStationierungHaspel
            // overwrites it.
            set { _stationierungMeterGesamt = value; }
        }

        public decimal StationierungMeter
        {
            get
            {
                // Drum 12.5, offset 87.2 and attachment 0.3 give 100.0, or -100.0 backwards.
                var meter = _stationierungHaspel + _stationierungOffset + _stationierungOffsetBildVorsatz;
                return _isRückwärts ? -meter : meter;
            }
        }

        public decimal StationierungFuss { get; set; }

        public bool CanRückwärts => true;

        public bool IsRückwärts
        {
            get { return _isRückwärts; }
            set
            {
                if (_isRückwärts != value)
                {
                    // Flipping direction changes only the sign of the display; the offset stays
                    // the same.
                    _isRückwärts = value;
                    OnStationierungChange();
                }
            }
        }

        public virtual void SetStationierungHaspel(decimal value)
        {
            // The change is raised even when the reading equals the previous one.
            _stationierungHaspel = value;
            _stationierungMeterGesamt = value;
            OnStationierungChange();
        }

        public virtual void SetStationierungMeter(decimal value)
        {
            // The offset is solved so that the display reads the value. With drum 12.5 and
            // attachment 0.3, a forward target of 100 gives offset 87.2. Backwards, the target 100
            // becomes -100, the offset becomes -112.8, and the sum -100 is negated back to 100.
            // Later drum readings then move the display by their difference from the drum value
            // used here.
            var vorwärts = _isRückwärts ? -value : value;
            _stationierungOffset = vorwärts - _stationierungHaspel - _stationierungOffsetBildVorsatz;
            OnStationierungChange();
        }

        public void SetStationierungOffsetBildVorsatz(decimal value)
        {
            if (_stationierungOffsetBildVorsatz != value)
            {
                // Only a real change notifies.
                _stationierungOffsetBildVorsatz = value;
                OnStationierungChange();
            }
        }

        public virtual void Send48VAusschalten()
        {
            Send48VAusschaltenEvent?.Invoke();
        }

        protected void OnHaspelDigitalTypSetzen()
        {
            HaspelDigitalTypSetzen?.Invoke();
        }

        protected void OnStationierungChange()
        {
            StationierungChange?.Invoke();
            // Only StationierungMeter is announced; the offsets and the drum value get no
            // PropertyChanged of their own.
            OnPropertyChanged(nameof(StationierungMeter));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
