/*
 * Describes a line element in a report, given by start and end coordinates, thickness and colour.
 * The public fields hold the persisted state, and XmlIgnore properties wrap them with change
 * notifications. Setting Y1 also sets Y2, and the visual is repositioned from Top and Left each
 * time it is read.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using pelriRel;
using System.Windows.Media;

namespace CamEasy.ViewModels.BerichtVM
{
    public class LinieData : ElementData, INotifyPropertyChanged
    {
        #region public fields
        public double xX1;
        public double xY1;
        public double xX2;
        public double xY2;
        private Brush _brush;
        public bool xFestePosition;
        #endregion

        [XmlIgnore]
        public bool FestePosition
        {
            get { return xFestePosition; }
            set { xFestePosition = value; }
        }

        [XmlIgnore]
        public double X1
        {
            get { return xX1; }
            set
            {
                xX1 = value;
                OnPropertyChanged("X1");
            }
        }

        /// <summary>
        /// Setting Y1 also sets Y2 to the same value, which makes the line horizontal. To get a
        /// sloped line, assign Y2 after Y1.
        /// </summary>
        [XmlIgnore]
        public double Y1
        {
            get { return xY1; }
            set
            {
                xY1 = value;
                Y2 = value;
                OnPropertyChanged("Y1");
            }
        }

        [XmlIgnore]
        public double X2
        {
            get { return xX2; }
            set
            {
                xX2 = value;
                OnPropertyChanged("X2");
            }
        }

        [XmlIgnore]
        public double Y2
        {
            get { return xY2; }
            set
            {
                xY2 = value;
                OnPropertyChanged("Y2");
            }
        }

        [XmlIgnore]
        public double Thickness
        {
            get { return xThickness; }
            set
            {
                xThickness = value;
                OnPropertyChanged("Thickness");
            }
        }

        /// <summary>
        /// Clears the stored brush, which raises the Brush notification, before announcing the
        /// colour change.
        /// </summary>
        [XmlIgnore]
        public Color Color
        {
            get { return xColor; }
            set
            {
                xColor = value;
                Brush = null;
                OnPropertyChanged("Color");
            }
        }

        [XmlIgnore]
        public Brush Brush
        {
            get { return _brush ?? (_brush = null); }
            set
            {
                _brush = value;
                OnPropertyChanged("Brush");
            }
        }

        public double xThickness = 1.0;
        public Color xColor = Colors.Black;

        #region constructor
        public LinieData()
        {
        }

        /// <summary>
        /// The start point goes into Left and Top, not X1 and Y1, so those two keep their default
        /// of 0.
        /// </summary>
        public LinieData(double x1, double y1, double x2, double y2)
        {
            Left = x1;
            Top = y1;
            X2 = x2;
            Y2 = y2;
        }
        #endregion

        [XmlIgnore]
        public UIElement Visual
        {
            // Every read moves an existing visual to the current Top and Left on its Canvas. If
            // there is no visual, null is returned.
            get
            {
                if (ucVisual != null)
                {
                    Canvas.SetTop(ucVisual, Top);
                    Canvas.SetLeft(ucVisual, Left);
                }
                return ucVisual;
            }
        }

        [XmlIgnore]
        public UIElement VisualEdit
        {
            get { return ucEdit ?? (ucEdit = null); }
        }
    }
}
