/*
 * Holds the Stationierung in metres and Fuss, a total, direction flags, and setters for metre,
 * Haspel and BildVorsatz offset values, along with events. StationierungMeterGesamt is decimal?
 * and may be null. CanRückwärts is read-only, while IsRückwärts is settable.
 */
using System;

namespace PeripherieBus.Contract
{
    public delegate void EventStationierungChange();

    public interface IStationierung
    {
        decimal? StationierungMeterGesamt { get; }

        decimal StationierungMeter { get; }

        decimal StationierungFuss { get; set; }

        bool CanRückwärts { get; }

        bool IsRückwärts { get; set; }

        void SetStationierungMeter(decimal value);

        void SetStationierungHaspel(decimal value);

        event EventStationierungChange StationierungChange;

        event Action HaspelDigitalTypSetzen;

        event Action Send48VAusschaltenEvent;

        void Send48VAusschalten();

        void SetStationierungOffsetBildVorsatz(decimal value);
    }
}
