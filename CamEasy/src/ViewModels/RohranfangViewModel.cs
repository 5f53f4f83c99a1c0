/*
 * Collects the start data of a pipe section: position, flow direction, downpipe flag and an
 * optional photo. RohranfangOk hands them to the owner through RohranfangStationierungChanged, and
 * RohranfangAbbruch raises AbbruchRohranfang instead. Flow direction and downpipe are each set by
 * a pair of methods that set the flag and move the selected brush between two buttons. The
 * position is typed on a numeric keypad overlay, and its result is read back when the overlay
 * deactivates. A photo is written to a folder made from the local root and the constructor's
 * storage path, then loaded into memory for display and editing.
 */
using pelriRel;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CamEasy.ViewModels
{
    public class RohranfangViewModel : Caliburn.Micro.Screen, IDisposable
    {
        /// <summary>
        /// Raised only by RohranfangOk, with the position, the photo file (null when no image is
        /// shown), the flow direction flag and the downpipe flag, in that order.
        /// </summary>
        public event Action<decimal, FileInfo , bool, bool> RohranfangStationierungChanged;
        public event Action AbbruchRohranfang;

        #region Properties

        /// <summary>
        /// Relative folder from the constructor; FotoAufnehmen combines it with
        /// Global.Paths.LOCAL_ROOT.
        /// </summary>
        private string _speicherPfad;
        private BitmapSource _bitmapSource;
        private bool _isInFließrichtung;
        private bool _isFallrohr;
        /// <summary>
        /// Non-null only while the keypad overlay is open, which is how StationierungBox knows
        /// whether a keypad is already showing.
        /// </summary>
        private NumTastaturViewModel _numTastaturViewModel;
        /// <summary>
        /// All four brushes start with the same default resource brush; the constructor and the
        /// selection methods then give one button of each pair the selected brush.
        /// </summary>
        private SolidColorBrush _inFließrichtungColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Renveno"];
        private SolidColorBrush _gegenFließrichtungColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Renveno"];
        private SolidColorBrush _fallrohrColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Renveno"];
        private SolidColorBrush _keinFallrohrColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Renveno"];
        private decimal _stationierung;

        public decimal Stationierung
        {
            get => _stationierung;
            set
            {
                if (Equals(_stationierung, value)) { return; }
                _stationierung = value;
                NotifyOfPropertyChange(() => Stationierung);
            }
        }

        public SolidColorBrush InFließrichtungColor
        {
            get => _inFließrichtungColor;
            set
            {
                if (Equals(_inFließrichtungColor, value)) { return; }
                _inFließrichtungColor = value;
                NotifyOfPropertyChange(() => InFließrichtungColor);
            }
        }
        public SolidColorBrush GegenFließrichtungColor
        {
            get => _gegenFließrichtungColor;
            set
            {
                if (Equals(_gegenFließrichtungColor, value)) { return; }
                _gegenFließrichtungColor = value;
                NotifyOfPropertyChange(() => GegenFließrichtungColor);
            }
        }
        public SolidColorBrush FallrohrColor
        {
            get => _fallrohrColor;
            set
            {
                if (Equals(_fallrohrColor, value)) { return; }
                _fallrohrColor = value;
                NotifyOfPropertyChange(() => FallrohrColor);
            }
        }
        public SolidColorBrush KeinFallrohrColor
        {
            get => _keinFallrohrColor;
            set
            {
                if (Equals(_keinFallrohrColor, value)) { return; }
                _keinFallrohrColor = value;
                NotifyOfPropertyChange(() => KeinFallrohrColor);
            }
        }

        public bool IsInFließrichtung
        {
            get => _isInFließrichtung;
            set
            {
                if (Equals(_isInFließrichtung, value)) { return; }
                _isInFließrichtung = value;
                NotifyOfPropertyChange(() => IsInFließrichtung);
            }
        }
        public bool IsFallrohr
        {
            get => _isFallrohr;
            set
            {
                if (Equals(_isFallrohr, value)) { return; }
                _isFallrohr = value;
                NotifyOfPropertyChange(() => IsFallrohr);
            }
        }

        public BitmapSource BitmapSource
        {
            get => _bitmapSource;
            set
            {
                if (Equals(_bitmapSource, value)) { return; }
                _bitmapSource = value;
                NotifyOfPropertyChange(() => BitmapSource);
            }
        }
        /// <summary>
        /// ImageSource and ImageSourceName do not raise change notification themselves, so code
        /// that changes ImageSource raises it by name afterwards.
        /// </summary>
        public BitmapImage ImageSource { get; set; }
        public FileInfo ImageSourceName { get; set; }
        #endregion
        #region Ctor

        /// <summary>
        /// A null direction leaves both direction buttons on the default brush and
        /// IsInFließrichtung false. The downpipe pair always starts on "no downpipe".
        /// </summary>
        public RohranfangViewModel(string speicherPfad, bool? isInFließrichtung)
        {
            switch (isInFließrichtung)
            {
                case true:
                    InFließrichtung();
                    break;
                case false:
                    GegenFließrichtung();
                    break;
            }
            KeinFallrohr();
            _speicherPfad = speicherPfad;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Stationierungs Button geklickt.
        /// </summary>
        /// <param name="sp"></param>
        /// <param name="mbea"></param>
        public void StationierungBox(System.Windows.Controls.StackPanel sp, MouseButtonEventArgs mbea)
        {
            // Repeated clicks while a keypad is open do nothing, because the field is cleared only
            // in the deactivation handler.
            if (_numTastaturViewModel == null)
            {
                _numTastaturViewModel = new NumTastaturViewModel(pelriRel.App.GetResourceString("s1091"), 1, 0.0M); // Stationierung eingeben
                _numTastaturViewModel.Deactivated += _numTastaturViewModel_Deactivated;
                Global.Overlay.ShowGlobalOverlay(_numTastaturViewModel);
            }
        }

        /// <summary>
        /// Deaktivieren der Num TastaturVM.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _numTastaturViewModel_Deactivated(object sender, Caliburn.Micro.DeactivationEventArgs e)
        {
            // The position changes only for a confirmed dialog with a value; cancelling or an
            // empty result keeps the previous position.
            if (_numTastaturViewModel.DialogResult)
            {
                if (_numTastaturViewModel.Result != null)
                {
                    Stationierung = (decimal)_numTastaturViewModel.Result;
                }
            }
            // Detaching and clearing releases this keypad instance and lets the next click open a
            // new one.
            _numTastaturViewModel.Deactivated -= _numTastaturViewModel_Deactivated;
            _numTastaturViewModel = null;
        }


        /// <summary>
        /// Each method keeps its flag and brushes in step: the chosen button gets the selected
        /// brush and its partner gets the default brush.
        /// </summary>
        public void InFließrichtung()
        {
            IsInFließrichtung = true;
            InFließrichtungColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Selected"];
            GegenFließrichtungColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Renveno"];
        }
        public void GegenFließrichtung()
        {
            IsInFließrichtung = false;
            InFließrichtungColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Renveno"];
            GegenFließrichtungColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Selected"];
        }
        public void Fallrohr()
        {
            IsFallrohr = true;
            FallrohrColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Selected"];
            KeinFallrohrColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Renveno"];
        }
        public void KeinFallrohr()
        {
            IsFallrohr = false;
            FallrohrColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Renveno"];
            KeinFallrohrColor = (SolidColorBrush)System.Windows.Application.Current.Resources["Brush_Selected"];
        }

        /// <summary>
        /// Slot speichert die Sachen in der Messung und schließt den Rohranfang.
        /// </summary>
        public void RohranfangOk()
        {
            // The file is passed on only while an image is shown. After FotoLoeschen the event
            // gets null, even though ImageSourceName still names the earlier file.
            FileInfo fotoPath = null;
            if (ImageSource != null)
            {
                fotoPath = ImageSourceName;
            }
            // The OSD receives the position before any listener is notified.
            Global.OSD.SetStationierung(Stationierung);
            RohranfangStationierungChanged?.Invoke(Stationierung, fotoPath, IsInFließrichtung, IsFallrohr);
        }

        /// <summary>
        /// Foto wird aufgenommen.
        /// </summary>
        public void FotoAufnehmen()
        {
            // CreateImage returns the full path of the image file it wrote into the combined
            // folder, and that path feeds both the FileInfo and the displayed bitmap.
            string filePathName = CamEasy.Helpers.ImageHelper.CreateImage(Path.Combine(Global.Paths.LOCAL_ROOT, _speicherPfad));
            ImageSourceName = new FileInfo(filePathName);
            ImageSource = BitmapImageFromFile(filePathName);
            NotifyOfPropertyChange("ImageSource");
        }

        /// <summary>
        /// Foto wird gelöscht.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="mbea"></param>
        public void FotoLoeschen(System.Windows.Controls.Grid g, System.Windows.Input.MouseButtonEventArgs mbea)
        {
            // Only the displayed image is cleared; ImageSourceName and the file on disk stay as
            // they are.
            ImageSource = null;
            NotifyOfPropertyChange("ImageSource");
        }

        /// <summary>
        /// Foto wir bearbeitet.
        /// </summary>
        /// <param name="g"></param>
        /// <param name="mbea"></param>
        /// <returns></returns>
        public async Task FotoBearbeitenAsync(System.Windows.Controls.Grid g, System.Windows.Input.MouseButtonEventArgs mbea)
        {
            // A photo must have been taken first, because ImageSourceName is dereferenced here.
            // The editor receives the current image, its full path and this view model.
            EditFotoViewModel editFotoViewModel = new EditFotoViewModel(ImageSource, ImageSourceName.FullName, this); // Fotos Bearbeiten
            NotifyOfPropertyChange("fotoBearbeiten");
            await Global.Overlay.ShowGlobalOverlay(editFotoViewModel);
        }

        /// <summary>
        /// Wandlung des Pfades in BitmapImage.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public BitmapImage BitmapImageFromFile(string fileName)
        {
            // Null, empty or missing paths return null instead of throwing.
            if (fileName == null || fileName == "" || !System.IO.File.Exists(fileName)) { return null; }
            var image = new BitmapImage();
            image.BeginInit();
            // The file is read completely into memory, so the bitmap holds no handle on the file
            // and the file can be edited or replaced afterwards.
            image.StreamSource = new MemoryStream(System.IO.File.ReadAllBytes(fileName));
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Rohranfang wird abgebrochen.
        /// </summary>
        public void RohranfangAbbruch()
        {
            AbbruchRohranfang?.Invoke();
        }

        /// <summary>
        /// Screen wird geschlossen.
        /// </summary>
        public void Dispose()
        {
            // Disposing only closes the screen; event subscribers stay attached.
            TryClose();
        }

        #endregion
    }
}
