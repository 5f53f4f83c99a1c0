/*
 * Holds the text overlay settings: whether date, time, position and diameter are shown, whether
 * the text sits at the bottom, and the diameter text with its display duration. The values are
 * plain properties without change notification.
 */
namespace PeripherieBus.Contract
{
    public class ExterneTexteinblendung : IExterneTexteinblendung
    {
        private bool _externeTexteinblendungShowDatum;

        public bool ExterneTexteinblendungShowDatum
        {
            get { return _externeTexteinblendungShowDatum; }
            set { _externeTexteinblendungShowDatum = value; }
        }
        public bool ExterneTexteinblendungShowUhrzeit { get; set; }
        public bool ExterneTexteinblendungShowStationierung { get; set; }
        public bool ExterneTexteinblendungTextUnten { get; set; } = false;
        public bool ExterneTexteinblendungShowDiameter { get; set; }
        public string ExterneTexteinblendungDiameterText { get; set; }
        public int ExterneTexteinblendungDiameterAnzeigedauer { get; set; }
    }
}
