/*
 * Declares two double angles, Winkel and WinkelKreisel, each with get and set. Each has a change
 * event whose handler receives a double. A further KreiselVermessungStartEnd event carries a bool.
 */
using System;

namespace PeripherieBus.Contract
{
    public delegate void EventVermessenKnickWinkelChange(double winkel);
    public delegate void EventVermessenWinkelKreiselChange(double winkelKreisel);

    public interface IEinAchsigerDrehratenSensorAnpeilen
    {

        double Winkel { get; set; }
        double WinkelKreisel { get; set; }

        event EventVermessenKnickWinkelChange VermessenKnickWinkelChange;
        event EventVermessenWinkelKreiselChange VermessenWinkelKreiselChange;
        event Action<bool> KreiselVermessungStartEnd;
    }
}
