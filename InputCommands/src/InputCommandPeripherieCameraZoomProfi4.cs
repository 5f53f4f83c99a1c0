/*
 * Zooms the camera in steps, using two separate models. For IKameraHD cameras a digital zoom
 * factor is resynced from the device, stepped by Value, clamped to 1..2 and sent through
 * SetHDZoom; when zoom is not allowed, Value goes to ChangeTranslationEndRinge instead. Laser
 * measurement blocks this path. Other cameras accumulate a zoom value in steps of 100 and pass it
 * to KameraZoom.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;

namespace InputCommands
{
    public class InputCommandPeripherieCameraZoomProfi4 : IInputCommand, IInputCommandProcessSameValue
    {
        private readonly Guid _commandId = new Guid("E3C8200C-65B5-4046-87B0-8E6EAA73FB55");
        /// <summary>
        /// Fixed 50 ms interval exposed through RepeatInterval.
        /// </summary>
        private TimeSpan _repeatInterval = TimeSpan.FromMilliseconds(50);
        private double _zoom;
        private float? _hdZoom = null;
        private double _lastZoom;
        public int Value { get; set; }

        /// <summary>
        /// Gets the repeat interval.
        /// </summary>
        public TimeSpan RepeatInterval
        {
            get { return _repeatInterval; }
        }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            var kameraHd = peripherie?.KameraRenveno as IKameraHD;
            if (kameraHd != null)
            {
                if (peripherie.IsLasermessungAktiv)
                {
                    return;
                }

                var kameraRenvenoHD = peripherie.KameraRenveno as KameraRenvenoHD;
                if (kameraRenvenoHD != null)
                {
                    // Reloads the device zoom on every call, so each step starts from the camera's
                    // current factor, not from this object's history.
                    if (_hdZoom != kameraRenvenoHD.Zoom)
                    {
                        _hdZoom = kameraRenvenoHD.Zoom;
                    }
                }
                else
                {
                    // HD cameras that are not KameraRenvenoHD always start from factor 1.
                    _hdZoom = 1;
                }

                // 0x10 and 0x20 are checked before the general sign test and get the small 0.025
                // step. Value 1 or -1 steps by 0.05, and any other value by 0.1.
                if (Value == 0x10)
                {
                    _hdZoom = _hdZoom + 0.025f;
                    if (_hdZoom > 2)
                    {
                        _hdZoom = 2;
                    }
                }
                else if (Value == 0x20)
                {
                    _hdZoom = _hdZoom - 0.025f;
                    if (_hdZoom < 1)
                    {
                        _hdZoom = 1;
                    }
                }
                else if (Value != 0)
                {
                    if (Value > 0)
                    {
                        if (Value == 0x1)
                        {
                            _hdZoom = _hdZoom + 0.05f;
                        }
                        else
                        {
                            _hdZoom = _hdZoom + 0.1f;
                        }
                        // Example: factor 1.97 with Value 1 gives 2.02, which is clamped to 2.
                        if (_hdZoom > 2)
                        {
                            _hdZoom = 2;
                        }
                    }
                    else
                    {
                        if (Value == -0x1)
                        {
                            _hdZoom = _hdZoom - 0.05f;
                        }
                        else
                        {
                            _hdZoom = _hdZoom - 0.1f;
                        }
                        if (_hdZoom < 1)
                        {
                            _hdZoom = 1;
                        }
                    }
                }

                // Value 0 still refreshes _hdZoom above but sends nothing.
                if (Value == 0)
                {
                    return;
                }


                if(kameraHd.IsZoomErlaubt == true)
                {
                    peripherie.SetHDZoom(_hdZoom.Value);
                }
                else
                {
                    //Zoom macht verändert endringe
                    peripherie.ChangeTranslationEndRinge(Value);
                }    
            }
            else
            {
                if (Value > 0)
                {
                    // There is no clamp: each positive call adds 100, so repeated input keeps
                    // raising _zoom until a zero Value resets it.
                    _zoom += 100;
                }
                else if (Value < 0)
                {
                    _zoom -= 100;
                }
                else
                {
                    _zoom = 0;
                }

                // A null peripheral also reaches this branch, because kameraHd is then null; _zoom
                // is still updated.
                if (peripherie != null && peripherie.KameraZoom != null)
                {
                    peripherie.KameraZoom.SetZoom(_zoom);
                }

                _lastZoom = _zoom;
            }
        }

        public Guid CommandId
        {
            get { return _commandId; }
        }
    }
}
