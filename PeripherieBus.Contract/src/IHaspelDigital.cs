/*
 * Exposes a read-only IP_Devices value named IPAdresse. IKameraHD and IStoss declare a member with
 * the same name and type.
 */
namespace PeripherieBus.Contract
{
    public interface IHaspelDigital
    {
        IP_Devices IPAdresse { get; }
    }
}
