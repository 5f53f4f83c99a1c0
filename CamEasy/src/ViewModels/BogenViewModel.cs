/*
 * Lets the user choose a bend angle from a fixed list, by radio button or by stepping up and down.
 * It also takes a clock position from the embedded VonPunktBisPunktViewModel and an optional
 * photo. The photo is saved into the inspection's storage folder and can be removed or opened in
 * the photo editor overlay. BogenOk reports angle, clock position and photo file through
 * BogenWinkelChanged, while BogenAbbruch raises AbbruchBogen instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CamEasy.Helpers;
using CamEasy.ViewModels.EditFotoVM;
using Caliburn.Micro;
using Action = System.Action;
using System.Threading.Tasks;

namespace CamEasy.ViewModels
{
    public class BogenViewModel : Screen, IDisposable
    {
        /// <summary>
        /// Ordered from smallest to largest angle; w1 and w2 step through this order, so Winkel
        /// must match one of these texts exactly.
        /// </summary>
        private readonly List<string> _winkelListe = new List<string> { "7.5°", "15°", "30°", "45°", "67°", "90°" };
        private string _speicherPfad;
        public event Action<string, int, FileInfo> BogenWinkelChanged;
        public event Action AbbruchBogen;

        /// <summary>
        /// Last clock position reported by VonPunktBisPunktViewModel; it stays 0 until the first
        /// report.
        /// </summary>
        private int _uhrzeitDown = 0;
        private BitmapSource _bitmapSource;

        public List<string> WinkelListe => _winkelListe;

        private string _winkel;
        public string Winkel
        {
            get
            {
                return _winkel;
            }
            set
            {
                if (_winkel != value)
                {
                    _winkel = value;
                    NotifyOfPropertyChange(nameof(Winkel));
                }
            }
        }

        public BitmapSource BitmapSource
        {
            get { return _bitmapSource; }
            set
            {
                if (Equals(_bitmapSource, value))
                {
                    return;
                }

                _bitmapSource = value;
                NotifyOfPropertyChange(() => BitmapSource);
            }
        }


        public BitmapImage ImageSource { get; set; }
        public FileInfo ImageSourceName { get; set; }

        public VonPunktBisPunktViewModel VonPunktBisPunktViewModel { get; internal set; }

        public BogenViewModel(string speicherPfad)
        {
            VonPunktBisPunktViewModel = new VonPunktBisPunktViewModel();
            VonPunktBisPunktViewModel.UhrzeitChanged -= VonPunktBisPunktViewModel_UhrzeitChanged;
            VonPunktBisPunktViewModel.UhrzeitChanged += VonPunktBisPunktViewModel_UhrzeitChanged;
            NotifyOfPropertyChange(nameof(VonPunktBisPunktViewModel));

            ListenInitialisieren();
            _speicherPfad = speicherPfad;
        }

        private void VonPunktBisPunktViewModel_UhrzeitChanged(int uhrzeit)
        {
            _uhrzeitDown = uhrzeit;
        }

        /// <summary>
        /// FotoLoeschen clears only ImageSource and keeps ImageSourceName, so the file is passed
        /// only while an image is still shown; otherwise the third argument is null.
        /// </summary>
        public void BogenOk()
        {
            FileInfo imageSourceFileInfo = null;
            if (ImageSource != null)
                imageSourceFileInfo = ImageSourceName;
            BogenWinkelChanged?.Invoke(Winkel, _uhrzeitDown, imageSourceFileInfo);
        }

        public void FotoAufnehmen()
        {
            // The new photo's path is what ImageHelper.CreateImage returns for the folder built
            // from LOCAL_ROOT and the storage path; it is kept for BogenOk and the editor.
            var newImage = ImageHelper.CreateImage(System.IO.Path.Combine(Global.Paths.LOCAL_ROOT, _speicherPfad));
            ImageSourceName = new FileInfo(newImage);
            ImageSource = BitmapImageFromFile(newImage);
            NotifyOfPropertyChange(nameof(ImageSource));
        }

        public void FotoLoeschen(Grid g, MouseButtonEventArgs mbea)
        {
            ImageSource = null;
            NotifyOfPropertyChange(nameof(ImageSource));
        }

        public async Task FotoBearbeitenAsync(Grid g, MouseButtonEventArgs mbea)
        {
            var editFotoVM = new EditFotoViewModel(ImageSource, ImageSourceName.FullName, this);
            NotifyOfPropertyChange("fotoBearbeiten");
            await Global.Overlay.ShowGlobalOverlay(editFotoVM, false, true);
        }

        /// <summary>
        /// Returns null for a null, empty or missing name. The bytes are read completely first, so
        /// the image decodes from memory and the file is closed once ReadAllBytes returns.
        /// </summary>
        public BitmapImage BitmapImageFromFile(string fileName)
        {
            if (fileName == null || fileName == "" || !File.Exists(fileName))
            {
                return null;
            }
            var result = new BitmapImage();
            result.BeginInit();
            result.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
            result.EndInit();
            return result;
        }

        public void BogenAbbruch()
        {
            AbbruchBogen?.Invoke();
        }

        public void Dispose()
        {
            VonPunktBisPunktViewModel = null;
        }

        /// <summary>
        /// Takes the angle from the clicked radio button's content text, which must equal an entry
        /// of WinkelListe for w1 and w2 to step from it.
        /// </summary>
        public void WinkelDown(RadioButton rb, MouseButtonEventArgs mbea)
        {
            if (rb != null)
            {
                Winkel = rb.Content.ToString();
            }
        }

        public void ListenInitialisieren()
        {
            Winkel = "45°";
        }

        /// <summary>
        /// Steps to the next smaller angle, e.g. 45° to 30°; at 7.5°, or when Winkel is not in the
        /// list and FindIndex gives −1, nothing changes.
        /// </summary>
        public void w1()
        {
            var index = WinkelListe.FindIndex(x => x == Winkel);
            if (index >= 1)
            {
                Winkel = WinkelListe[index - 1];
            }
        }

        /// <summary>
        /// Steps to the next larger angle, e.g. 45° to 67°; at 90° or when Winkel is not found,
        /// nothing changes.
        /// </summary>
        public void w2()
        {
            var index = WinkelListe.FindIndex(x => x == Winkel);
            if (index >= 0 && WinkelListe.Count > (index + 1))
            {
                Winkel = WinkelListe[index + 1];
            }
        }
    }
}
