/*
 * Describes one digital key by two read-only integers, IpAdressNumber and Seriennummer.
 */
namespace PeripherieBus.Contract
{
    public interface IDigitalKey
    {
        int IpAdressNumber { get; }
        int Seriennummer { get; }
    }
}
