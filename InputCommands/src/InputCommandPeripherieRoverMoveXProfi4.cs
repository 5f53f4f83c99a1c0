/*
 * Maps discrete codes to carriage X speed: 8 drives at 100, 4 at -100, and 0 stops. Any other
 * Value sends nothing.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveXProfi4 : IInputCommand
    {
        private readonly Guid _commandId = new Guid("120C1777-BCAE-4CC5-BD42-2E268C425CF9");

        /// <summary>
        /// Wert nach rechts
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.FahrwagenRenveno != null)
            {
                // This runs before the code is checked, so a current rover-move macro is cancelled
                // even when the code is then ignored.
                if (peripherie is IMakro mak)
                {
                    if (mak.Makro != null)
                    {
                        if (mak.Makro.IsRoverMoveMakro)
                        {
                            mak.Makro.IsAbbruch = true;
                        }
                    }
                }

                // Example: Value 12 matches none of the three codes, so the carriage keeps its
                // previous speed.
                if (Value == 8)
                {
                    peripherie.FahrwagenRenveno.SetMillimeterProSekundeX((sbyte)100);
                }
                else if (Value == 4)
                {
                    peripherie.FahrwagenRenveno.SetMillimeterProSekundeX((sbyte)-100);
                }
                else if (Value == 0)
                {
                    peripherie.FahrwagenRenveno.SetMillimeterProSekundeX((sbyte)0);
                }
            }
        }

        public Guid CommandId => _commandId;
    }
}
