/*
 * Drives carriage Y speed from an axis and, when enabled, latches the Tempomat through a state
 * kept in _modus across calls. From NIX, a deflection of 80 or more turns the Tempomat on and
 * records the direction, and Value is no longer sent directly. Pushing the opposite way moves to
 * CANCLE and turns the Tempomat off. Only an axis back within 4 of zero restores NIX and direct
 * speed. A current rover-move macro is cancelled instead of driving in that call.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveYAutoTempomat : IInputCommand
    {
        public enum MODUS
        {
            VORWÄRTS = 1,
            RÜCKWÄRTS = 2,
            NIX = 3,
            CANCLE = 4,
        }

        private readonly Guid _commandId = new Guid("5F6519D5-BC39-4DAF-86D4-7493FFEB1695");

        /// <summary>
        /// When false, every call sends Value directly and _modus never changes.
        /// </summary>
        private readonly bool _useTempomat = true;
        public MODUS _modus = MODUS.NIX;

        public InputCommandPeripherieRoverMoveYAutoTempomat()
        {

        }

        /// <summary>
        /// A call with no argument binds to the parameterless constructor, so the Tempomat stays
        /// enabled unless false is passed here.
        /// </summary>
        public InputCommandPeripherieRoverMoveYAutoTempomat(bool useTempomat = true)
        {
            _useTempomat = useTempomat;
        }

        /// <summary>
        /// Wert nach oben
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.FahrwagenRenveno != null)
            {
                var isAbbruch = false;
                if (peripherie is IMakro mak)
                {
                    if (mak.Makro != null)
                    {
                        if (mak.Makro.IsRoverMoveMakro)
                        {
                            mak.Makro.IsAbbruch = true;
                            isAbbruch = true;
                        }
                    }
                }

                if (isAbbruch == false)
                {
                    if (_modus == MODUS.NIX || _useTempomat == false)
                    {
                        // Den Wert direkt übernehmen
                        peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)Value);
                    }

                    if (_useTempomat)
                    {
                        // Den Tempomat starten
                        if (Math.Abs(Value) >= 80 && _modus == MODUS.NIX)
                        {
                            peripherie.FahrwagenRenveno.SetTempomat(true);

                            if (Value > 0)
                            {
                                _modus = MODUS.VORWÄRTS;
                            }
                            else if (Value < 0)
                            {
                                _modus = MODUS.RÜCKWÄRTS;
                            }
                        }
                        // Den Tempomat beenden
                        else
                        {
                            if (Value < 0 && _modus == MODUS.VORWÄRTS)
                            {
                                _modus = MODUS.CANCLE;
                                peripherie.FahrwagenRenveno.SetTempomat(false);
                            }
                            else if (Value > 0 && _modus == MODUS.RÜCKWÄRTS)
                            {
                                _modus = MODUS.CANCLE;
                                peripherie.FahrwagenRenveno.SetTempomat(false);
                            }
                            else if (Math.Abs(Value) < 5 && _modus == MODUS.CANCLE)
                            {
                                _modus = MODUS.NIX;
                                peripherie.FahrwagenRenveno.SetTempomat(false);
                                // Den Wert direkt übernehmen
                                peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)Value);
                            }
                        }
                    }
                }
            }
        }

        public Guid CommandId => _commandId;
    }
}
