namespace PeripherieBus.Contract
{
    /// <summary>
    /// K70 Plus (19796, 2022er Ausführung 26690): immer mit Weißabgleich; bei der 2022er oder bei
    /// 1803 mit P2 = -1 wird die Lichtanzeige ausgeblendet.
    /// </summary>
    public class KameraRenvenoK70Plus : KameraRenvenoK70
    {
        private bool _disableLichtAnzeige;

        public KameraRenvenoK70Plus(IPeripherie peripherie) : base(peripherie)
        {
        }

        public bool DisableLichtAnzeige
        {
            get { return _disableLichtAnzeige; }
            set
            {
                if (_disableLichtAnzeige != value)
                {
                    _disableLichtAnzeige = value;
                    OnPropertyChanged(nameof(DisableLichtAnzeige));
                }
            }
        }
    }
}
