/*
 * Holds the layout geometry of one report element, meaning a first-page position and size plus a
 * separate set for continuation pages. Every change goes both to bound views through
 * PropertyChanged and to the attached preview control through UpdateUCVisualEditMode. The public
 * x-prefixed fields hold the values that XML serialization writes. The wrapping properties are
 * marked XmlIgnore, so deserializing fills only the fields and triggers no notification or preview
 * refresh. While ucVisual is null, the setters only raise change notifications.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace CamEasy.ViewModels.BerichtVM
{
    /// <summary>
    /// Implements INotifyPropertyChanged itself, and every notifying setter raises its event
    /// through OnPropertyChanged.
    /// </summary>
    public class ElementData : INotifyPropertyChanged
    {
        //
        // Properties
        //
        [XmlIgnore]
        public double Top
        {
            get
            {
                return this.xTop;
            }
            set
            {
                // The field is assigned before notifying, so handlers and the preview refresh both
                // read the new value.
                this.xTop = value;
                this.OnPropertyChanged("Top");
                this.UpdateUCVisualEditMode();
            }
        }

        /// <summary>
        /// This property has no XmlIgnore and its backing field is private, so this property is how
        /// the flag reaches XML; it never touches the preview.
        /// </summary>
        public bool FolgeseiteAvailable
        {
            get
            {
                return this.xFolgeseiteAvailable;
            }
            set
            {
                this.xFolgeseiteAvailable = value;
                this.OnPropertyChanged("FolgeseiteAvailable");
            }
        }

        [XmlIgnore]
        public double Left
        {
            get
            {
                return this.xLeft;
            }
            set
            {
                this.xLeft = value;
                this.OnPropertyChanged("Left");
                this.UpdateUCVisualEditMode();
            }
        }

        [XmlIgnore]
        public string GroupBoxHeaderName
        {
            get
            {
                return this.xGroupBoxHeaderName;
            }
            set
            {
                this.xGroupBoxHeaderName = value;
                this.OnPropertyChanged("GroupBoxHeaderName");
                this.UpdateUCVisualEditMode();
            }
        }

        [XmlIgnore]
        public double Width
        {
            get
            {
                return this.xWidth;
            }
            set
            {
                this.xWidth = value;
                this.OnPropertyChanged("Width");
                this.UpdateUCVisualEditMode();
            }
        }

        [XmlIgnore]
        public double Height
        {
            get
            {
                return this.xHeight;
            }
            set
            {
                this.xHeight = value;
                this.OnPropertyChanged("Height");
                this.UpdateUCVisualEditMode();
            }
        }

        [XmlIgnore]
        public double WidthFolgeSeite
        {
            get
            {
                return this.xWidthFolgeSeite;
            }
            set
            {
                this.xWidthFolgeSeite = value;
                this.OnPropertyChanged("WidthFolgeSeite");
                this.UpdateUCVisualEditMode();
            }
        }

        [XmlIgnore]
        public double HeightFolgeSeite
        {
            get
            {
                return this.xHeightFolgeSeite;
            }
            set
            {
                this.xHeightFolgeSeite = value;
                this.OnPropertyChanged("HeightFolgeSeite");
                this.UpdateUCVisualEditMode();
            }
        }

        [XmlIgnore]
        public virtual Color Background
        {
            get
            {
                return this.xBackground;
            }
            set
            {
                this.xBackground = value;
                this.OnPropertyChanged("Background");
            }
        }

        private Brush _backgroundBrush;

        [XmlIgnore]
        public virtual Brush BackgroundBrush
        {
            get
            {
                return this._backgroundBrush ?? (this._backgroundBrush = null);
            }
            // Only derived classes can replace the brush, and each replacement raises
            // BackgroundBrush.
            protected set
            {
                this._backgroundBrush = value;
                this.OnPropertyChanged("BackgroundBrush");
            }
        }

        public double xTop;

        public double xLeft;

        /// <summary>
        /// PositiveInfinity means no size has been set yet, and UpdateUCVisualEditMode treats it
        /// like zero or a negative width.
        /// </summary>
        public double xWidth = double.PositiveInfinity;

        public double xHeight = double.PositiveInfinity;

        public double xTopFolgeSeite;

        public double xLeftFolgeSeite;

        /// <summary>
        /// The continuation-page size starts at 0, and no default is ever applied to it.
        /// </summary>
        public double xWidthFolgeSeite;

        public double xHeightFolgeSeite;

        public Color xBackground = Colors.Transparent;

        private bool xFolgeseiteAvailable = false;

        public double _offsetFirmenkopfHöhe = Global.Constants.FIRMENKOPF_HÖHE;

        public string xGroupBoxHeaderName = "";

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlIgnore]
        public double TopFolgeSeite
        {
            get
            {
                return this.xTopFolgeSeite;
            }
            set
            {
                this.xTopFolgeSeite = value;
                this.OnPropertyChanged("TopFolgeSeite");
                this.UpdateUCVisualEditMode();
            }
        }

        [XmlIgnore]
        public double LeftFolgeSeite
        {
            get
            {
                return this.xLeftFolgeSeite;
            }
            set
            {
                this.xLeftFolgeSeite = value;
                this.OnPropertyChanged("LeftFolgeSeite");
                this.UpdateUCVisualEditMode();
            }
        }

        [XmlIgnore]
        public bool Folgeseite
        {
            get
            {
                return this.folgeseite;
            }
            set
            {
                // Assigning the current value returns at once and skips a layout refresh; this
                // setter never raises PropertyChanged.
                if (this.folgeseite == value)
                {
                    return;
                }
                this.folgeseite = value;
                this.UpdateUCVisualEditMode();
            }
        }

        protected void OnPropertyChanged(string strPropertyName)
        {
            // When no handler is attached, nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }

        protected void SetBerichtVisual(UIElement ucElement, int seite)
        {
            // Places the element at its first-page Top and Left on its parent Canvas.
            Canvas.SetTop(ucElement, this.Top);
            Canvas.SetLeft(ucElement, this.Left);
        }

        protected void UpdateUCVisualEditMode()
        {
            // Without a preview control there is nothing to size or place, so property changes
            // before it exists only notify.
            if (this.ucVisual == null)
            {
                return;
            }
            // Every refresh leaves the preview control fully opaque.
            this.ucVisual.Opacity = 1.0;

            // For LinieData, only finite positive sizes are copied, and otherwise the control
            // keeps its current size and no default is written back.
            if (this is LinieData)
            {
                if (!double.IsPositiveInfinity(this.Width) && this.Width > 0)
                {
                    this.ucVisual.Width = this.Width;
                }
                if (!double.IsPositiveInfinity(this.Height) && this.Height > 0)
                {
                    this.ucVisual.Height = this.Height;
                }
            }
            else
            {
                if (!double.IsPositiveInfinity(this.Width) && this.Width > 0)
                {
                    this.ucVisual.Width = this.Width;
                }
                else
                {
                    // Assigning Width re-enters this method once. For example, with Width still
                    // PositiveInfinity the control and Width become 100, the nested call now sees
                    // 100 > 0 and only copies it, and the outer call continues.
                    this.ucVisual.Width = 100;
                    this.Width = 100;
                }
                if (!double.IsPositiveInfinity(this.Height) && this.Height > 0)
                {
                    this.ucVisual.Height = this.Height;
                }
                else
                {
                    // Same defaulting as width, with 20. If the nested call from setting Width
                    // already set Height to 20, this branch is skipped and 20 is copied above.
                    this.ucVisual.Height = 20;
                    this.Height = 20;
                }
            }

            // Positioning uses the continuation-page Top and Left while Folgeseite is set, else the first-page values.
            Canvas.SetTop(this.ucVisual, this.folgeseite ? this.TopFolgeSeite : this.Top);
            Canvas.SetLeft(this.ucVisual, this.folgeseite ? this.LeftFolgeSeite : this.Left);
        }

        [XmlIgnore]
        protected bool folgeseite;

        /// <summary>
        /// Preview control for editing, which UpdateUCVisualEditMode sizes and places; while it is
        /// null that method does nothing.
        /// </summary>
        [XmlIgnore]
        protected UserControl ucVisual = null;

        [XmlIgnore]
        protected UserControl ucEdit = null;

        [XmlIgnore]
        protected bool isSelected = false;
    }
}
