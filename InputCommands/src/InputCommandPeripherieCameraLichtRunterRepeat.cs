/*
 * Lowers the camera light one step per firing. The constructor sets Value to -1, and the 35 ms
 * repeat interval keeps dimming while the input is held and a light unit is present.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraLichtRunterRepeat : IInputCommand, IInputCommandRepeatable
    {
        private readonly Guid _commandId = new Guid("65E7F6C4-E768-4DB4-B8E1-56CC79EDC91E");

        public InputCommandPeripherieCameraLichtRunterRepeat()
        {
            // This default makes the command dim. An assigned Value replaces it, and a positive
            // one would brighten instead.
            Value = -1;
        }

        /// <summary>
        /// Wert
        /// </summary>
        public int Value { get; set; }

        public TimeSpan RepeatInterval => TimeSpan.FromMilliseconds(35);

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.KameraLicht != null)
            {
                var newLicht = peripherie.KameraLicht.Licht + Value;
                peripherie.KameraLicht.SetLicht(newLicht, true);
            }
        }

        public Guid CommandId => _commandId;
    }
}
