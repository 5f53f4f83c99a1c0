/*
 * Temperatur has the same name and type as IKameraTemperatur.Temperatur. A class implementing both
 * interfaces therefore shares one property unless it implements one of them explicitly.
 */
using System;

namespace PeripherieBus.Contract
{
    public interface IKameraKreiselsensor
    {
        bool IsKalibrierbar { get; set; }
        double Temperatur { get; set; }
        KreiselInfo KreiselInfo { get; set; }

        event Action<KreiselInfo> KreiselInfoChanged;
        event Action<bool> KalibriereKreisel;
    }
}
