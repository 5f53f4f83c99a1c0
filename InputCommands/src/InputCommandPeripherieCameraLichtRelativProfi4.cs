/*
 * Adjusts the camera light relative to its current level by five units per Value step, clamped to
 * 0..100 before SetLicht is called. Value 0 sends nothing.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraLichtRelativProfi4 : IInputCommand, IInputCommandProcessSameValue
    {
        private readonly Guid _commandId = new Guid("7045906F-9DBE-47BC-B651-69C67A207FD1");
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null && peripherie.KameraLicht != null)
            {
                if (Value > 0)
                {
                    // Example: light 97 with Value 1 gives 102, which is clamped to 100. Larger
                    // Values scale the step, so Value 3 adds 15.
                    double temp = peripherie.KameraLicht.Licht + (Value * 5);
                    if (temp >= 100)
                    {
                        temp = 100;
                    }
                    peripherie.KameraLicht.SetLicht(temp, true);
                }
                else if (Value < 0)
                {
                    // Value is negative here, so adding it lowers the level; this path checks only
                    // the lower bound.
                    double temp = peripherie.KameraLicht.Licht + (Value * 5);
                    if (temp <= 0)
                    {
                        temp = 0;
                    }
                    peripherie.KameraLicht.SetLicht(temp, true);
                }
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
