/*
 * Adds Value to the current camera light on each firing, with a 50 ms repeat interval read from a
 * field. Value has no default, so an unassigned command leaves the light unchanged.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraLichtRepeat : IInputCommand, IInputCommandRepeatable
    {
        private readonly Guid _commandId = new Guid("B563B8A7-0292-41CC-B746-A6CEAC5247A9");

        private TimeSpan _repeatInterval = TimeSpan.FromMilliseconds(50);

        public TimeSpan RepeatInterval => _repeatInterval;

        /// <summary>
        /// Wert
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.KameraLicht != null)
            {
                // A negative Value dims: Value -2 takes light 30 to 28.
                var newLicht = peripherie.KameraLicht.Licht + Value;
                peripherie.KameraLicht.SetLicht(newLicht, true);
            }
        }

        public Guid CommandId => _commandId;
    }
}
