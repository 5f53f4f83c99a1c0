/*
 * Maps discrete codes to carriage Y speed: 1 drives at 100, 2 at -100, and 0 stops. Any other
 * Value sends nothing.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveYProfi4 : IInputCommand
    {
        private readonly Guid _commandId = new Guid("46D3C191-B1E0-476C-825B-DD1DE5F404A6");

        /// <summary>
        /// Wert nach oben
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.FahrwagenRenveno != null)
            {
                // This runs before the code check, so a current rover-move macro is cancelled even
                // when the code is then ignored.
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
 
                // Example: Value 3 matches none of the codes, so the carriage keeps its previous Y
                // speed.
                if (Value == 1)
                {
                    peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)100);
                }
                else if (Value == 2)
                {
                    peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)-100);
                }
                else if (Value == 0)
                {
                    peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)0);
                }
            }
        }

        public Guid CommandId => _commandId;
    }
}
