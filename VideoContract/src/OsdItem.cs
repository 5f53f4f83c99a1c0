/*
 * Holds an on-screen item's position, visibility and language key in public fields that
 * XmlSerializer writes, while the matching properties are marked XmlIgnore and wrap those fields
 * with change notification. Each setter stores the value, raises its specific event where one
 * applies, then raises PropertyChanged, even when the value is unchanged. Width and height live
 * only in private fields, so they are not saved.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace VideoContract
{
    #region Delegates
    public delegate void EventOsdSichtbarkeitChanged(OsdSichtbarkeit sichtbarkeit);
    public delegate void EventOsdPositionChanged(double posX, double posY);
    #endregion
    public class OsdItem : INotifyPropertyChanged
    {
        #region Field
        public double xPositionX;
        public double xPositionY;
        /// <summary>
        /// Stored as an int and cast to OsdSichtbarkeit on read, so any integer, including one with
        /// no named member, passes through unchecked.
        /// </summary>
        public int xOsdSichtbarkeit;
        public string xSprachSchlüssel;
        private double xHöhe;
        private double xBreite;
        #endregion
        #region Eigenschaften

        [XmlIgnore]
        public string SprachSchlüssel
        {
            get => xSprachSchlüssel;
            set
            {
                xSprachSchlüssel = value;
                this.OnPropertyChanged("SprachSchlüssel");
            }
        }
        [XmlIgnore]
        public double PositionX
        {
            get => xPositionX;
            set
            {
                xPositionX = value;
                // Sends the new X together with the current Y, so a listener always gets a full
                // coordinate pair; setting X and then Y raises two events.
                OsdPositionChanged?.Invoke(value, this.PositionY);

                this.OnPropertyChanged("PositionX");
            }
        }

        [XmlIgnore]
        public double PositionY
        {
            get => xPositionY;
            set
            {
                xPositionY = value;

                OsdPositionChanged?.Invoke(this.PositionX, value);
                this.OnPropertyChanged("PositionY");
            }
        }

        [XmlIgnore]
        public OsdSichtbarkeit OsdSichtbarkeit
        {
            get => (OsdSichtbarkeit)xOsdSichtbarkeit;
            set
            {
                xOsdSichtbarkeit = (int)value;
                OsdSichtbarkeitChanged?.Invoke(value);
                this.OnPropertyChanged("OsdSichtbarkeit");
            }
        }
        [XmlIgnore]
        public double Höhe { get => xHöhe; set => xHöhe = value; }
        [XmlIgnore]
        public double Breite { get => xBreite; set => xBreite = value; }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventOsdSichtbarkeitChanged OsdSichtbarkeitChanged;
        public event EventOsdPositionChanged OsdPositionChanged;

        #region Konstruktor
        /// <summary>
        /// Needed by XmlSerializer, which creates the item and then fills in the public fields.
        /// </summary>
        public OsdItem()
        {
        }
        /// <summary>
        /// Writes the fields directly, so no event fires during construction.
        /// </summary>
        public OsdItem(double positionX, double positionY, OsdSichtbarkeit osdSichtbarkeit, string sprachSchlüssel)
        {
            this.xPositionX = positionX;
            this.xPositionY = positionY;
            this.xOsdSichtbarkeit = (int)osdSichtbarkeit;
            this.xSprachSchlüssel = sprachSchlüssel;
        }
        #endregion
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
