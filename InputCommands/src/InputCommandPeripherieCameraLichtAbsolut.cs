/*
 * Sets the camera light to Value as an absolute level, passing true as the second SetLicht
 * argument. There is no range check here, and a null peripheral or light leaves the call without
 * effect.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraLichtAbsolut : IInputCommand
    {
        private readonly Guid _commandId = new Guid("ACE00F51-D6F4-41CA-8487-CD0D5A04C304");

        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null && peripherie.KameraLicht != null)
            {
                int value = Value;
                peripherie.KameraLicht.SetLicht(value, true);
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
