/*
 * Triggers IKameraAusrichten.Ausrichten on the camera, but only for Value 0 and only if the camera
 * implements that interface. Unlike the macro variant, no macro alignment is ever attempted.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraNurAusrichten : IInputCommand
    {
        private readonly Guid _commandId = new Guid("2AB511DA-6AA0-4667-BEA8-C281597B22B6");

        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null )
            {
                // Non-zero values are ignored, so only a zero value starts alignment.
                if(Value == 0)
                {
                    IKameraAusrichten camAusrichten = peripherie.KameraRenveno as IKameraAusrichten;
                    if (camAusrichten != null )
                    {
                        camAusrichten.Ausrichten();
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
