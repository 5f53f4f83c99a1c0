/*
 * Defines an OSD item for images. It adds a scale factor to the position, visibility and language
 * key that it inherits from OsdItem.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VideoContract
{
    /// <summary>
    /// ein OSD-Item (hier für Bilder)
    /// </summary>
    public class OsdItemImage : OsdItem
    {
        /// <summary>
        /// Scale is left out of XML, so the public field xScale, which defaults to 0.5, is the
        /// member that gets serialized.
        /// </summary>
        [XmlIgnore]
        public double Scale
        {
            get { return xScale; }
            // Every assignment raises ScaleChanged first and then PropertyChanged, even when the
            // value has not changed.
            set
            {
                xScale = value;
                if (ScaleChanged != null)
                {
                    ScaleChanged(value);
                }
                OnPropertyChanged("Scale");
            }
        }

        public double xScale = 0.5;

        public OsdItemImage() { }
        /// <summary>
        /// This constructor writes the x-prefixed members directly instead of Scale, so
        /// ScaleChanged is not raised during construction.
        /// </summary>
        public OsdItemImage(double scale, double positionX, double positionY, OsdSichtbarkeit osdSichtbarkeit, string sprachSchlüssel)
        {
            xPositionX = positionX;
            xPositionY = positionY;
            xOsdSichtbarkeit = (int)osdSichtbarkeit;
            xScale = scale;
            xSprachSchlüssel = sprachSchlüssel;
        }

        public event System.Action<double> ScaleChanged;
    }
}
