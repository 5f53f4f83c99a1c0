/*
 * Exposes a read-only double InnendruckMBarAkt and a bool InnendruckInitialValueReceived.
 * IKameraInnendruck declares a settable property with the same name.
 */
namespace PeripherieBus.Contract
{
    public interface IInnendruck
    {
        double InnendruckMBarAkt { get;}
        bool InnendruckInitialValueReceived { get;}
    }
}
