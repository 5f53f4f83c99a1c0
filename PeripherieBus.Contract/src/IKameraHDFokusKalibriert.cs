/*
 * Holds Min, Max and Standard focus plus a Helligkeit, all as shorts. Next to the parameterless
 * FokusMinMaxStandardChanged event, the contract declares a separate
 * SendFokusMinMaxStandardChanged method.
 */
using System;

namespace PeripherieBus.Contract
{
    public interface IKameraHDFokusKalibriert
    {
        short MinFokus { get; set; }
        short MaxFokus { get; set; }
        short StandardFokus { get; set; }
        short Helligkeit { get; set; }

        void SendFokusMinMaxStandardChanged();

        event Action FokusMinMaxStandardChanged;
    }
}
