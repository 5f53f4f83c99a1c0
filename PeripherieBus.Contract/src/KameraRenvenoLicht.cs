/*
 * Holds the light level, clamps it to 0 to 100, and notifies and sends it on every set, even if it
 * is unchanged. The display value is derived in tenths.
 */
using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Kamera mit einstellbarem Licht (0–100 %). Jede Änderung geht über SendLichtChanged hinaus:
    /// analoge Kameras melden SetCamLicht (CCanBus sendet 0x50B, P0 = 2), HD-Kameras senden selbst.
    /// </summary>
    public class KameraRenvenoLicht : KameraRenveno, IKameraLicht
    {
        private double _licht = 50;

        public KameraRenvenoLicht(IPeripherie peripherie) : base(peripherie)
        {
        }

        public event EventSetBlende SetCamLicht;

        public double Licht
        {
            get { return _licht; }
            set
            {
                // Out-of-range values are clamped, for example 130 becomes 100 and -5 becomes 0.
                if (value > 100)
                {
                    value = 100;
                }
                else if (value < 0)
                {
                    value = 0;
                }

                _licht = value;
                OnPropertyChanged(nameof(Licht));
                SendLichtChanged();
            }
        }

        public double LichtAnzeige
        {
            // Scales to 0 to 10 using Math.Round's default to-even rounding, so 55 gives 6 and 45
            // gives 4.
            get { return Math.Round(_licht / 10); }
        }

        public void SetLicht(double lichtValue, bool showLichtÄnderung)
        {
            Licht = lichtValue;
            if (showLichtÄnderung)
            {
                // The display is notified only on request, so the shown value updates only when
                // asked.
                OnPropertyChanged(nameof(LichtAnzeige));
            }
        }

        public override void SendLichtChanged()
        {
            // The cast truncates, so 37.8 is sent as 37.
            SetCamLicht?.Invoke((short)_licht);
        }
    }
}
