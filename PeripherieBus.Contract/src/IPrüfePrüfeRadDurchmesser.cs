/*
 * SetzeStartParameter takes millimetres per second, and ErgebnisPrüfeRadDurchmesser takes elapsed
 * milliseconds and returns a bool. In the enum, BEDIENPULT is an alias for Kabeltrommel, so both
 * equal 1.
 */
namespace PeripherieBus.Contract
{
    public enum StationierungMaster { Kabeltrommel = 1, Fahrwagen = 2, BEDIENPULT = Kabeltrommel }

    public interface IPrüfePrüfeRadDurchmesser
    {
        void SetzeStartParameter(double millimeterProSekunde);

        bool ErgebnisPrüfeRadDurchmesser(int ellapsedMilliseconds);

        StationierungMaster Master { get; }
    }
}
