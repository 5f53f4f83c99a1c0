/*
 * Exposes a read-only decimal Neigung and an event whose handler receives a decimal.
 */
namespace PeripherieBus.Contract
{
    public delegate void EventFahrwagenNeigungChange(decimal neigung);

    public interface IFahrwagenNeigung
    {
        decimal Neigung { get; }

        event EventFahrwagenNeigungChange FahrwagenNeigungChange;
    }
}
