/*
 * Calls TabletFotoButton on the peripheral only when Value is exactly 128. All other values, and a
 * null peripheral, do nothing.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandTabletFotoButton : IInputCommand
    {
        private readonly Guid _commandId = new Guid("A62715E1-82AF-4923-A432-8C052ED17EC7");

        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (Value == 128)
            {
                // The null-conditional call turns a missing peripheral into a silent no-op.
                peripherie?.TabletFotoButton();
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
