/*
 * Sends a horizontal camera move speed from a joystick axis. Nothing is sent while laser
 * measurement is active. A deflection beyond 50 either way sets IsAbbruch on the current macro
 * when that macro is a camera-move macro. K60 cameras receive a quarter of Value, and all other
 * cameras receive Value unchanged, cast to sbyte.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraMoveX : IInputCommand
    {
        private readonly Guid _commandId = new Guid("EC155BE8-EBA6-4BE4-B487-C7144F8F8BC0");

        /// <summary>
        /// Wert nach rechts
        /// </summary>
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null)
            {
                if (peripherie.IsLasermessungAktiv)
                    return; // Im Fahrwagen muss bei aktiver Lasermessung der Fahrwagen gesperrt sein

                if (peripherie.KameraMove != null)
                {
                    // Deflections of 50 or less leave a macro running, while 51 or -51 sets the
                    // flag.
                    if (Math.Abs(Value) > 50)
                    {
                        if (peripherie is IMakro mak)
                        {
                            if (mak.Makro != null)
                            {
                                if (mak.Makro.IsCameraMoveMakro)
                                {
                                    mak.Makro.IsAbbruch = true;
                                }
                            }
                        }
                    }
                    if (peripherie.KameraRenveno is KameraRenvenoK60)
                    {
                        // Integer division truncates toward zero: Value 100 gives 25, and Value -7
                        // gives -1.
                        var modVal = Value / 4;
                        peripherie.KameraMove.SetMoveX(((sbyte)modVal));
                    }
                    else
                    {
                        peripherie.KameraMove.SetMoveX((sbyte)Value);
                    }
                }
            }
        }

        public Guid CommandId => _commandId;
    }
}
