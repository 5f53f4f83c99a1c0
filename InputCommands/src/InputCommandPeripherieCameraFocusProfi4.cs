/*
 * Steps the camera focus up or down by a fixed increment per call, working on a locally tracked
 * position instead of reading the device each time. The position is seeded from the device and
 * resynced after more than two seconds. It is then clamped to 0..100, or 0..110 for IKameraHD
 * cameras, and sent either to a cached FahrwagenRenveno or to the generic focus interface.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraFocusProfi4 : IInputCommand, IInputCommandProcessSameValue
    {
        private readonly Guid _commandId = new Guid("F368177F-9795-4494-9D7B-6F58ACCCD65F");

        private double? _lastVal;
        /// <summary>
        /// Step size per call: 1 when first caching a FahrwagenRenveno focus, otherwise 5 or 2.5
        /// depending on the camera type.
        /// </summary>
        private double changeVal = 1;
        private FahrwagenRenveno fw;
        /// <summary>
        /// Time of the last seeding or resync from the device. Ordinary steps don't refresh it, so
        /// during continuous input a resync happens whenever more than two seconds have passed
        /// since the previous one.
        /// </summary>
        private DateTime _lastValueAbfrage;

        public int Value { get; set; }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            if (peripherie != null && peripherie.KameraFocus != null)
            {
                if (peripherie.KameraFocus is FahrwagenRenveno)
                {
                    // The FahrwagenRenveno is cached and seeded only the first time it is seen;
                    // later calls keep the cached object and the step size.
                    if (fw == null)
                    {
                        fw = peripherie.KameraFocus as FahrwagenRenveno;
                        if (fw != null)
                        {
                            _lastVal = fw.Focus;
                            changeVal = 1;
                            _lastValueAbfrage = DateTime.Now;
                        }
                    }
                }
                else
                {
                    if(peripherie.KameraRenveno is FahrwagenRenvenoHD == true)
                    {
                        changeVal = 5;
                    }
                    else
                    {
                        changeVal = 2.5;
                    }
                    if (_lastVal == null)
                    {
                        _lastVal = peripherie.KameraFocus.Focus;
                        _lastValueAbfrage = DateTime.Now;
                    }
                }


                // A resync discards the accumulated steps and reloads both the cached device and
                // the position. fw becomes null here if the focus is no longer a FahrwagenRenveno.
                var duration = DateTime.Now - _lastValueAbfrage;
                if (duration.TotalSeconds > 2)
                {
                    fw = peripherie.KameraFocus as FahrwagenRenveno;
                    _lastVal = peripherie.KameraFocus.Focus;
                    _lastValueAbfrage = DateTime.Now;
                }

                if (Value > 0)
                {
                    _lastVal = _lastVal + changeVal;
                }
                else if (Value < 0)
                {
                    _lastVal = _lastVal - changeVal;
                }
                else
                {
                    // Value 0 stops here after any resync, so nothing is sent.
                    return;
                }

                // Example: position 98 with step 5 on a camera that isn't IKameraHD gives 103,
                // which is clamped to 100.
                if(peripherie.KameraRenveno is IKameraHD == true)
                {
                    //Bereichsbeschränkung
                    if (_lastVal > 110)
                    {
                        _lastVal = 110;
                    }
                }
                else
                {
                    if (_lastVal > 100)
                    {
                        _lastVal = 100;
                    }
                }
                
                if (_lastVal < 0)
                {
                    _lastVal = 0;
                }

                if (_lastVal != null)
                {
                    if (fw != null)
                    {
                        fw.SetFocusPosition(_lastVal.Value, false);
                    }
                    else
                    {
                        peripherie.KameraFocus.SetFocusPosition(_lastVal.Value, true);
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
