using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Basis aller Kamera- und Fahrwagenobjekte, die CCanBus.UpdateKamera anlegt. Hält den Bus (bd)
    /// und die beiden Nachrichtenbauer; abgeleitete Geräte senden über bd.SendToCan.
    /// </summary>
    public class KameraRenveno : INotifyPropertyChanged
    {
        protected IPeripherie bd;
        protected ICanMessageProvider _canMessageProvider;
        protected ICanMessageProviderHD _canMessageProviderHD;

        private bool _canWeißabgleich;
        private bool _weißabgleichAutomatisch = true;

        public KameraRenveno(IPeripherie peripherie)
        {
            bd = peripherie;
            if (peripherie != null)
            {
                _canMessageProvider = peripherie.CanMessageProvider;
                _canMessageProviderHD = peripherie.CanMessageProviderHD;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Der automatische Weißabgleich wurde ein- (true) oder ausgeschaltet; CCanBus sendet 0x511.
        /// </summary>
        public event Action<bool> WeißabgleichAutomatischChanged;

        public IPeripherie Bus => bd;

        /// <summary>
        /// Meldung 1803/1805: die Kamera kann den Weißabgleich umschalten.
        /// </summary>
        public bool CanWeißabgleich
        {
            get { return _canWeißabgleich; }
            set
            {
                if (_canWeißabgleich != value)
                {
                    _canWeißabgleich = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool WeißabgleichAutomatisch
        {
            get { return _weißabgleichAutomatisch; }
            set
            {
                if (_weißabgleichAutomatisch != value)
                {
                    _weißabgleichAutomatisch = value;
                    OnPropertyChanged();
                    WeißabgleichAutomatischChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Modus aus dem Bedienpult (0 = Halte-/Feststellungsmodus, 1 = Normal). Nur Kameras mit
        /// Modi überschreiben das.
        /// </summary>
        public virtual void SetzeKameraModus(int modus)
        {
        }

        /// <summary>
        /// Licht geändert: Kameras mit Licht senden hier den neuen Wert.
        /// </summary>
        public virtual void SendLichtChanged()
        {
        }

        /// <summary>
        /// Fokus geändert: Kameras mit Fokus senden hier den neuen Wert.
        /// </summary>
        protected virtual void SendFocusChanged(double focus)
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
