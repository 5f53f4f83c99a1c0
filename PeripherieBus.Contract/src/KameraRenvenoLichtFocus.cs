using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Kamera mit Licht und Fokus. Der Fokus läuft von 0 (innen) über 100 (Mitte) bis 200 (außen);
    /// jede Änderung meldet FocusChanged und geht über SendFocusChanged hinaus (analog: SetCamFocus,
    /// CCanBus sendet 0x50B, P0 = 1).
    /// </summary>
    public class KameraRenvenoLichtFocus : KameraRenvenoLicht, IKameraFocus
    {
        private double _focus = 100;

        public KameraRenvenoLichtFocus(IPeripherie peripherie) : base(peripherie)
        {
        }

        public event EventSetFocus SetCamFocus;

        public event Action<double> FocusChanged;

        public double Focus
        {
            get { return _focus; }
            set
            {
                if (_focus != value)
                {
                    SetFocusAbsolut(value, false);
                }
            }
        }

        public double FocusAnzeige
        {
            get { return _focus; }
        }

        /// <summary>
        /// Setzt den Fokus und sendet ihn auch dann, wenn er sich nicht geändert hat (zum Beispiel,
        /// um den Wert nach dem Anschließen erneut an die Kamera zu geben).
        /// </summary>
        public void SetFocusAbsolut(double focus, bool showFokusÄnderung)
        {
            _focus = focus;
            OnPropertyChanged(nameof(Focus));
            FocusChanged?.Invoke(focus);
            SendFocusChanged(focus);
            if (showFokusÄnderung)
            {
                OnPropertyChanged(nameof(FocusAnzeige));
            }
        }

        /// <summary>
        /// Verstellt den Fokus um <paramref name="relativ"/>.
        /// </summary>
        public void SetFocus(double relativ, bool showFokusÄnderung)
        {
            SetFocusAbsolut(_focus + relativ, showFokusÄnderung);
        }

        public void SetFocusPosition(double absolut, bool showFokusÄnderung)
        {
            SetFocusAbsolut(absolut, showFokusÄnderung);
        }

        protected override void SendFocusChanged(double focus)
        {
            SetCamFocus?.Invoke((short)focus);
        }
    }
}
