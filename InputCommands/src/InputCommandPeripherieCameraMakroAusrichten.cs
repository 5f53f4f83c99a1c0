/*
 * Starts an alignment only when Value is 0. A camera implementing IMakroAusrichten runs its macro
 * alignment, and any other camera falls back to IKameraAusrichten.Ausrichten if it supports it.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraMakroAusrichten : IInputCommand
    {
        private readonly Guid _commandId = new Guid("59C15FBB-F882-4351-944B-4B74B80F0795");

        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null)
            {
                IMakroAusrichten camAusrichten = peripherie.KameraRenveno as IMakroAusrichten;
                if (camAusrichten != null)
                {
                    // Any non-zero Value does nothing, and an IMakroAusrichten camera never takes
                    // the plain Ausrichten path.
                    if (Value == 0)
                    {
                        camAusrichten.MakroAusrichten();
                    }
                }
                else
                {
                    if (Value == 0)
                    {
                        // Reached only when the camera lacks IMakroAusrichten; a camera with
                        // neither interface is left alone.
                        IKameraAusrichten kameraAusrichten = peripherie.KameraRenveno as IKameraAusrichten;
                        if (kameraAusrichten != null)
                        {
                            kameraAusrichten.Ausrichten();
                        }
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
