/*
 * Drives the digital feed through a queue of targets, each a position in meters with an optional
 * speed. SetzeWunschStationierung takes the list, marks the run active, sets up the first target
 * and starts a 200 ms polling timer. Each tick checks whether the target was reached in the travel
 * direction, then moves on to the next target or, after the last, sets speed 0, raises
 * Finished(true) and disposes the timer. Dispose(bool) ends a run early with the given result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace PeripherieBus.Contract
{
    public class DigitalVorschubFahreAufStationierung
    {
        System.Timers.Timer _timer;
        IPeripherie _peripherie;
        /// <summary>
        /// Current target: Item1 is the position in meters and Item2 an optional speed, where null
        /// means 500.
        /// </summary>
        Tuple<decimal, int?> _aktWunschStationierung;
        private bool _isAktiv;
        StationierungRenvenoDigitalVorschub _vorschub;
        bool _richtungIstVorwärts;
        public event Action<bool> Finished;

        public bool IsAktiv
        {
            get => _isAktiv;
            private set => _isAktiv = value;
        }

        /// <summary>
        /// Remaining targets; the caller's list is held by reference and consumed from the front,
        /// so the caller's list empties as targets are taken.
        /// </summary>
        List<Tuple<decimal, int?>> _wunschStationierungen = new List<Tuple<decimal, int?>>();
        public DigitalVorschubFahreAufStationierung(IPeripherie peripherie, StationierungRenvenoDigitalVorschub vorschub)
        {
            _peripherie = peripherie;
            _vorschub = vorschub;
        }

        /// <summary>
        /// Does nothing without a position source, a feed or at least one target; a running timer
        /// is torn down before the new list replaces the old one.
        /// </summary>
        public void SetzeWunschStationierung(List<Tuple<decimal, int?>> stationierungen)
        {
            if (_peripherie?.Stationierung == null || _vorschub == null)
            {
                return;
            }

            if (stationierungen == null || !stationierungen.Any())
            {
                return;
            }

            DisposeTimer();
            IsAktiv = true;
            _wunschStationierungen = stationierungen;
            SetzeAktuelleWunschposition();

            InitTimer();
        }

        private void SetzeAktuelleWunschposition()
        {
            _aktWunschStationierung = _wunschStationierungen.First();
            if (_wunschStationierungen.Count > 0)
            {
                _wunschStationierungen.RemoveAt(0);
            }

            if (_aktWunschStationierung != null)
            {
                if (_peripherie?.Stationierung != null)
                {
                    // A target behind the current position drives backward with a negated speed;
                    // at 10 m, a target of 8.5 m with no speed gives Geschwindigkeit -500 and
                    // IsVorwärts false. A target equal to the current position counts as forward.
                    if (_aktWunschStationierung.Item1 < _peripherie.Stationierung.StationierungMeter)
                    {
                        if (_aktWunschStationierung.Item2.HasValue)
                        {
                            _vorschub.Geschwindigkeit = -_aktWunschStationierung.Item2.Value;
                        }
                        else
                        {
                            _vorschub.Geschwindigkeit = -500;
                        }
                        _vorschub.IsVorwärts = false;
                        _richtungIstVorwärts = false;
                    }
                    else
                    {
                        if (_aktWunschStationierung.Item2.HasValue)
                        {
                            _vorschub.Geschwindigkeit = _aktWunschStationierung.Item2.Value;
                        }
                        else
                        {
                            _vorschub.Geschwindigkeit = 500;
                        }
                        _vorschub.IsVorwärts = true;
                        _richtungIstVorwärts = true;
                    }
                }
            }
        }

        void InitTimer()
        {
            _timer = new System.Timers.Timer(200);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer while the tick runs and restarting it afterwards keeps ticks from
            // overlapping.
            _timer?.Stop();
            bool aktWunschposErreicht = false;
            // Reached means met or passed in the travel direction: backward once the position is
            // at or below the target, forward once it is at or above it.
            if ((!_richtungIstVorwärts && _aktWunschStationierung.Item1 >= _peripherie.Stationierung?.StationierungMeter) || _peripherie.Stationierung == null || _vorschub == null)
            {
                aktWunschposErreicht = true;
            }
            else if ((_richtungIstVorwärts && _aktWunschStationierung.Item1 <= _peripherie.Stationierung?.StationierungMeter) || _peripherie.Stationierung == null || _vorschub == null)
            {
                aktWunschposErreicht = true;
            }

            if (aktWunschposErreicht)
            {
                if (_wunschStationierungen.Any())
                {
                    SetzeAktuelleWunschposition();
                    _timer.Start();
                }
                else
                {
                    _vorschub.Geschwindigkeit = 0;
                    Finished?.Invoke(true);
                    DisposeTimer();
                }

            }
            else
            {
                // Not yet reached, so the current speed is raised again and listeners keep
                // receiving it on every tick.
                _vorschub?.ForceUpdateGeschwindigkeit();
                _timer?.Start();
            }
        }

        void DisposeTimer()
        {
            if (_timer == null)
                return;

            _timer.Stop();
            _timer.Elapsed -= _timer_Elapsed;
            _timer.Dispose();
            _timer = null;
            // IsAktiv is cleared here, so after activation it stays true for as long as a timer
            // exists.
            IsAktiv = false;
        }

        /// <summary>
        /// Ends the run with the given result; the feed calls this with false when a manual speed
        /// request or its own disposal interrupts the run.
        /// </summary>
        internal void Dispose(bool success)
        {
            Finished?.Invoke(success);
            DisposeTimer();
        }
    }
}
