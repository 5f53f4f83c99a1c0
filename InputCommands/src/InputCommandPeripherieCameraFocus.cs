/*
 * Turns a joystick focus value into a camera focus change. For a FahrwagenRenvenoHD camera it
 * reads the current focus, steps it by 5 in the direction of Value's sign, and sends that absolute
 * position. Any other camera gets Value passed through SetFocus.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraFocus : IInputCommand, IInputCommandProcessSameValue
    {
        private readonly Guid _commandId = new Guid("90AACAF5-7EBC-43D6-A227-6DD2C5471197");
        private double? _lastVal;

        /// <summary>
        /// Wert
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.KameraRenveno is FahrwagenRenvenoHD)
            {
                var inc = 5.0;        // Inc bei Value 1
                _lastVal = peripherie.KameraFocus.Focus;

                switch (Value)
                {
                    // Only the sign counts here: Value 1 and Value 7 both add 5, so focus 40
                    // becomes 45, and Value -3 makes it 35.
                    case var _ when Value > 0:
                        _lastVal += inc;
                        break;
                    case var _ when Value < 0:
                        _lastVal -= inc;
                        break;

                    default:
                        return; //Value 0 einfach ignorieren
                }

                peripherie?.KameraFocus?.SetFocusPosition(_lastVal.Value, true);
            }
            else
            {
                peripherie?.KameraFocus?.SetFocus(Value, true);
            }
        }

        public Guid CommandId => _commandId;
    }
}
