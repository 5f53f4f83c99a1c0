/*
 * Modus values are powers of two (1, 2, 4 and 8), and none is 0, so default(StationierungModus)
 * matches no name. SetModus takes a value, and ModusChange carries one.
 */
using System;

namespace PeripherieBus.Contract
{
    public enum StationierungModus { Auto = 1, Ablass = 2, FWFahren = 4, KTFWFahren = 8 }

    public interface IStationierungFahrwagen
    {
        StationierungModus Modus { get; }

        event Action<StationierungModus> ModusChange;

        void SetModus(StationierungModus modus);
    }
}
