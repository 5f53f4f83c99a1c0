/*
 * Raises the camera light by Value, which the constructor sets to 1, each time the command fires.
 * The 35 ms repeat interval lets a held input keep stepping the light. Without a light unit
 * nothing happens.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraLichtHochRepeat : IInputCommand, IInputCommandRepeatable
    {
        private readonly Guid _commandId = new Guid("3CE49BE8-5835-4D67-8185-BE5972422203");

        public InputCommandPeripherieCameraLichtHochRepeat()
        {
            Value = 1;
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
                // With the default Value 1, light 10 becomes 11.
                var newLicht = peripherie.KameraLicht.Licht + Value;
                peripherie.KameraLicht.SetLicht(newLicht, true);
            }
        }

        public Guid CommandId => _commandId;
    }
}
