/*
 * Contract for a joystick: it accepts a mapping and holds a command receiver and a peripheral
 * object.
 */
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;

namespace Joystick.Contract
{
    public interface IJoystick
    {
        IInputCommandReceiver InputCommandReceiver { get; set; }

        void SetMapping(JoystickMapping joystickMapping);

        IPeripherie Peripherie { get; set; }

    }
}
