/*
 * Holds the settings of a scale label on a printed report and builds its text block for a page.
 * Setting Maßstab rewrites Text as "1:" followed by the number, and the text size and colour
 * setters raise change notifications. GetNewVisual creates the block through SetBerichtVisual,
 * then places it either relative to the element's own Top or near the bottom of the page.
 */
namespace zalvoDor.Bericht.Element.Maßstab
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xml.Serialization;

    using CamEasy.Helpers;
    using CamEasy.ViewModels.BerichtVM;


    public class MaßstabDataViewModel : ElementData
    {
        public double xTextSize = 10;
        public Color xTextColour = Colors.Black;

        /// <summary>
        /// Public backing field for FestePosition; the property is XmlIgnore'd, so XML
        /// serialization stores this field instead.
        /// </summary>
        public bool xFestePosition;

        [XmlIgnore]
        public bool FestePosition
        {
            get
            {
                return this.xFestePosition;
            }

            set
            {
                this.xFestePosition = value;
            }
        }

        public const double STANDARD_FIRMENKOPFHÖHE = 165;

        public double TextSize
        {
            get
            {
                return this.xTextSize;
            }

            set
            {
                this.xTextSize = value;
                this.OnPropertyChanged("TextSize");
            }
        }

        public Color TextColour
        {
            get
            {
                return this.xTextColour;
            }

            set
            {
                this.xTextColour = value;
                this.OnPropertyChanged("TextColour");
            }
        }

        private int _maßstab = 100;

        public int Maßstab
        {
            get
            {
                return this._maßstab;
            }

            set
            {
                this._maßstab = value;
                // Example: Maßstab 250 makes Text "1:250". The default 100 does not fill Text
                // until this setter runs, so Text starts empty.
                this.Text = "1:" + this._maßstab.ToString();
                this.OnPropertyChanged("Maßstab");
            }
        }

        private string _text = string.Empty;

        public string Text
        {
            get
            {
                return this._text;
            }

            set
            {
                this._text = value;
                this.OnPropertyChanged("Text");
            }
        }

        public MaßstabDataViewModel()
        {
        }

        /// <summary>
        /// Writes the position into the inherited xTop and xLeft fields directly.
        /// </summary>
        public MaßstabDataViewModel(double top, double left)
        {
            this.xTop = top;
            this.xLeft = left;
        }

        public UIElement GetNewVisual(int aktSeite, int offsetHöhe, string fileName = "")
        {
            UIElement seitennr = this.GetNewVisual(aktSeite);
            if (this.FestePosition)
            {
                // For a fixed position, the label is offset from the element's Top by the standard
                // header height, e.g. Top 20 gives 185; the left edge is not set here.
                double höhe = this.Top + STANDARD_FIRMENKOPFHÖHE;
                Canvas.SetTop(seitennr, höhe);
            }
            else
            {
                // Otherwise the label is placed 30 above the given offset height and 30 from the
                // left, e.g. offsetHöhe 1000 gives top 970.
                int höhe = offsetHöhe - 30;
                Canvas.SetTop(seitennr, höhe);
                int linkerRand = 30;
                Canvas.SetLeft(seitennr, linkerRand);
            }

            return seitennr;
        }

        public UIElement GetNewVisual(int seite)
        {
            TextBlock t = new TextBlock();
            this.SetBerichtVisual(t, seite);
            return t;
        }
    }
}
