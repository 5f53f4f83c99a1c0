/*
 * Sends the axis Value as carriage Y speed after cancelling a current rover-move macro. Unlike the
 * camera moves there is no deflection threshold, so any call, including Value 0, sets IsAbbruch on
 * such a macro.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveY : IInputCommand
    {
        private readonly Guid _commandId = new Guid("84E72916-662D-40FB-9220-FAD9F1E1587B");

        /// <summary>
        /// Wert nach oben
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie?.FahrwagenRenveno != null)
            {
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

                // The speed is sent in the same call that set IsAbbruch, so the macro is cancelled
                // and the carriage still drives.
                peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)Value);
            }
        }

        public Guid CommandId => _commandId;
    }
}
