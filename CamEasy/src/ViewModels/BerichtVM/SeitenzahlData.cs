/*
 * Holds a page-number element for a report: its page and page count, text size, colour and
 * position. Setting Seite or Seiten rebuilds Text from both numbers and a resource string.
 * GetNewVisual creates a TextBlock for a page and places it on a Canvas, either relative to Top or
 * relative to a height offset. Clone copies the element's layout and text settings into a new
 * instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using pelriRel;
using System.Windows.Media;

namespace CamEasy.ViewModels.BerichtVM
{
    public class SeitenzahlData : ElementData, ICloneable
    {
        #region public fields
        public bool xFestePosition;
        public const double STANDARD_FIRMENKOPFHÖHE = 165.0;
        #endregion

        [XmlIgnore]
        public bool FestePosition
        {
            get { return xFestePosition; }
            set { xFestePosition = value; }
        }

        [XmlIgnore]
        public double TextSize
        {
            get { return xTextSize; }
            set
            {
                xTextSize = value;
                OnPropertyChanged("TextSize");
            }
        }

        [XmlIgnore]
        public Color TextColour
        {
            get { return xTextColour; }
            set
            {
                xTextColour = value;
                OnPropertyChanged("TextColour");
            }
        }

        /// <summary>
        /// Setting a page number above the current count also raises the count, through the field.
        /// Example: Seiten 3, Seite set to 5, gives 5 and 5. No Seiten notification is raised for
        /// that change.
        /// </summary>
        [XmlIgnore]
        public int Seite
        {
            get { return _seite; }
            set
            {
                _seite = value;
                if (value > Seiten) _seiten = value;
                UpdateText();
                OnPropertyChanged("Seite");
            }
        }

        [XmlIgnore]
        public int Seiten
        {
            get { return _seiten; }
            set
            {
                _seiten = value;
                UpdateText();
                OnPropertyChanged("Seiten");
            }
        }

        [XmlIgnore]
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        public double xTextSize = 10.0;
        public Color xTextColour = Colors.Black;
        private int _seite = 1;
        private int _seiten = 1;
        /// <summary>
        /// This text is shown until Seite or Seiten is first assigned.
        /// </summary>
        private string _text = "n/a Seiten";

        #region constructor
        public SeitenzahlData()
        {
        }

        public SeitenzahlData(double top, double left)
        {
            xTop = top;
            xLeft = left;
        }
        #endregion

        #region public methods
        /// <summary>
        /// The initializer assigns Seite before Seiten, and each of them rebuilds Text. Text is
        /// then assigned last, so the clone gets the source's exact text, including the initial one
        /// if the source never updated it.
        /// </summary>
        public object Clone()
        {
            return new SeitenzahlData(xTop, xLeft)
            {
                Background = Background,
                FestePosition = FestePosition,
                Folgeseite = Folgeseite,
                Height = Height,
                HeightFolgeSeite = HeightFolgeSeite,
                Left = Left,
                LeftFolgeSeite = LeftFolgeSeite,
                Seite = Seite,
                Seiten = Seiten,
                Text = Text,
                TextColour = TextColour,
                TextSize = TextSize,
                Top = Top,
                TopFolgeSeite = TopFolgeSeite,
                Width = Width,
                WidthFolgeSeite = WidthFolgeSeite
            };
        }
        #endregion

        #region private methods
        /// <summary>
        /// Builds the page number, the resource string s698 and the page count, separated by
        /// spaces. Example: page 2 of 5 gives "2", the resource text and "5". Assigning Text raises
        /// its notification.
        /// </summary>
        private void UpdateText()
        {
            Text = Seite + " " + pelriRel.App.GetResourceString("s698", null) + " " + Seiten;
        }
        #endregion

        #region public methods
        public UIElement GetNewVisual(int seite)
        {
            var tbSeitenzahl = new TextBlock();
            SetBerichtVisual(tbSeitenzahl, seite);
            return tbSeitenzahl;
        }

        /// <summary>
        /// With FestePosition, top is Top plus STANDARD_FIRMENKOPFHÖHE and left is not set here.
        /// Example: Top 20 gives 185.
        /// </summary>
        public UIElement GetNewVisual(int seite, int offsetHöhe, string fileName = "")
        {
            UIElement visual = GetNewVisual(seite);

            if (FestePosition)
            {
                double t = Top + STANDARD_FIRMENKOPFHÖHE;
                Canvas.SetTop(visual, t);
            }
            else
            {
                // Without FestePosition, the text is placed 30 above the given height at left 350.
                // Example: offsetHöhe 1100 gives top 1070.
                int t = offsetHöhe - 30;
                Canvas.SetTop(visual, t);
                double t1 = 350;
                Canvas.SetLeft(visual, t1);
            }
            return visual;
        }
        #endregion
    }
}
