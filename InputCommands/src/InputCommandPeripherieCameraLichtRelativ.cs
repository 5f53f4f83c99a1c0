/*
 * Shifts the camera light relative to its current level by Value. For cameras implementing
 * IKameraHD the step is doubled first. Without a light unit the call does nothing.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraLichtRelativ : IInputCommand, IInputCommandProcessSameValue
    {
        private readonly Guid _commandId = new Guid("10761D80-D0F9-428E-9FEB-56D7346F14E9");

        /// <summary>
        /// Wert
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.KameraLicht != null)
            {
                int wert = Value;
                if (peripherie.KameraRenveno is IKameraHD)
                {
                    wert *= 2;//Lichthelligkeit verdoppeln
                }
                // Example: Value -3 on an HD camera gives wert -6, so light 20 becomes 14; on
                // another camera it becomes 17.
                var newLicht = peripherie.KameraLicht.Licht + wert;
                peripherie.KameraLicht.SetLicht(newLicht, true);
            }
        }

        public Guid CommandId => _commandId;
    }
}
