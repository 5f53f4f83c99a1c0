/*
 * Hands Value straight to JoystickPressed on the peripheral, the same call the CamFlex hold-mode
 * command makes. A null peripheral is skipped and the receiver is unused.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraAusrichten : IInputCommand
    {
        private readonly Guid _commandId = new Guid("AE060E39-2D68-467C-95E0-E6B3832A582A");

        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null)
            {
                peripherie.JoystickPressed(Value);
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
