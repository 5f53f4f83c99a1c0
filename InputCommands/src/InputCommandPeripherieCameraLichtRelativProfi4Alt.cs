/*
 * Nudges the light by five units, up when Value is 1 or 16 and down when it is 2 or 32; any other
 * Value leaves it unchanged. The clamp is a second write to Licht after the sum is read back.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraLichtRelativProfi4Alt : IInputCommand, IInputCommandProcessSameValue
    {
        private readonly Guid _commandId = new Guid("7591FE24-C904-412F-A073-20D1D8A27ED1");
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null && peripherie.KameraLicht != null)
            {
                if (Value == 1 || Value == 16)
                {
                    // The unclamped sum is written first and then corrected by a second write, so
                    // if the read-back reflects the write, 98 becomes 103 and then 100.
                    peripherie.KameraLicht.Licht = peripherie.KameraLicht.Licht + 5;
                    if (peripherie.KameraLicht.Licht >= 100)
                    {
                        peripherie.KameraLicht.Licht = 100;
                    }
                }
                else if (Value == 2 || Value == 32)
                {
                    peripherie.KameraLicht.Licht = peripherie.KameraLicht.Licht - 5;
                    if (peripherie.KameraLicht.Licht <= 0)
                    {
                        peripherie.KameraLicht.Licht = 0;
                    }
                }
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
