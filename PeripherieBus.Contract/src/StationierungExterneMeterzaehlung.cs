/*
 * Keeps a meter position that can run in reverse. Both Set methods go through the
 * StationierungMeter setter, so each call raises StationierungChange whatever the value.
 * IsRückwärts is a plain flag that the caller sets, and the pulse count per revolution and the
 * wheel circumference are stored with defaults of 30 and 100.
 */
namespace PeripherieBus.Contract
{
    using System;

    public class StationierungExterneMeterzaehlung : IStationierung
    {
        private decimal _stationierungMeter;
        private bool _isRückwärts;
        private int _extMeterzPulseProU = 30;
        private double _extMeterzRadUmfang = 100;

        public StationierungExterneMeterzaehlung()
        {
        }

        public int ExtMeterzPulseProU { get => _extMeterzPulseProU;
            set => _extMeterzPulseProU = value; }

        public double ExtMeterzRadUmfang { get => _extMeterzRadUmfang;
            set => _extMeterzRadUmfang = value; }

        public event EventStationierungChange StationierungChange;

        public event Action HaspelDigitalTypSetzen;

        public event Action Send48VAusschaltenEvent;

        /// <summary>
        /// The only stored position; SetStationierungHaspel and SetStationierungMeter both write
        /// it, so they have the same effect.
        /// </summary>
        public decimal StationierungMeter
        {
            get => _stationierungMeter;
            set
            {
                _stationierungMeter = value;
                StationierungChange?.Invoke();
            }
        }

        public decimal StationierungFuss { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public bool CanRückwärts => true;

        /// <summary>
        /// Allowed because CanRückwärts is true; setting it changes nothing else in this class.
        /// </summary>
        public bool IsRückwärts { get => _isRückwärts; set => _isRückwärts = value; }

        public decimal? StationierungMeterGesamt => null;

        public void SetStationierungHaspel(decimal value)
        {
            StationierungMeter = value;
        }

        public void SetStationierungMeter(decimal value)
        {
            StationierungMeter = value;
        }

        public void Send48VAusschalten()
        {
            throw new NotImplementedException();
        }

        public void SetStationierungOffsetBildVorsatz(decimal value)
        {
        }
    }
}
