/*
 * Declares a settable double Neigung with an event whose handler receives a double.
 */
namespace PeripherieBus.Contract
{
    public delegate void EventVermessenNeigungChange(double neigung);

    public interface INeigungsmessungAnpeilen
    {
        double Neigung { get; set; }
        event EventVermessenNeigungChange VermessenNeigungChange;
    }
}
