/*
 * Lets the user draw arrows and ellipses over a photo, then writes the result back over the
 * photo's file. Arrow and Ellipse choose which DrawItemVM type a left-button press creates. While
 * the button is held, mouse moves drag that item's second point, and the drawings collect in
 * Drawings. MouseEnter captures the Grid that OkFoto later renders. OkFoto rasterises that Grid,
 * sets the bitmap to 200 DPI, saves it as JPEG over ImageSourceName, reloads it and passes the new
 * image to the calling view model. The chosen colour is saved to application settings on every
 * change.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using pelriRel;
using Caliburn.Micro;
using CamEasy.Helpers;
using CamEasy.UserControls;
using Easy.DTO;
using Utilities.Imaging;
using Utilities;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Point = System.Windows.Point;
using System.Collections.ObjectModel;
using CamEasy.ViewModels.EditFotoVM;

namespace CamEasy.ViewModels
{
    public class EditFotoViewModel : ScreenWithOverlay
    {
        #region private Fields
        /// <summary>
        /// Pointer position relative to the element that raised the last move event; a new item
        /// starts at this point.
        /// </summary>
        private Point _currentMousePosition;
        private BitmapSource _bitmapAreaCalculated;
        /// <summary>
        /// The item being dragged: non-null only between a left-button press with a tool selected
        /// and the matching release.
        /// </summary>
        private DrawItemVM _aktDrawItem = null;
        /// <summary>
        /// Type created by Activator on each press; it needs a public parameterless constructor and
        /// must derive from DrawItemVM, or the cast throws.
        /// </summary>
        private Type _aktDrawItemType;
        private Color _selectedColor;

        /// <summary>
        /// Items in creation order, so DeleteLastElement always removes the newest one.
        /// </summary>
        private ObservableCollection<DrawItemVM> _drawings = new ObservableCollection<DrawItemVM>();
        private double _renderWidth;
        private double _renderHeight;

        private string _fotoPfadNew;

        private BitmapImage _imageSource;
        private string _imageSourceName;
        private object _extViewModel;
        private SolidColorBrush _background_Arrow;
        private SolidColorBrush _background_Ellipse;
        private bool _wasCancelled;
        #endregion private Fields

        #region ctor
        public EditFotoViewModel(BitmapImage imageSource, string imageSourceName, object viewModel)
        {
            // This goes through the property, so when the value differs from the field the setter
            // also writes it back to settings and saves them.
            this.SelectedColor = CamEasy.Properties.Settings.Default.BildBearbeitungFarbe;

            // Both tool buttons start unselected; the Arrow call at the end of the constructor
            // then highlights the arrow button.
            this.Background_Ellipse = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
            this.Background_Arrow = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
            this.ExtViewModel = viewModel;
            this.ImageSource = imageSource;
            this.ImageSourceName = imageSourceName;

            // A BitmapImage is always a BitmapSource, so this is null only when imageSource itself
            // is null.
            var bitmapSource = imageSource as BitmapSource;

            // Images that fit within 720 in both dimensions keep their pixel size; anything larger
            // becomes 720x720. For example, 640x480 stays 640x480, while 800x600 or 1280x720
            // becomes 720x720, so aspect ratio is not kept.
            if (bitmapSource != null && bitmapSource.PixelWidth <= 720 && bitmapSource.PixelHeight <= 720)
            {
                this.RenderWidth = bitmapSource.PixelWidth;
                this.RenderHeight = bitmapSource.PixelHeight;
            }
            else
            {
                this.RenderWidth = 720;
                this.RenderHeight = 720;
            }

            // The arrow is the default tool, so a press works before any tool button is used.
            Arrow();
        }
        #endregion ctor

        #region public Properties
        public bool WasCancelled
        {
            get { return _wasCancelled; }
            set
            {
                if (_wasCancelled != value)
                {
                    _wasCancelled = value;
                    NotifyOfPropertyChange("WasCancelled");
                }
            }
        }
        public SolidColorBrush Background_Arrow
        {
            get { return _background_Arrow; }
            set
            {
                if (_background_Arrow == value) return;
                _background_Arrow = value;
                NotifyOfPropertyChange("Background_Arrow");
            }
        }

        public SolidColorBrush Background_Ellipse
        {
            get { return _background_Ellipse; }
            set
            {
                if (_background_Ellipse == value) return;
                _background_Ellipse = value;
                NotifyOfPropertyChange("Background_Ellipse");
            }
        }

        public object ExtViewModel
        {
            get { return _extViewModel; }
            set
            {
                if (_extViewModel != value)
                {
                    _extViewModel = value;
                    NotifyOfPropertyChange("ExtViewModel");
                }
            }
        }

        public BitmapImage ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    NotifyOfPropertyChange("ImageSource");
                }
            }
        }

        public string ImageSourceName
        {
            get { return _imageSourceName; }
            set
            {
                if (_imageSourceName != value)
                {
                    _imageSourceName = value;
                    NotifyOfPropertyChange("ImageSourceName");
                }
            }
        }

        public string FotoPfadNew
        {
            get { return _fotoPfadNew; }
            set
            {
                if (_fotoPfadNew != value)
                {
                    _fotoPfadNew = value;
                    NotifyOfPropertyChange("FotoPfadNew");
                }
            }
        }

        /// <summary>
        /// Set only by MouseEnter; it stays null until the pointer first enters the drawing grid.
        /// </summary>
        public Grid Grid { get; set; }

        /// <summary>
        /// Unlike most setters here, this one has no equality check and notifies on every
        /// assignment.
        /// </summary>
        public double RenderWidth
        {
            get { return _renderWidth; }
            set
            {
                _renderWidth = value;
                NotifyOfPropertyChange("RenderWidth");
            }
        }

        public double RenderHeight
        {
            get { return _renderHeight; }
            set
            {
                _renderHeight = value;
                NotifyOfPropertyChange("RenderHeight");
            }
        }

        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor != value)
                {
                    _selectedColor = value;
                    NotifyOfPropertyChange("SelectedColor");
                    // Every distinct colour choice is saved immediately, so the next editor opens
                    // with it.
                    Properties.Settings.Default.BildBearbeitungFarbe = SelectedColor;
                    Properties.Settings.Default.Save();
                }
            }
        }

        public ObservableCollection<DrawItemVM> Drawings
        {
            get { return _drawings; }
        }

        #endregion public Properties

        #region title
        public string Title
        {
            get
            {
                return App.GetResourceString("s2055");
            }
        }
        #endregion title

        #region BitmapAreaCalculated
        /// <summary>
        /// Set only by OkFoto, and only when a Grid was captured; it raises no change notification.
        /// </summary>
        public BitmapSource BitmapAreaCalculated
        {
            get { return _bitmapAreaCalculated; }
            private set { _bitmapAreaCalculated = value; }
        }
        #endregion BitmapAreaCalculated

        #region AutoCenter
        public bool AutoCenter
        {
            get { return true; }
        }
        #endregion AutoCenter

        public void MouseLeave(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so leaving the grid must restore
            // the arrow cursor.
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        public void MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Grid g)
                Grid = g;

            Mouse.OverrideCursor = Cursors.Cross;
        }

        #region mouse handling
        /// <summary>
        /// Both points start at the same position, so a new item has zero size until the pointer
        /// moves. Each press adds a new entry in the current colour.
        /// </summary>
        public void MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            if (_aktDrawItemType != null)
            {
                _aktDrawItem = (DrawItemVM)Activator.CreateInstance(_aktDrawItemType);
                _aktDrawItem.StrokeBrush = new SolidColorBrush(SelectedColor);
                _aktDrawItem.SetPoint1(_currentMousePosition);
                _aktDrawItem.SetPoint2(_currentMousePosition);
                _drawings.Add(_aktDrawItem);
            }
        }

        public void MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // Ends the drag only; the finished item stays in Drawings.
            _aktDrawItem = null;
        }

        public void MouseMoveRelativePosition(object obj, MouseEventArgs e)
        {
            // Events from senders that are not input elements are ignored, so the stored position
            // remains relative to the last valid element.
            if (!(obj is IInputElement sourceElement)) return;

            _currentMousePosition = e.GetPosition(sourceElement);

            if (_aktDrawItem != null)
            {
                _aktDrawItem.SetPoint2(_currentMousePosition);
            }
        }
        #endregion mouse handling

        /// <summary>
        /// Renders the Grid at the source image's pixel size, not at RenderWidth/RenderHeight. For
        /// example, a 1920x1080 photo shown at 720x720 is rendered to a 1920x1080 bitmap. If no
        /// Grid was captured, nothing is saved, and WasCancelled stays false.
        /// </summary>
        public void OkFoto()
        {
            var vis = Grid as Visual;

            if (vis != null)
            {
                var bitmapSource = this._imageSource;

                var renderedBitmap = vis.RenderBitmap2(bitmapSource.PixelWidth, bitmapSource.PixelHeight) as RenderTargetBitmap;

                var dpi = new DpiChanger();

                var targetBitmap = dpi.GetBitmapSource(renderedBitmap, 200);
                this.BitmapAreaCalculated = targetBitmap;
                Save(targetBitmap);
            }
            Close();
        }

        public void Cancel()
        {
            // Only this path sets the flag, so callers can tell a cancel from OkFoto.
            WasCancelled = true;
            Close();
        }

        public void Ellipse()
        {
            // Both brushes are reassigned each time, so exactly one tool button appears selected.
            this._aktDrawItemType = typeof(EllipseItemVM);
            this.Background_Ellipse = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            this.Background_Arrow = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
        }
        public void Arrow()
        {
            this._aktDrawItemType = typeof(ArrowItemVM);
            this.Background_Arrow = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            this.Background_Ellipse = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
        }

        public void DeleteLastElement()
        {
            // Does nothing when there are no drawings.
            if (Drawings.Count >= 1)
                Drawings.RemoveAt(Drawings.Count - 1);
        }

        public void Save(BitmapSource image)
        {
            // The frame is wrapped in a JPEG encoder, so the file holds JPEG data whatever its
            // original format was.
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            // FileMode.Truncate requires the file to exist already; it throws if the file is
            // missing and empties it before writing.
            using (var fileStream = new FileStream(this.ImageSourceName, FileMode.Truncate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                encoder.Save(fileStream);
            }
            // Reloads from disk so ImageSource shows exactly the saved JPEG, then forwards it to
            // the caller.
            this.ImageSource = this.BitmapImageFromFile(this.ImageSourceName);
            UpdateViewModel();
        }

        public BitmapImage BitmapImageFromFile(string fileName)
        {
            // Returns null for a null, empty or missing path instead of throwing.
            if (fileName == null || fileName == "" || !File.Exists(fileName))
                return null;

            var image = new BitmapImage();
            image.BeginInit();
            // File.ReadAllBytes reads the whole file and closes it, so the image is decoded from
            // memory and holds no handle on the file.
            image.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
            image.EndInit();

            return image;
        }

        public void Close()
        {
            this.TryClose();
        }

        public void UpdateViewModel()
        {
            // Matches on the type's simple name only; an ExtViewModel of any other type is left
            // unchanged. Each branch sets ImageSource and then raises the change notification
            // itself. For FreierTextViewModel, whose ImageSource is an auto-property, this call is
            // the only notification.
            var typ = this.ExtViewModel.GetType();
            if (typ.Name == nameof(BogenViewModel))
            {
                var bogenVM = this.ExtViewModel as BogenViewModel;

                bogenVM.ImageSource = this.ImageSource;
                bogenVM.NotifyOfPropertyChange("ImageSource");
            }
            if (typ.Name == nameof(RohranfangViewModel))
            {
                var rohranfangVM = this.ExtViewModel as RohranfangViewModel;
                rohranfangVM.ImageSource = this.ImageSource;
                rohranfangVM.NotifyOfPropertyChange("ImageSource");
            }
            if (typ.Name == nameof(AbzweigViewModel))
            {
                var abzweigVM = this.ExtViewModel as AbzweigViewModel;
                abzweigVM.ImageSource = this.ImageSource;
                abzweigVM.NotifyOfPropertyChange("ImageSource");
            }

            if (typ.Name == nameof(FreierTextViewModel))
            {
                var freierTextVM = this.ExtViewModel as FreierTextViewModel;
                freierTextVM.ImageSource = this.ImageSource;
                freierTextVM.NotifyOfPropertyChange("ImageSource");
            }

            if (typ.Name == nameof(SchadenskatalogViewModel))
            {
                var schadenskatalogVM = this.ExtViewModel as SchadenskatalogViewModel;
                schadenskatalogVM.ImageSource = this.ImageSource;
                schadenskatalogVM.NotifyOfPropertyChange("ImageSource");
            }

            if (typ.Name == nameof(RohrendeViewModel))
            {
                var rohrendeVM = this.ExtViewModel as RohrendeViewModel;
                rohrendeVM.ImageSource = this.ImageSource;
                rohrendeVM.NotifyOfPropertyChange("ImageSource");
            }
        }
    }
}
