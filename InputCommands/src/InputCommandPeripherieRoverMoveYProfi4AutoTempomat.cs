/*
 * Acts as a cruise latch for the rover's Y axis. Value 1 latches forward speed 100, Value 2
 * latches speed -100, and a second press of either releases the latch. Whenever the latch is off,
 * or a running rover macro was just cancelled, speed 0 is sent.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieRoverMoveYProfi4AutoTempomat : IInputCommand
    {
        private readonly Guid _commandId = new Guid("38700518-D451-465C-8EF8-5FC07A164F7D");


        public int Value { get; set; }
        /// <summary>
        /// Latch state kept between calls on this instance.
        /// </summary>
        private bool _isTempomat = false;

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null)
            {
                if (peripherie.FahrwagenRenveno != null)
                {
                    IMakro makroPeriph = peripherie as IMakro;
                    bool isAbbruch = false;
                    if (makroPeriph != null && makroPeriph.Makro != null && makroPeriph.Makro.IsRoverMoveMakro)
                    {
                        makroPeriph.Makro.IsAbbruch = true;
                        isAbbruch = true;
                    }

                        if (!isAbbruch)
                    {
                        if (Value == 1)
                        {
                            //Start;
                            if (_isTempomat == false)
                            {
                                _isTempomat = true;
                                peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)100);
                            }
                            else
                            {
                                // Either value releases the latch, so pressing 2 while driving
                                // forward stops the rover instead of reversing it.
                                _isTempomat = false;
                            }
                        }
                        else if (Value == 2)
                        {
                            //Start
                            if (_isTempomat == false)
                            {
                                _isTempomat = true;
                                peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)-100);
                            }
                            else
                            {
                                _isTempomat = false;
                            }
                        }  
                    }

                    // Example: Value 1 twice sends 100 and then 0. Any other Value sends 0 when
                    // the latch is off; when the latch is on it sends nothing and the speed stays.
                    // A macro abort sends 0 but leaves _isTempomat unchanged, so the next press of
                    // 1 or 2 releases it.
                    if (_isTempomat == false || isAbbruch == true)
                    {
                        peripherie.FahrwagenRenveno.SetMillimeterProSekundeY((sbyte)0);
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
