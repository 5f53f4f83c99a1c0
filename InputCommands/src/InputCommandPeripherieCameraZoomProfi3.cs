/*
 * Drives either feed speed or a stepped HD zoom from an axis. DoCommand stores the peripheral and
 * applies one step. A StationierungRenvenoDigitalVorschub feed takes precedence and receives Value
 * as its speed. Otherwise, on a KameraRenvenoHD camera that allows zoom, a deflection of 50 or
 * more starts a 300 ms timer. Its Elapsed handler steps again using the stored peripheral and the
 * current Value.
 */
using Joystick.Contract;
using PeripherieBus.Contract;
using System;
using System.Timers;

namespace InputCommands
{
    public class InputCommandPeripherieCameraZoomProfi3 : IInputCommand
    {
        private readonly Guid _commandId = new Guid("2D404EDC-0AF4-4B3C-B519-73BB3230700C");
        /// <summary>
        /// With AutoReset left at its default, the timer keeps firing every 300 ms until a step
        /// computes no increment and stops it. Start on a running timer leaves it running.
        /// </summary>
        private Timer _timer;
        private IPeripherie _lastPeripherie;
        private int _lastValue;

        public Guid CommandId => _commandId;

        public int Value { get; set; }

        public InputCommandPeripherieCameraZoomProfi3()
        {
            _timer = new Timer();
            _timer.Elapsed += _timer_Elapsed;
            _timer.Interval = 300;
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SetKameraZoom();
        }

        private void SetKameraZoom()
        {
            // The feed branch never starts or stops the timer.
            if (_lastPeripherie?.Stationierung is StationierungRenvenoDigitalVorschub digitalVorschub)
            {
                digitalVorschub.SetGeschwindigkeit(Value, true, false);
            }
            else if (_lastPeripherie?.KameraRenveno is KameraRenvenoHD hd && hd.IsZoomErlaubt)
            {
                var inc = 0.0f;
                // Example: Value 75 adds 0.1, 55 adds 0.05, and 30 adds nothing and stops the
                // timer. Zoom 1.95 plus 0.1 is clamped to 2, so zoom stays within 1 to 2.
                if (Value >= 70)
                {
                    inc = 0.1f;
                }
                else if (Value >= 50)
                {
                    inc = 0.05f;
                }
                else if (Value <= -70)
                {
                    inc = -0.1f;
                }
                else if (Value <= -50)
                {
                    inc = -0.05f;
                }

                if (inc != 0)
                {
                    _timer.Start();
                    var newVal = hd.Zoom + inc;
                    if (newVal < 1)
                    {
                        newVal = 1;
                    }
                    if (newVal > 2)
                    {
                        newVal = 2;
                    }
                    _lastPeripherie.SetHDZoom(newVal);
                }
                else
                {
                    _timer.Stop();
                }
            }
        }

        public void DoCommand(IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver)
        {
            _lastPeripherie = peripherie;
            SetKameraZoom();
            _lastValue = Value;
        }
    }
}
