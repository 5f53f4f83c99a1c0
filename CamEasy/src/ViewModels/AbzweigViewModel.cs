/*
 * Holds the state of a branch-entry dialog: a selected angle, a selected diameter, a clock
 * position and an optional photo. The angle and diameter can be set from radio buttons or stepped
 * through their ordered lists. The clock position is not set here; it is cached from the
 * UhrzeitChanged event of the embedded VonPunktBisPunktViewModel. A photo is written under the
 * storage path given to the constructor and loaded into memory for display. AbzweigOk sends all
 * four values out through AbzweigDurchmesserChanged, and AbzweigAbbruch raises AbbruchAbzweig
 * without sending any values.
 */
using pelriRel;
using CamEasy.AbzweigBogenUhr;
using CamEasy.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace CamEasy.ViewModels
{
    public class AbzweigViewModel : Caliburn.Micro.Screen, IDisposable
    {
        /// <summary>
        /// Folder below Global.Paths.LOCAL_ROOT where FotoAufnehmen creates its image; it is set
        /// once in the constructor.
        /// </summary>
        private string _speicherPfad;
        /// <summary>
        /// Last clock position reported by VonPunktBisPunktViewModel; it stays 0 until that event
        /// first fires and is passed on unchanged by AbzweigOk.
        /// </summary>
        private int _uhrzeit;

        /// <summary>
        /// The order of this list defines the stepping order of w1 and w2, so a new angle must be
        /// placed at its sorted position.
        /// </summary>
        private readonly List<string> _winkelListe = new List<string> { "7.5°", "15°", "30°", "45°", "67°", "90°" };
        public List<string> WinkelListe
        {
            get
            {
                return _winkelListe;
            }
        }

        private string _winkel = "45°";
        public string Winkel
        {
            get { return _winkel; }
            set
            {
                if (_winkel != value)
                {
                    _winkel = value;
                    NotifyOfPropertyChange(() => Winkel);
                }
            }
        }

        public FileInfo ImageSourceName { get; set; } = null;


        public WinkelUhrVM WinkelUhrVM { get; set; }

        public BitmapImage ImageSource { get; internal set; }

        public VonPunktBisPunktViewModel VonPunktBisPunktViewModel { get; internal set; }

        /// <summary>
        /// The constructor replaces this starting list through ListenInitialisieren, so its empty
        /// first entry is never offered after construction; d1 and d2 never step onto empty entries
        /// anyway.
        /// </summary>
        private List<string> _durchmesserListe = new List<string> { "", "40mm", "50mm", "60mm", "100mm", "110mm", "125mm", "150mm", "200mm", "250mm", "300mm", "350mm", "400mm" };
        public List<string> DurchmesserListe
        {
            get
            {
                return _durchmesserListe;
            }
        }

        private string _durchmesser = "100mm";
        public string Durchmesser
        {
            get { return _durchmesser; }
            set
            {
                if (_durchmesser != value)
                {
                    _durchmesser = value;
                    NotifyOfPropertyChange(() => Durchmesser);
                }
            }
        }

        /// <summary>
        /// Arguments are angle, diameter, clock position and the photo file, which is null when no
        /// photo is held.
        /// </summary>
        public event Action<string, string, int, FileInfo> AbzweigDurchmesserChanged;


        /// <summary>
        /// The clock handler is attached first so no clock change from the child model is missed;
        /// ListenInitialisieren then picks the diameter list for the configured language and resets
        /// the angle and diameter to their defaults.
        /// </summary>
        public AbzweigViewModel(string speicherPfad)
        {
            VonPunktBisPunktViewModel = new VonPunktBisPunktViewModel();
            VonPunktBisPunktViewModel.UhrzeitChanged += VonPunktBisPunktViewModel_UhrzeitChanged;

            NotifyOfPropertyChange(() => VonPunktBisPunktViewModel);

            ListenInitialisieren();

            _speicherPfad = speicherPfad;
        }

        private void VonPunktBisPunktViewModel_UhrzeitChanged(int uhrzeit)
        {
            _uhrzeit = uhrzeit;
        }

        /// <summary>
        /// ImageSourceName is null if no photo was taken or the photo was removed with
        /// FotoLoeschen, and the event passes that null on.
        /// </summary>
        public void AbzweigOk()
        {
            FileInfo fileInfo = null;

            fileInfo = ImageSourceName;

            AbzweigDurchmesserChanged?.Invoke(Winkel, Durchmesser, _uhrzeit, fileInfo);
        }

        /// <summary>
        /// The helper returns the path of the new file; the image is read back from that file so
        /// the view shows exactly what was stored.
        /// </summary>
        public void FotoAufnehmen()
        {
            string imageFile = ImageHelper.CreateImage(Path.Combine(Global.Paths.LOCAL_ROOT, _speicherPfad));

            ImageSourceName = new FileInfo(imageFile);

            ImageSource = BitmapImageFromFile(imageFile);

            NotifyOfPropertyChange(() => ImageSource);
        }

        /// <summary>
        /// Requires a photo from FotoAufnehmen, because ImageSourceName.FullName is read here; the
        /// editor also receives this model as a reference back to it.
        /// </summary>
        public async Task FotoBearbeitenAsync(Grid g, MouseButtonEventArgs mbea)
        {
            var fotoEditVM = new EditFotoViewModel(ImageSource, ImageSourceName.FullName, this);

            NotifyOfPropertyChange("fotoBearbeiten");

            await Global.Overlay.ShowGlobalOverlay<EditFotoViewModel>(fotoEditVM, false, true);
        }

        /// <summary>
        /// Only the in-memory references are dropped, so the image file itself stays on disk.
        /// </summary>
        public void FotoLoeschen(Grid g, MouseButtonEventArgs mbea)
        {
            ImageSource = null;
            ImageSourceName = null;
            NotifyOfPropertyChange(() => ImageSource);
        }

        /// <summary>
        /// Null, empty or missing paths yield null. The bytes are read completely before decoding,
        /// so File.ReadAllBytes has already closed the file and the image keeps no handle on it.
        /// </summary>
        public BitmapImage BitmapImageFromFile(string fileName)
        {
            if (fileName == null ||
                fileName == "" ||
                !File.Exists(fileName)) return null;

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
            bi.EndInit();

            return bi;
        }

        public event Action AbbruchAbzweig;

        public void AbzweigAbbruch()
        {
            AbbruchAbzweig?.Invoke();
        }

        public void Dispose()
        {
            WinkelUhrVM = null;
        }

        public void WinkelDown(RadioButton rb, MouseButtonEventArgs mbea)
        {
            if (rb != null)
            {
                Winkel = rb.Content.ToString();
            }
        }

        public void DurchmesserDown(RadioButton rb, MouseButtonEventArgs mbea)
        {
            if (rb != null)
            {
                // The radio button shows only the number, so "110" becomes "110mm" to match the
                // entries of DurchmesserListe.
                Durchmesser = rb.Content.ToString() + "mm";
            }
        }

        /// <summary>
        /// Steps one entry back, for example from "45°" at index 3 to "30°"; it does nothing at the
        /// first entry or when Winkel is not in the list, because FindIndex then returns -1.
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
        /// Steps one entry forward, for example from "45°" to "67°"; it does nothing at the last
        /// entry or when Winkel is not in the list.
        /// </summary>
        public void w2()
        {
            var index = WinkelListe.FindIndex(x => x == Winkel);

            if (index >= 0 && WinkelListe.Count > index + 1)
            {
                Winkel = WinkelListe[index + 1];
            }
        }

        public void d1()
        {
            // An empty diameter jumps to the middle entry: the default list has 12 entries, so 12
            // / 2 = 6 selects "150mm".
            if (string.IsNullOrEmpty(Durchmesser) && DurchmesserListe.Count > 0)
            {
                //mittlerer Wert in der DurchmesserListe
                int mitte = DurchmesserListe.Count / 2;
                Durchmesser = DurchmesserListe[mitte];
            }
            else
            {
                var index = DurchmesserListe.FindIndex(x => x == Durchmesser);

                // Does not step onto an empty entry and does not move from the first one.
                if (index >= 1 && !string.IsNullOrEmpty(DurchmesserListe[index - 1]))
                {
                    Durchmesser = DurchmesserListe[index - 1];
                }
            }
        }

        public void d2()
        {
            if (string.IsNullOrEmpty(Durchmesser) && DurchmesserListe.Count > 0)
            {
                //mittlerer Wert in der DurchmesserListe
                int mitte = DurchmesserListe.Count / 2;
                Durchmesser = DurchmesserListe[mitte];
            }
            else
            {
                var index = DurchmesserListe.FindIndex(x => x == Durchmesser);

                // A diameter that is not in the list gives index -1 and is left unchanged; with
                // the FI list, "100mm" at index 3 steps to "110mm".
                if (index >= 0 && DurchmesserListe.Count > index + 1 && !string.IsNullOrEmpty(DurchmesserListe[index + 1]))
                {
                    Durchmesser = DurchmesserListe[index + 1];
                }
            }
        }

        /// <summary>
        /// Replaces the whole list by language, so the view only sees the new list if it reads
        /// DurchmesserListe after this call. The defaults of "45°" and "100mm" are then set again;
        /// "100mm" is present in all three lists.
        /// </summary>
        public void ListenInitialisieren()
        {
            switch (Properties.Settings.Default.Sprache)
            {
                case "FI":
                    _durchmesserListe = new List<string> { "25mm", "32mm", "75mm", "100mm", "110mm", "125mm", "150mm", "160mm", "200mm", "225mm", "250mm", "300mm", "315mm" };
                    break;
                case "NL":
                    _durchmesserListe = new List<string> { "40mm", "50mm", "60mm", "70mm", "75mm", "80mm", "90mm", "100mm", "110mm", "125mm", "150mm", "160mm", "200mm", "250mm", "300mm", "350mm", "400mm" };
                    break;
                default:
                    _durchmesserListe = new List<string> { "40mm", "50mm", "60mm", "100mm", "110mm", "125mm", "150mm", "200mm", "250mm", "300mm", "350mm", "400mm" };
                    break;
            }

            Winkel = "45°";
            Durchmesser = "100mm";
        }
    }
}
