/*
 * Passes Value unchanged to the peripheral's JoystickPressed, so the peripheral decides what the
 * value means. A null peripheral is ignored and the receiver is never used.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCamFlexHaltebetriebToggle : IInputCommand
    {
        private readonly Guid _commandId = new Guid("F6CFAD0A-178C-438F-A3E2-381BD95D5181");
       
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
