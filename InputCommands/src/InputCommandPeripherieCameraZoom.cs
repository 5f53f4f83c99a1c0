/*
 * Forwards Value unchanged to the zoom unit's SetZoom. With a null peripheral or no zoom unit, the
 * call is skipped.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraZoom : IInputCommand
    {
        private readonly Guid _commandId = new Guid("177EC309-881C-4D6E-AE5E-CC50BEC552A1");

        /// <summary>
        /// Wert
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.KameraZoom != null)
            {
                peripherie.KameraZoom.SetZoom(Value);
            }
        }

        public Guid CommandId => _commandId;
    }
}
