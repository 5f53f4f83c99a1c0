/*
 * Forwards the stick's vertical value to the input command receiver for menu navigation. The
 * peripheral argument is ignored, and a null receiver makes the call a no-op.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandCompactPlusMenüMoveVertical : IInputCommand, IInputCommandProcessSameValue
    {
        /// <summary>
        /// Fixed id under which InputCommandFactory registers this command type and looks it up.
        /// </summary>
        private readonly Guid _commandId = new Guid("A23A4B88-7EC5-4FF0-9FC2-F6D895E93818");

        private int _value;
        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (inputCommandReceiver != null)
            {
                inputCommandReceiver.SetNavigateVertical(_value);
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
