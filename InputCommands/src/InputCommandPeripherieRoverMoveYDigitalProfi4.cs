/*
 * Sets the rover's Y speed in millimetres per second from Value. If a rover-move macro is running,
 * the input only cancels it and no speed is sent in that call.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveYDigitalProfi4 : IInputCommand
    {
        private readonly Guid _commandId = new Guid("5F6519D5-BC39-4DAF-86D4-7493FFEB1696");

        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null )
            {
                if (peripherie.FahrwagenRenveno != null)
                {
                    IMakro makroPeriph = peripherie as IMakro;
                    bool isAbbruch = false;
                    // The macro check needs the peripheral to implement IMakro with a non-null
                    // Makro; otherwise the speed is always set.
                    if (makroPeriph != null && makroPeriph.Makro != null && makroPeriph.Makro.IsRoverMoveMakro)
                    {
                        makroPeriph.Makro.IsAbbruch = true;
                        isAbbruch = true;
                    }

                    if(!isAbbruch)
                    {
                        // Value is narrowed to sbyte, so it is expected to lie within -128..127.
                        peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)Value);
                    }                   
                }
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
