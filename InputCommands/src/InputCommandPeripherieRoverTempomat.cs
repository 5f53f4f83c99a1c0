/*
 * Turns the carriage Tempomat on whenever the command runs and a carriage unit is present. Value
 * is never read, so this command never turns it off.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverTempomat : IInputCommand
    {
        private readonly Guid _commandId = new Guid("2677289A-26DC-403C-92B3-1B0A0CF1CEE4");

        /// <summary>
        /// Wert nach oben
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.FahrwagenRenveno != null)
            {
                peripherie.FahrwagenRenveno.SetTempomat(true);
            }
        }

        public Guid CommandId => _commandId;
    }
}
