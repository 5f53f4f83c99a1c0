/*
 * Moves the camera vertically from a signed stick Value, mirroring the horizontal command with
 * SetMoveY and SetMoveYExpo. Nothing happens while a laser measurement is active or without
 * KameraMove. Otherwise a strong deflection first aborts a camera-move macro. The value is then
 * boosted for a swivelling K60HD, shaped exponentially for IKameraMoveExponential cameras, or
 * passed through linearly.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraMoveYExponential : InputCommandPeripherieExponential, IInputCommand
    {
        private readonly Guid _commandId = new Guid("196A921C-DA12-4787-B6C5-FBC37F6556F6");
        private const double EXPO_FAKTOR = 1.0472;
        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie == null)
            {
                return;
            }
            if (peripherie.IsLasermessungAktiv)
            {
                return;
            }

            if (peripherie.KameraMove != null)
            {
                // The threshold of 50 applies to the absolute value. The abort flag is set only if
                // the macro reports IsCameraMoveMakro, and the move below is still issued.
                if(Math.Abs(Value) > 50)
                {
                    //Abbruch zuerst
                    IMakro makroPeriph = peripherie as IMakro;       
                    if (makroPeriph != null && makroPeriph.Makro != null )
                    {
                        if(makroPeriph.Makro.IsCameraMoveMakro)
                        {
                            makroPeriph.Makro.IsAbbruch = true;
                        }
                    }
                }
                bool isSchwenken = false;

                IKameraMoveExponential kameraExpo = peripherie.KameraRenveno as IKameraMoveExponential;
                var kameraK60HD = peripherie.KameraRenveno as KameraRenvenoK60HD;
                if (kameraK60HD != null)
                {
                    if (kameraK60HD.IsSchwenken )
                    {
                        isSchwenken = true;
                    }
                }

                // Swivelling takes precedence over the exponential path, even if the K60HD also
                // implements IKameraMoveExponential.
                if( isSchwenken == true)
                {
                    if (Value > 0)
                    {
                        // Pushes Value 30 further from zero and clamps it to -100..100, writing
                        // back into the property: -90 becomes -120, then -100.
                        Value += 30;
                    }
                    else if (Value < 0)
                    {
                        Value -= 30;
                    }

                    if (Value > 100)
                    {
                        Value = 100;
                    }
                    else if (Value < -100)
                    {
                        Value = -100;
                    }

                    peripherie.KameraMove.SetMoveY((sbyte)Value);
                }
                else
                {
                    if (kameraExpo != null)
                    {                        
                        KameraRenvenoCamFlexHD camHD = peripherie.KameraRenveno as KameraRenvenoCamFlexHD;
                        if(camHD != null)
                        {
                            // A CamFlexHD moves here only when IsNormal is false; in normal mode
                            // this call sends nothing.
                            if (camHD.IsNormal == false)
                            {
                                double value = GetExponentialValue(Value, EXPO_FAKTOR);
                                kameraExpo.SetMoveYExpo(value);
                            }
                        }
                        else
                        {
                            // Any other exponential camera always gets the curved value from
                            // GetExponentialValue with the same factor.
                            double value = GetExponentialValue(Value, EXPO_FAKTOR);
                            kameraExpo.SetMoveYExpo(value);                  
                        }                      
                    }
                    else
                    {
                        // Cameras without the exponential interface receive Value as a plain sbyte
                        // speed.
                        peripherie.KameraMove.SetMoveY((sbyte)Value);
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
