using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// KM50 mit Zoom und eingebauter Ortungssonde. Zoom und Sonde gehen als Ereignisse an CCanBus,
    /// der den Zoom als 0x250 und die Sonde als 0x5B0 sendet.
    /// </summary>
    public class KameraRenvenoKM50 : KameraRenvenoLicht, IKameraZoom, IKameraOrtung
    {
        private bool _hasOrtung = true;

        public KameraRenvenoKM50(IPeripherie peripherie) : base(peripherie)
        {
        }

        public event Action<int> SetZoomGeschwindigkeit;

        public event Action<OrtungssondeModus, short> ModusChanged;

        public bool HasOrtung
        {
            get { return _hasOrtung; }
            set
            {
                _hasOrtung = value;
                OnPropertyChanged(nameof(HasOrtung));
            }
        }

        /// <summary>
        /// Zoomgeschwindigkeit -100 (weit) bis 100 (nah), 0 hält an.
        /// </summary>
        public void SetZoom(double relativ)
        {
            SetZoomGeschwindigkeit?.Invoke((int)relativ);
        }

        public void SetOrtung(short frequenz)
        {
            SetOrtungModus(frequenz == 0 ? OrtungssondeModus.AUS : OrtungssondeModus.AN, frequenz);
        }

        public void SetOrtungModus(OrtungssondeModus modus, short frequenz)
        {
            ModusChanged?.Invoke(modus, frequenz);
        }
    }
}
