/*
 * Drives the rover along its measured distance until a target position is reached. SendeCanBefehle
 * compares the current distance with the target, picks the direction and a fixed speed, switches
 * cruise control on and subscribes to distance changes. Each change event checks whether the
 * position has reached or passed the target; if so it stops cruise control, marks the target
 * reached and unsubscribes, which turns Wait false. SetPeripherie must run before SendeCanBefehle,
 * Wait or IsAbbruch, because each of them reads the peripheral.
 */
using PeripherieBus.Contract.ASCII_Commands;

namespace PeripherieBus.Contract.MakroBefehle
{
    public class FahrwagenFahreMeterzählung : IMakroBefehl, IMakroBefehl_Digital
    {
        private IPeripherie _peripherie;
        private ICanMessageProvider _canMessageProvider;
        /// <summary>
        /// Target distance in the same units as StationierungMeter; it is compared with &gt;= or
        /// &lt;= depending on the direction chosen at start.
        /// </summary>
        private decimal _gewünschtePosition;
        /// <summary>
        /// Set in SendeCanBefehle; the event handler uses it to decide which crossing of the target
        /// counts as arrival.
        /// </summary>
        private bool _isVorwärtsAnfahren;
        /// <summary>
        /// Latches true on arrival, so events that arrive after the stop do nothing.
        /// </summary>
        private bool _stationierungErreicht;
        private bool _isAbbruch;
        /// <summary>
        /// Chooses the speed magnitude: 100 when true and 50 when false, with the sign giving the
        /// direction.
        /// </summary>
        private bool _driveFast = true;
        private int _waitCount;
        private IP_Devices _ipAdresse;

        public FahrwagenFahreMeterzählung(decimal gewünschtePosition, bool driveFast = true)
        {
            _gewünschtePosition = gewünschtePosition;
            _driveFast = driveFast;
        }

        /// <summary>
        /// Runs on every distance change. Reaching or overshooting the target both count as
        /// arrival, so a jump past it still stops the rover. Example: driving forward from 12.0 to
        /// 15.5, an event at 15.6 passes 15.6 &gt;= 15.5 and stops.
        /// </summary>
        void Stationierung_StationierungChange()
        {
            var stationierung = _peripherie.Stationierung;
            decimal position = stationierung.StationierungMeter;

            if (!_stationierungErreicht)
            {
                if (_isVorwärtsAnfahren)
                {
                    if (position >= _gewünschtePosition)
                    {
                        _peripherie.FahrwagenRenveno?.SetTempomat(false);
                        _stationierungErreicht = true;
                        stationierung.StationierungChange -= Stationierung_StationierungChange;
                    }
                }
                else
                {
                    if (position <= _gewünschtePosition)
                    {
                        _peripherie.FahrwagenRenveno?.SetTempomat(false);
                        _stationierungErreicht = true;
                        stationierung.StationierungChange -= Stationierung_StationierungChange;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when both the distance source and the rover exist. Example: at 12.0 with
        /// target 15.5 it drives forward at 100 (or 50 when slow). At 20.0 it drives backward at
        /// -100. A position equal to the target also goes backward, and the first lower position
        /// then satisfies &lt;=.
        /// </summary>
        public void SendeCanBefehle()
        {
            if (_peripherie.Stationierung != null)
            {
                if (_peripherie.FahrwagenRenveno != null)
                {
                    var x_pos = _peripherie.Stationierung.StationierungMeter;
                    if (x_pos < _gewünschtePosition)
                    {
                        _isVorwärtsAnfahren = true;
                        // Cruise control is switched off while the speed is set and switched on
                        // again afterwards, in both branches.
                        _peripherie.FahrwagenRenveno.IsTempomat = false;
                        if (_driveFast) _peripherie.FahrwagenRenveno.SetMillimeterProSekundeStudio(100, 0);
                        else _peripherie.FahrwagenRenveno.SetMillimeterProSekundeStudio(50, 0);
                        _peripherie.FahrwagenRenveno.IsTempomat = true;
                    }
                    else
                    {
                        _isVorwärtsAnfahren = false;
                        _peripherie.FahrwagenRenveno.IsTempomat = false;
                        if (_driveFast) _peripherie.FahrwagenRenveno.SetMillimeterProSekundeStudio(-100, 0);
                        else _peripherie.FahrwagenRenveno.SetMillimeterProSekundeStudio(-50, 0);
                        _peripherie.FahrwagenRenveno.IsTempomat = true;
                    }
                    // Subscribed only after the direction flag and the speed are set, so the first
                    // event already sees the chosen direction.
                    _peripherie.Stationierung.StationierungChange += Stationierung_StationierungChange;
                }
            }
        }

        /// <summary>
        /// True until the handler records arrival; an abort does not change it.
        /// </summary>
        public bool Wait
        {
            get
            {
                return !_stationierungErreicht;
            }
        }

        public bool IsAbbruch
        {
            get
            {
                return _isAbbruch;
            }
            set
            {
                // Only a change of value acts, so setting true twice runs the abort steps once.
                if (_isAbbruch != value)
                {
                    _isAbbruch = value;
                    if (_isAbbruch)
                    {
                        _peripherie.FahrwagenRenveno.SetTempomat(true);
                        // Detaching the handler here keeps later distance events from acting after
                        // the abort.
                        if (_peripherie.Stationierung != null)
                            _peripherie.Stationierung.StationierungChange -= Stationierung_StationierungChange;
                    }
                }
            }
        }

        public int WaitCount
        {
            get
            {
                return _waitCount;
            }
            set
            {
                _waitCount = value;
            }
        }

        public void SetPeripherie(IPeripherie peripherie, ICanMessageProvider canMessageProvider,
            ICanMessageProviderHD canMessageProviderHD)
        {
            _peripherie = peripherie;
            _canMessageProvider = canMessageProvider;
        }

        public bool IsCameraMoveMakro
        {
            get
            {
                return false;

            }
        }

        /// <summary>
        /// Reports this macro as a rover movement rather than a camera movement.
        /// </summary>
        public bool IsRoverMoveMakro
        {
            get
            {
                return true;

            }
        }

        public IP_Devices IPAdresse
        {
            get { return _ipAdresse; }
            set
            {
                _ipAdresse = value;
            }
        }
    }
}
