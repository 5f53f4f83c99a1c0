/*
 * Draws the station distance as outlined text. Setting FreezeStationierung stores the current
 * value as a reference, and the display then shows that reference with the distance travelled
 * since. Clearing the freeze only starts a five-second timer, which ends the freeze when it fires.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Timers;
using VideoContract;

namespace Osd
{
    public class OsdStationierung : OsdBaseOutlineText
    {
        string _formatierung = "#0.00m";
        bool _freezeStationierung;
        /// <summary>
        /// Reference distance captured when the freeze starts.
        /// </summary>
        decimal? _freezeStationierungValue;
        private Timer _timerFreezeStationierung;
        private readonly object _freezeLock = new object();

        public string Formatierung
        {
            get
            {
                return _formatierung;
            }
            set
            {
                _formatierung = value;
            }
        }
        /// <summary>
        /// True captures the current distance, stops any pending unfreeze timer and sets the flag
        /// at once. False leaves the flag set and only starts the timer.
        /// </summary>
        public bool FreezeStationierung
        {
            get
            {
                return _freezeStationierung;
            }
            set
            {
                lock (_freezeLock)
                {
                    if (value)
                    {
                        _freezeStationierungValue = Stationierung;
                        _timerFreezeStationierung.Stop();
                        _freezeStationierung = value;
                    }
                    else
                    {
                        _timerFreezeStationierung.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Liefert oder setzt die aktuelle Stationierung
        /// </summary>
        public decimal Stationierung { get; set; }

        public bool Visibility { get; internal set; }

        public OsdStationierung(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD, decimal lastStationierung = 0) : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
            Visibility = true;
            InitTimer();
            Stationierung = lastStationierung;
        }

        private void InitTimer()
        {
            _timerFreezeStationierung = new System.Timers.Timer();
            _timerFreezeStationierung.Interval = 5000;
            _timerFreezeStationierung.Elapsed += _timerFreezeStationierung_Tick;
        }

        /// <summary>
        /// System.Timers.Timer raises this on a pool thread. It stops the timer, refreshes the
        /// reference to the current distance and clears the flag.
        /// </summary>
        private void _timerFreezeStationierung_Tick(object sender, System.EventArgs e)
        {
            lock (_freezeLock)
            {
                // A tick from a timer already stopped by a new freeze is ignored
                if (sender != null && !_timerFreezeStationierung.Enabled)
                    return;
                //Kill Ticker
                _timerFreezeStationierung.Stop();
                _freezeStationierungValue = Stationierung;
                _freezeStationierung = false;
            }
        }

        public override void Zeichne(Graphics g, bool force)
        {
            if (Visibility)
            {
                decimal? freezeValue;
                bool freeze;
                lock (_freezeLock)
                {
                    freezeValue = _freezeStationierungValue;
                    freeze = _freezeStationierung;
                }
                if (freezeValue != null && freeze)
                {
                    string text = freezeValue.Value.ToString(_formatierung);
                    // Frozen at 12.50 with the current distance at 15.75 gives "12.50m" and
                    // "3.25m" on two lines.
                    decimal min = Stationierung - freezeValue.Value;
                    text += System.Environment.NewLine;
                    text += min.ToString(_formatierung);
                    ZeichneOutLineText(g, text, force);
                }
                else
                {
                    string text = Stationierung.ToString(_formatierung);
                    ZeichneOutLineText(g, text, force);
                }
            }
        }

        /// <summary>
        /// Ends a freeze immediately instead of waiting for the timer.
        /// </summary>
        internal void CancelFreezeStationierung()
        {
            _timerFreezeStationierung_Tick(null, null);
        }
    }
}
