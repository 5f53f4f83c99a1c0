/*
 * Toggles the camera's high-beam flag on each call and ignores Value, so every call inverts the
 * current state. Nothing happens if the peripheral or its KameraFernlicht is null.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieBrightLightsToggle : IInputCommand
    {
        private readonly Guid _commandId = new Guid("EBB1CE49-2B63-4BA9-9DFA-3801ED549AB9");

        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null)
            {
                if (peripherie.KameraFernlicht != null)
                {
                    // Reads and writes the same property, so two quick calls cancel each other
                    // out.
                    peripherie.KameraFernlicht.IsFernlicht = !peripherie.KameraFernlicht.IsFernlicht;
                }
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
