/*
 * Passes a continuous feed speed to a StationierungRenvenoDigitalVorschub, but only when Value
 * differs from the previous call, so repeated identical readings are sent once. The include flag
 * is true for a positive Value and false for zero or a negative one.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandVorschubEinheitStufenlos : IInputCommand
    {
        private readonly Guid _commandId = new Guid("ACEC9127-A702-4C82-8E58-3DA4D8A20DC2");

        private int _lastValue = 0;

        /// <summary>
        /// Wert nach rechts
        /// </summary>
        public int Value { get; set; }

        public Guid CommandId => _commandId;

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null)
            {
                var include = false;

                if (Value > 0)
                {
                    include = true;
                }
                else
                {
                    include = false;
                }

                // Because _lastValue starts at 0, a first call with Value 0 sends nothing.
                if (Value != _lastValue)
                {
                    if (peripherie.Stationierung is StationierungRenvenoDigitalVorschub digitalVorschub)
                    {
                        digitalVorschub.SetGeschwindigkeit(Value, include, true);
                    }
                }
                // This is stored even when the peripheral is not a digital feed, so if the
                // peripheral changes while Value stays the same, nothing is sent.
                _lastValue = Value;
            }
        }
    }
}
