/*
 * Exposes one read-only bool, IsFeststellung, which callers can query but not set.
 */
namespace PeripherieBus.Contract
{
    public interface IFeststellungEingabe
    {
        bool IsFeststellung { get; }
    }
}
