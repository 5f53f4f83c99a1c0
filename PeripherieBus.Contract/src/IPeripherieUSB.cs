/*
 * Declares removal and arrival events for USB devices, the externe Meterzaehlung and joysticks.
 * The device events carry USBRemovedArgs or USBArrivedArgs, while the others pass only the sender.
 * The joystick delegates are declared alongside IPeripherie in the same namespace.
 */
namespace PeripherieBus.Contract
{
    public delegate void DeviceRemovedEventHandler(object sender, USBRemovedArgs e);
    public delegate void ExterneMeterzaehlungRemovedEventHandler(object sender);
    public delegate void ExterneMeterzaehlungArrivedEventHandler(object sender);
    public delegate void DeviceArrivedEventHandler(object sender, USBArrivedArgs e);
    public interface IPeripherieUSB
    {
        event DeviceRemovedEventHandler DeviceRemoved;

        event DeviceArrivedEventHandler DeviceArrived;
        
        event ExterneMeterzaehlungRemovedEventHandler ExterneMeterzaehlungRemoved;
        
        event ExterneMeterzaehlungArrivedEventHandler ExterneMeterzaehlungArrived;

        event JoystickRemovedEventHandler JoystickRemoved;

        event JoystickArrivedEventHandler JoystickArrived;
    }
}
