/*
 * Starts the camera's MakroSchwenken when the camera object implements IMakroSchwenken. Value is
 * never read.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraSchwenken : IInputCommand
    {
        private readonly Guid _commandId = new Guid("E58209F5-0EC2-4EAB-9F09-9ABFA6A68A4B");

        /// <summary>
        /// Wert
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null)
            {
                // A null peripheral or a camera of any other type makes the command do nothing.
                if (peripherie.KameraRenveno is IMakroSchwenken mm)
                {
                    mm.MakroSchwenken();
                }
            }
        }

        public Guid CommandId => _commandId;
    }
}
