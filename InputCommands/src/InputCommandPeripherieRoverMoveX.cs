/*
 * Passes the axis Value straight to the carriage X speed, with no default, threshold or macro
 * handling. Only a missing carriage unit skips the call.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveX : IInputCommand
    {
        private readonly Guid _commandId = new Guid("C66C10E3-0893-4086-A5CC-D4AF76A2CEB7");

        /// <summary>
        /// Wert nach rechts
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.FahrwagenRenveno != null)
            {
                // Value must lie in -128 to 127 to pass the sbyte cast unchanged.
                peripherie.FahrwagenRenveno.SetMillimeterProSekundeX((sbyte)Value);
            }
        }

        public Guid CommandId => _commandId;
    }
}
