/*
 * Signals a menu confirmation to the input command receiver on every call, whatever Value holds;
 * the peripheral is not used and a null receiver is skipped.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandCompactPlusMenüOk : IInputCommand
    {
        private readonly Guid _commandId = new Guid("83647A87-EEA6-42B5-8DAC-887FF75BEE16");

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
                // Value is not passed on, so any Value, including 0, triggers the same call.
                inputCommandReceiver.SetNavigateOk();
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
