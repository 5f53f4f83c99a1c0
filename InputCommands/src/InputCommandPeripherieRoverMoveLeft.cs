/*
 * Sets the carriage X speed to Value, which starts at -100, whenever a carriage unit is present.
 * Assigning Value replaces that default.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveLeft : IInputCommand
    {
        private readonly Guid _commandId = new Guid("1996D3D3-DAF5-453E-8A80-E62AAF033F47");

        private int _value = -100;

        /// <summary>
        /// Wert nach links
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
