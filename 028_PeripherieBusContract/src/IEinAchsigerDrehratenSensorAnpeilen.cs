using System;

namespace PeripherieBus.Contract
{
    public delegate void EventVermessenKnickWinkelChange(object sender, VermessenKnickWinkelChangeEventArgs e);
    public delegate void EventVermessenWinkelKreiselChange(object sender, VermessenWinkelKreiselChangeEventArgs e);

    public interface IEinAchsigerDrehratenSensorAnpeilen
    {

        double Winkel { get; set; }
        double WinkelKreisel { get; set; }

        event EventVermessenKnickWinkelChange VermessenKnickWinkelChange;
        event EventVermessenWinkelKreiselChange VermessenWinkelKreiselChange;
        event Action<bool> KreiselVermessungStartEnd;
    }
}
