/*
 * Positions follow a request-and-report scheme. SetStationierungMeter raises SetStationierung
 * without touching the stored value, and SetStationierungHaspel stores the reported position and
 * raises StationierungChange. CanRückwärts is true, and IsRückwärts is a plain flag.
 */
namespace PeripherieBus.Contract
{
    using System;

    public class StationierungiPEK : IStationierung
    {
        private decimal _stationierungMeter;
        private bool _isRückwärts;

        public event EventSetStationierung SetStationierung;

        public event EventStationierungChange StationierungChange;

        public decimal StationierungMeter => _stationierungMeter;

        /// <summary>
        /// Virtual and null here, so a subclass can report a total.
        /// </summary>
        public virtual decimal? StationierungMeterGesamt => null;

        /// <summary>
        /// Nothing is stored here; the value only reaches StationierungMeter if
        /// SetStationierungHaspel is later called with it.
        /// </summary>
        public void SetStationierungMeter(decimal value)
        {
            SetStationierung?.Invoke(value);
        }

        public void SetStationierungOffsetBildVorsatz(decimal value)
        {
        }

        public void SetStationierungHaspel(decimal value)
        {
            _stationierungMeter = value;
            StationierungChange?.Invoke();
        }

        public void Send48VAusschalten()
        {
            throw new NotImplementedException();
        }

        public decimal StationierungFuss { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public bool CanRückwärts => true;

        public bool IsRückwärts { get => _isRückwärts; set => _isRückwärts = value; }

        public event Action HaspelDigitalTypSetzen;

        public event Action Send48VAusschaltenEvent;
    }
}
