/*
 * Lets the user pick a group and optionally one of its entries from a storage object, mark a start
 * and optional end clock position, and optionally take a photo. It then reports the result through
 * FeststellungChanged, or cancels through AbbruchFeststellung, and closes the screen. Choosing a
 * group or entry moves Step forward. The clock handlers share _uhrzeitDown and _uhrzeitUp, which
 * FeststellungOk reads when confirming.
 */
using Caliburn.Micro;
using Action = System.Action;
using CamEasy.Helpers;
using Easy.DTO;
using static CamEasy.Global;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace CamEasy.ViewModels
{
    public class SchadenskatalogViewModel : Screen
    {
        string _speicherPfad;
        StorageViewModel _storage;
        public bool HasChanges { get; set; } = false;
        /// <summary>
        /// Gruppen is read through Storage, so replacing Storage also raises Gruppen so bound lists
        /// refresh.
        /// </summary>
        public StorageViewModel Storage
        {
            get { return _storage; }
            set
            {
                if (value != _storage)
                {
                    _storage = value;
                    NotifyOfPropertyChange(nameof(Storage));
                    NotifyOfPropertyChange(nameof(Gruppen));
                }
            }
        }

        public ObservableCollection<GruppeViewModel> Gruppen => Storage.Gruppen;

        public ObservableCollection<EintragViewModel> Einträge => SelectedGruppe?.Einträge;

        GruppeViewModel _selectedGruppe;
        /// <summary>
        /// A group with entries sets Step to 1 so an entry can be chosen. A group with no entries,
        /// or null Einträge, goes straight to Step 2. Setting null leaves Step unchanged.
        /// </summary>
        public GruppeViewModel SelectedGruppe
        {
            get { return _selectedGruppe; }
            set
            {
                if (_selectedGruppe != value)
                {
                    _selectedGruppe = value;
                    if (_selectedGruppe != null)
                    {
                        if (_selectedGruppe.Einträge != null && _selectedGruppe.Einträge.Count > 0)
                        {
                            Step = 1;
                        }
                        else
                        {
                            Step = 2;
                        }
                    }
                    NotifyOfPropertyChange(nameof(SelectedGruppe));
                }
            }
        }

        EintragViewModel _selectedEintrag;
        /// <summary>
        /// Only a non-null entry advances Step to 2. Clearing the entry keeps the current step.
        /// </summary>
        public EintragViewModel SelectedEintrag
        {
            get { return _selectedEintrag; }
            set
            {
                if (_selectedEintrag != value)
                {
                    _selectedEintrag = value;
                    if (value != null)
                    {
                        Step = 2;
                    }
                    NotifyOfPropertyChange(nameof(SelectedEintrag));
                }
            }
        }

        int _step;
        public int Step
        {
            get { return _step; }
            set
            {
                if (_step != value)
                {
                    _step = value;
                    NotifyOfPropertyChange(nameof(Step));
                }
            }
        }

        public FileInfo ImageSourceName { get; set; }
        public BitmapImage ImageSource { get; internal set; }

        public VonPunktBisPunktViewModel VonPunktBisPunktViewModel { get; } = new VonPunktBisPunktViewModel();

        public event Action<string, int, int?, FileInfo> FeststellungChanged;
        public event Action AbbruchFeststellung;

        /// <summary>
        /// Storage is only built when the storage object has a non-empty Bezeichnung; otherwise it
        /// stays null.
        /// </summary>
        public SchadenskatalogViewModel(Storage storageObject, string speicherPfad)
        {
            if (!string.IsNullOrEmpty(storageObject.Bezeichnung))
            {
                Storage = new StorageViewModel(storageObject);
            }
            if (VonPunktBisPunktViewModel != null)
            {
                VonPunktBisPunktViewModel.MultiSelectErlaubt = true;
                // Unsubscribing before subscribing keeps each handler attached at most once.
                VonPunktBisPunktViewModel.UhrzeitChanged -= VonPunktBisPunktViewModel_UhrzeitChanged;
                VonPunktBisPunktViewModel.UhrzeitChanged += VonPunktBisPunktViewModel_UhrzeitChanged;
                VonPunktBisPunktViewModel.UhrzeitMouseUp -= VonPunktBisPunktViewModel_UhrzeitMouseUp;
                VonPunktBisPunktViewModel.UhrzeitMouseUp += VonPunktBisPunktViewModel_UhrzeitMouseUp;
            }
            _speicherPfad = speicherPfad;
        }
        /// <summary>
        /// Start position from the latest UhrzeitChanged, and the optional end position from the
        /// mouse release.
        /// </summary>
        int _uhrzeitDown;
        int? _uhrzeitUp;
        /// <summary>
        /// Compares the release against the value last stored by UhrzeitChanged. For example,
        /// pressing at 3 and releasing at 5 gives a range of 3 to 5. Releasing at 3 leaves
        /// _uhrzeitUp null, which is a single point.
        /// </summary>
        void VonPunktBisPunktViewModel_UhrzeitMouseUp(int uhrzeit)
        {
            if (uhrzeit != _uhrzeitDown)
            {
                _uhrzeitUp = (int?)uhrzeit;
            }
        }

        void VonPunktBisPunktViewModel_UhrzeitChanged(int uhrzeit)
        {
            _uhrzeitDown = uhrzeit;
            _uhrzeitUp = null;
        }

        public void FeststellungAbbruch()
        {
            AbbruchFeststellung?.Invoke();
            TryClose();
        }

        public void FotoAufnehmen()
        {
            // The photo is created under LOCAL_ROOT combined with the path given to the
            // constructor. The returned path is kept both as FileInfo and as a loaded image.
            string sourcefile = CamEasy.Helpers.ImageHelper.CreateImage(Path.Combine(Global.Paths.LOCAL_ROOT, _speicherPfad));
            ImageSourceName = new FileInfo(sourcefile);
            ImageSource = BitmapImageFromFile(sourcefile);
            NotifyOfPropertyChange("ImageSource");
        }

        /// <summary>
        /// Löscht das ausgewählte Foto.
        /// </summary>
        public void FotoLoeschen(Grid g, MouseButtonEventArgs mbea)
        {
            // ImageSourceName is kept, but FeststellungOk passes a file only while ImageSource is
            // set, so a deleted photo is not reported.
            ImageSource = null;
            NotifyOfPropertyChange(nameof(ImageSource));
        }

        /// <summary>
        /// öffnet das AufnameBearbeiten Fenster.
        /// </summary>
        public async Task FotoBearbeitenAsync(Grid g, MouseButtonEventArgs mbea)
        {
            EditFotoViewModel editFotoVM = new EditFotoViewModel(ImageSource, ImageSourceName.FullName, this);

            var img = ImageSource;
            NotifyOfPropertyChange("fotoBearbeiten");
            {
                // Shows the edit view as an overlay and waits for it to finish.
                await Overlay.ShowGlobalOverlay(editFotoVM, false, true);
            }
        }

        public BitmapImage BitmapImageFromFile(string fileName)
        {
            // Returns null for a null or empty name, or a missing file, instead of throwing.
            if (fileName == null || fileName == "" || !File.Exists(fileName))
            {
                return null;
            }
            var image = new BitmapImage();

            image.BeginInit();
            // Loads from an in-memory copy of the bytes, so the image does not reference the file
            // path.
            image.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
            image.EndInit();

            return image;
        }
        public void FeststellungOk()
        {
            FileInfo fi = null;

            if (ImageSource != null)
            {
                fi = ImageSourceName;
            }

            // For example, group "A" with entry "B" gives "A - B"; with no entry only "A" is sent.
            string text = SelectedGruppe.Bezeichnung;
            if (SelectedEintrag != null)
            {
                text += " - " + SelectedEintrag.Bezeichnung;
            }
            // Listeners receive the text, the start, the optional end and the photo file (or null)
            // before the screen closes.
            FeststellungChanged?.Invoke(text, _uhrzeitDown, _uhrzeitUp, fi);
            TryClose();
        }
    }
}
