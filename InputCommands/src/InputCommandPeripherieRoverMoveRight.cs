/*
 * Sets the carriage X speed to Value, which starts at 100, whenever a carriage unit is present. An
 * assigned Value replaces the default.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveRight : IInputCommand
    {
        private readonly Guid _commandId = new Guid("6247C76B-326C-4997-89E7-9E7CA7B31F55");

        private int _value = 100;

        /// <summary>
        /// Wert nach rechts
        /// </summary>
        public int Value { get => _value; set => _value = value; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.FahrwagenRenveno != null)
            {
                // Value must lie in -128 to 127 for the sbyte cast to carry it unchanged.
                peripherie.FahrwagenRenveno.SetMillimeterProSekundeX((sbyte)Value);
            }
        }

        public Guid CommandId => _commandId;
    }
}
