/*
 * Both IPAdresse and Seriennummer are settable here, unlike the getter-only members of
 * IHaspelDigital and IDigitalKey.
 */
namespace PeripherieBus.Contract
{
    public interface IStoss
    {
        IP_Devices IPAdresse { get; set; }
        int Seriennummer { get; set; }
    }
}
