/*
 * Turns feed input into speed and boost calls for a StationierungRenvenoDigitalVorschub. Value is
 * first mapped to a speed: beyond 50 either way it is used as is, code 1 gives 100, code 2 gives
 * -100, and anything else gives 0. Codes 16 and 32 switch boost on and off instead.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandVorschubEinheit : IInputCommand
    {
        private readonly Guid _commandId = new Guid("632ECA1C-74BE-4E49-BF7E-A6797976003E");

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
                var include = true;

                var geschwindigkeit = 0;
                if (Value != 0)
                {
                    // Example: Value 80 gives speed 80, Value -60 gives -60, and Value 30 gives 0.
                    if (Math.Abs(Value) > 50)
                    {
                        geschwindigkeit = Value;
                    }
                    else
                    {
                        if (Value == 2)
                        {
                            geschwindigkeit = -100;
                        }
                        else if (Value == 1)
                        {
                            geschwindigkeit = 100;
                        }
                    }
                }
                _lastValue = Value;

                // The speed is computed for every peripheral, but only this feed type receives it.
                if (peripherie.Stationierung is StationierungRenvenoDigitalVorschub digitalVorschub)
                {
                    if (Value == 16)
                    {
                        digitalVorschub.SetBoost(true);
                        return; // Folgendes wird nicht mehr ausgeführt, da der Boost verwendet wird
                    }
                    else if (Value == 32)
                    {
                        digitalVorschub.SetBoost(false);
                        return; // Folgendes wird nicht mehr ausgeführt, da der Boost verwendet wird
                    }
                    else
                    {
                        // The first other input after boost was activated, even Value 0, only
                        // deactivates boost and is not applied as a speed.
                        if (digitalVorschub.IsBoostAktiv)
                        {
                            digitalVorschub.DeaktiviereBoost();
                            return;
                        }
                    }

                    digitalVorschub.SetGeschwindigkeit(geschwindigkeit, include, false);
                }
            }
        }
    }
}
