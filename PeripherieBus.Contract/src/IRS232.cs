/*
 * PortName is write-only, so callers cannot read the port back. SendMeterzählung takes a decimal
 * position.
 */
namespace PeripherieBus.Contract
{
    public interface IRS232
    {
        bool IsConnected { get; }
        string PortName { set; }

        void SendMeterzählung(decimal position);
    }
}
