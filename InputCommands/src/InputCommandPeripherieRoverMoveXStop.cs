/*
 * Stops carriage movement along X by sending Value, which starts at 0. If a nonzero Value is
 * assigned, that speed is sent instead.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveXStop : IInputCommand
    {
        private readonly Guid _commandId = new Guid("06645209-DD6B-4367-B811-02685EDEBC58");
        private int _value = 0;

        /// <summary>
        /// Wert nach rechts
        /// </summary>
        public int Value { get => _value; set => _value = value; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.FahrwagenRenveno != null)
            {
                // With the default of 0, each call sends speed 0.
                peripherie.FahrwagenRenveno.SetMillimeterProSekundeX((sbyte)Value);
            }
        }

        public Guid CommandId => _commandId;
    }
}
