/*
 * Declares a single event carrying a decimal, the same type used for Stationierung values.
 */
using System;

namespace PeripherieBus.Contract
{
    public interface IMovedMeter
    {
        event Action<decimal> NewMovedMeter;
    }
}
