/*
 * Starts the camera's MakroMuffeAbfahren when the camera object implements IMakroMuffeAbfahren.
 * Value is never read.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraMuffeAbfahren : IInputCommand
    {
        private readonly Guid _commandId = new Guid("E7136111-2579-49F2-91C8-E63F5A3C801F");

        /// <summary>
        /// Wert
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null)
            {
                // A null peripheral or a camera of any other type makes the command do nothing.
                if (peripherie.KameraRenveno is IMakroMuffeAbfahren mm)
                {
                    mm.MakroMuffeAbfahren();
                }
            }
        }

        public Guid CommandId => _commandId;
    }
}
