/*
 * Sends a vertical camera move speed from a joystick axis and does nothing while laser measurement
 * is active. A deflection beyond 50 either way sets IsAbbruch on a current camera-move macro. K60
 * cameras receive Value divided by four, and other cameras receive Value as is, cast to sbyte.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraMoveY : IInputCommand
    {
        private readonly Guid _commandId = new Guid("BF9287E2-A738-4E6F-8AA6-19114ECAB512");

        /// <summary>
        /// Wert nach oben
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
                    // Values from -50 to 50 never touch the macro. Value 60 or -60 sets IsAbbruch,
                    // and the move is still sent afterwards.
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
                        // Example: Value -100 gives -25, and Value 3 truncates to 0, so a K60
                        // camera ignores deflections below 4.
                        var modVal = Value / 4;
                        peripherie.KameraMove.SetMoveY(((sbyte)modVal));
                    }
                    else
                    {
                        peripherie.KameraMove.SetMoveY((sbyte)Value);
                    }
                }
            }
        }

        public Guid CommandId => _commandId;
    }
}
