/*
 * Keeps a position in meters in memory, with no reverse travel. StationierungHaspel and
 * StationierungMeter share one backing field, and their setters and both Set methods raise
 * StationierungChange even when the value is unchanged. Send48VAusschalten only raises its event
 * and leaves the work to a subscriber.
 */
namespace PeripherieBus.Contract
{
    using System;

    public class Stationierung : IStationierung
    {
        private decimal _stationierungHaspel;

        public decimal StationierungHaspel
        {
            get { return _stationierungHaspel; }
            set
            {
                _stationierungHaspel = value;
                StationierungChange?.Invoke();
            }
        }

        public event EventStationierungChange StationierungChange;

        public event Action Send48VAusschaltenEvent;

        public event Action HaspelDigitalTypSetzen;

        public decimal StationierungMeter
        {
            get{ return _stationierungHaspel; }
            set
            {
                _stationierungHaspel = value;
                StationierungChange?.Invoke();
            }
        }

        /// <summary>
        /// Stationierung setzen intern.
        /// </summary>
        /// <param name="value">Wert in meter</param>
        public void SetStationierungHaspel(decimal value)
        {
            _stationierungHaspel = value;
            StationierungChange?.Invoke();
        }

        /// <summary>
        /// Has the same effect as SetStationierungHaspel, but goes through the property setter.
        /// </summary>
        public void SetStationierungMeter(decimal value)
        {
            StationierungHaspel = value;
        }

        public void Send48VAusschalten()
        {
            Send48VAusschaltenEvent?.Invoke();
        }

        /// <summary>
        /// Stored separately from the meter value and raises no change event.
        /// </summary>
        public decimal StationierungFuss { get; set; }

        public bool CanRückwärts => false;

        /// <summary>
        /// Always reads false; setting false is ignored, and setting true throws
        /// NotSupportedException because CanRückwärts is false.
        /// </summary>
        public bool IsRückwärts
        {
            get => false;
            set
            {
                if (!value)
                    return;

                if (!CanRückwärts)
                    throw new NotSupportedException();
            }
        }

        public decimal? StationierungMeterGesamt => null;

        public void SetStationierungOffsetBildVorsatz(decimal value)
        {
        }
    }
}
