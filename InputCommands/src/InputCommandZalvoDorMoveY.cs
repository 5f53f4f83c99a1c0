/*
 * Sends Value to the receiver's SetMoveY as the vertical counterpart of the horizontal command.
 * The peripheral is not used, a null receiver is skipped, and RepeatInterval always reports 50 ms.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandZalvoDorMoveY : IInputCommand, IInputCommandRepeatable
    {
        private readonly Guid _commandId = new Guid("0F813755-4906-4CE8-80D0-48B19977BFE1");
        /// <summary>
        /// Read only through RepeatInterval; no member assigns it after construction.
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
                // Value is forwarded as it is, without scaling or range checks.
                inputCommandReceiver.SetMoveY(_value);
            }
        }
        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
