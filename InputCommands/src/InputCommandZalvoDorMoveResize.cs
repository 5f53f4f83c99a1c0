/*
 * Forwards Value to the receiver's Resize on each call and ignores the peripheral. As an
 * IInputCommandRepeatable it reports a fixed 50 ms RepeatInterval. A null receiver makes the call
 * a no-op.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandZalvoDorMoveResize : IInputCommand, IInputCommandRepeatable
    {
        private readonly Guid _commandId = new Guid("13DDAAA2-DE72-44F0-A106-CA306A4A6CF3");
        private TimeSpan _repeatInterval = TimeSpan.FromMilliseconds(50);

        private int _value;
        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Gets the repeat interval.
        /// </summary>
        public TimeSpan RepeatInterval
        {
            get { return _repeatInterval; }
        }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (inputCommandReceiver != null)
            {
                // The value goes through unchanged, with no scaling or range check.
                inputCommandReceiver.Resize(_value);
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
