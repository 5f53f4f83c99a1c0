/*
 * Passes Value unchanged to the receiver's SetMoveX for horizontal movement and ignores the
 * peripheral. It exposes a fixed 50 ms RepeatInterval through IInputCommandRepeatable, and a null
 * receiver is skipped.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandZalvoDorMoveX : IInputCommand, IInputCommandRepeatable
    {
        private readonly Guid _commandId = new Guid("EC471C46-0ACE-487B-92B2-4603FE49DBA8");
        /// <summary>
        /// Read only through RepeatInterval; nothing in the class changes it.
        /// </summary>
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
                // No scaling or clamping is done here.
                inputCommandReceiver.SetMoveX(_value);
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
