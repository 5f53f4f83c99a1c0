/*
 * Lists projects from a ProjektManager in four views (local, USB, exported, deleted) and runs
 * delete, restore, purge, export and import actions on the entries the user has ticked.
 * AusgewähltAnzahl counts the ticked entries and, together with IsDoingWork, decides CanOpen and
 * CanExport. Export first writes an HTML viewer for the project through ViewerAnlegen and then
 * copies the project folder to the USB root under "Easy". Copying goes through
 * DirectoryCopierSync, whose event handlers write progress and status into SelectedProjekt. Every
 * action therefore sets SelectedProjekt to the entry it is handling before it copies or builds the
 * viewer.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using CamEasy.Projekt;
using CamEasy.Properties;
using CamEasy.UserControls;
using CamEasy.Views;
using pelriRel;
using Caliburn.Micro;
using Easy.DTO;
using static CamEasy.Global;
using Utilities.IO;
using System.Threading.Tasks;

namespace CamEasy.ViewModels
{
    /// <summary>
    /// Built with the shared ProjektManager and MainViewModel. The main view model provides the
    /// current USB drive, the Kanten and Untersuchung managers, and the ProjektViewModel that
    /// opening a project and building a viewer switch into.
    /// </summary>
    public class ProjektverwaltungViewModel : ScreenWithOverlay
    {
        private TextTastaturViewModel _textTastaturViewModel;

        private string _letzteAktualisierung;

        /// <summary>
        /// Starts with the same resource text that the count setter uses for zero or several
        /// selections, so the header reads the same before anything is ticked.
        /// </summary>
        private string _ausgewähltText = App.GetResourceString("s2153");
        public string AusgewähltText
        {
            get => _ausgewähltText;
            set
            {
                _ausgewähltText = value;

                NotifyOfPropertyChange("AusgewähltText");
            }
        }

        private ObservableCollection<ListViewProjekt> _aktProjekte;
        public ObservableCollection<ListViewProjekt> AktProjekte
        {
            get
            {
                return _aktProjekte;
            }
            set
            {
                _aktProjekte = value;

                NotifyOfPropertyChange("AktProjekte");
            }
        }

        private ListViewProjekt _selectedProjekt;
        public ListViewProjekt SelectedProjekt
        {
            get
            {
                return _selectedProjekt;
            }
            set
            {
                _selectedProjekt = value;
                // Select2 recounts the IsSelected flags over AktProjekte instead of toggling
                // anything. Setting this property, even to null, therefore brings AusgewähltAnzahl
                // back in line with the real flags.
                Select2(_selectedProjekt);

                NotifyOfPropertyChange("SelectedProjekt");
            }
        }

        private int _ausgewähltAnzahl;
        public int AusgewähltAnzahl
        {
            get
            {
                return _ausgewähltAnzahl;
            }
            set
            {
                // Exactly one ticked entry gets its own text and allows opening, but only while no
                // work is running. Two or more entries fall back to the general text and block
                // opening. Zero or less clears IsAnySelected, which also recomputes CanExport.
                if (value >= 1)
                {
                    IsAnySelected = true;
                    if (value == 1)
                    {
                        AusgewähltText = App.GetResourceString("s435");
                        if (!IsDoingWork)
                        {
                            CanOpen = true;
                        }
                        else
                        {
                            CanOpen = false;
                        }
                    }
                    else
                    {
                        AusgewähltText = App.GetResourceString("s2153");
                        CanOpen = false;
                    }
                }
                else
                {
                    // The loops in Löschen, Export and Wiederherstellen decrement the count once
                    // per handled entry. A count of 0 decremented once is stored as 0, not -1, so
                    // the value never goes below zero.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    IsAnySelected = false;
                    AusgewähltText = App.GetResourceString("s2153");
                    CanOpen = false;
                }
                _ausgewähltAnzahl = value;

                NotifyOfPropertyChange("AusgewähltAnzahl");
            }
        }

        /// <summary>
        /// Defaults to true to match InitData, which fills the local list first. Each menu setter
        /// clears the selection on the current list before it loads, so no ticks or counts carry
        /// over to the new list. Setting a flag to false only clears the selection.
        /// </summary>
        private bool _isFestplatteMenu = true;
        public bool IsFestplatteMenu
        {
            get
            {
                return _isFestplatteMenu;
            }
            set
            {
                UnSelectAll();
                if (value)
                {
                    LoadFestplattenProjekte();
                }
                _isFestplatteMenu = value;

                NotifyOfPropertyChange("IsFestplatteMenu");
            }
        }

        private bool _isUSBMenu;
        public bool IsUSBMenu
        {
            get
            {
                return _isUSBMenu;
            }
            set
            {
                UnSelectAll();
                if (value)
                {
                    LoadUSBProjekte();
                }
                _isUSBMenu = value;

                NotifyOfPropertyChange("IsUSBMenu");
            }
        }

        private bool _isAbgeschlossenMenu;
        public bool IsAbgeschlossenMenu
        {
            get
            {
                return _isAbgeschlossenMenu;
            }
            set
            {
                UnSelectAll();
                if (value)
                {
                    LoadAbgeschlossenProjekte();
                }
                _isAbgeschlossenMenu = value;

                NotifyOfPropertyChange("IsAbgeschlossenMenu");
            }
        }

        private bool _isGelöschtMenu;
        public bool IsGelöschtMenu
        {
            get
            {
                return _isGelöschtMenu;
            }
            set
            {
                UnSelectAll();
                if (value)
                {
                    LoadGelöschteProjekte();
                }
                _isGelöschtMenu = value;

                NotifyOfPropertyChange("IsGelöschtMenu");
            }
        }

        private DirectoryCopierSync _directoryCopierSync;

        private ProjektManager _projektManager;

        private MainViewModel _mainViewModel;

        private bool _isAnySelected;
        /// <summary>
        /// CanExport needs both a selection and no running work. IsDoingWork applies the same rule
        /// from its side, so whichever of the two changes last decides the result.
        /// </summary>
        public bool IsAnySelected
        {
            get => _isAnySelected;
            set
            {
                if (value && !IsDoingWork)
                {
                    CanExport = true;
                }
                else
                {
                    CanExport = false;
                }
                _isAnySelected = value;

                NotifyOfPropertyChange("IsAnySelected");
            }
        }

        private bool _isDoingWork;
        public bool IsDoingWork
        {
            get => _isDoingWork;
            // Only CanExport is recomputed here. CanOpen is reevaluated only when AusgewähltAnzahl
            // is set.
            set
            {
                if (!value && IsAnySelected)
                {
                    CanExport = true;
                }
                else
                {
                    CanExport = false;
                }

                _isDoingWork = value;

                NotifyOfPropertyChange("IsDoingWork");
            }
        }

        private bool _canExport;
        public bool CanExport
        {
            get => _canExport;
            set
            {
                _canExport = value;

                NotifyOfPropertyChange("CanExport");
            }
        }

        private bool _canOpen;
        public bool CanOpen
        {
            get => _canOpen;
            set
            {
                _canOpen = value;

                NotifyOfPropertyChange("CanOpen");
            }
        }

        public TextTastaturViewModel TextTastaturViewModel
        {
            get
            {
                return _textTastaturViewModel;
            }
            set
            {
                _textTastaturViewModel = value;

                NotifyOfPropertyChange("TextTastaturViewModel");
            }
        }

        public string LetzteAktualisierung
        {
            get
            {
                return _letzteAktualisierung;
            }
            set
            {
                _letzteAktualisierung = value;

                NotifyOfPropertyChange("LetzteAktualisierung");
            }
        }

        public string Title => App.GetResourceString("s2467");

        /// <summary>
        /// InitData is started but not awaited. The constructor returns before the projects are
        /// loaded, and AktProjekte stays null until LoadProjekte completes and
        /// LoadFestplattenProjekte runs.
        /// </summary>
        public ProjektverwaltungViewModel(ProjektManager projektManager, MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _projektManager = projektManager;
            InitData();
        }

        /// <summary>
        /// Adds up the byte lengths of every file below the folder, including subfolders. Export
        /// divides the result down to MiB. EnumerateFiles throws if the folder does not exist.
        /// </summary>
        private static long GetDirectorySize(string folderPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(folderPath);
            return dInfo.EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(fi => fi.Length);
        }

        private static string JsStringEncode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default:
                        if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        #region Projekte laden

        /// <summary>
        /// Waits for the manager to load its projects and only then fills the local list, because
        /// the filter reads _projektManager.Projekte.
        /// </summary>
        internal async Task InitData()
        {
            await _projektManager.LoadProjekte();
            LoadFestplattenProjekte();
        }

        /// <summary>
        /// The three non-USB lists split the projects by flag. Deleted projects go to the deleted
        /// list whatever their export flag is. Exported projects that are not deleted go here. All
        /// others go to the local list. Each list is sorted newest first.
        /// </summary>
        public void LoadAbgeschlossenProjekte()
        {
            // A fresh collection is assigned through the property, so the bound view gets a change
            // notification. The old wrappers and their IsSelected flags are dropped.
            AktProjekte = new ObservableCollection<ListViewProjekt>();
            foreach (var projektInfo in _projektManager.Projekte.Where(p => p.IsExportiert && !p.IsGeloescht).OrderByDescending(p => p.ErstellungsDatum).ToList())
            {
                AktProjekte.Add(new ListViewProjekt(projektInfo));
            }
        }

        public void LoadGelöschteProjekte()
        {
            AktProjekte = new ObservableCollection<ListViewProjekt>();
            foreach (var projektInfo in _projektManager.Projekte.Where(p => p.IsGeloescht).OrderByDescending(p => p.ErstellungsDatum).ToList())
            {
                AktProjekte.Add(new ListViewProjekt(projektInfo));
            }
        }

        public void LoadFestplattenProjekte()
        {
            AktProjekte = new ObservableCollection<ListViewProjekt>();
            foreach (var projektInfo in _projektManager.Projekte.Where(p => !p.IsGeloescht && !p.IsExportiert).OrderByDescending(p => p.ErstellungsDatum).ToList())
            {
                AktProjekte.Add(new ListViewProjekt(projektInfo));
            }
        }

        public void LoadUSBProjekte()
        {
            AktProjekte = new ObservableCollection<ListViewProjekt>();
            // USB entries come from the manager's separate USBProjekte collection and are not
            // filtered by flags.
            foreach (var projektInfo in _projektManager.USBProjekte.OrderByDescending(p => p.ErstellungsDatum).ToList())
            {
                AktProjekte.Add(new ListViewProjekt(projektInfo));
            }
        }

        #endregion

        #region Select

        /// <summary>
        /// Flips the tick of the entry equal to SelectedProjekt and moves the count by one in the
        /// same direction.
        /// </summary>
        public void Select()
        {
            foreach (var item in AktProjekte)
            {
                if (item == SelectedProjekt)
                {
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                        AusgewähltAnzahl--;
                    }
                    else
                    {
                        item.IsSelected = true;
                        AusgewähltAnzahl++;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the ticked entries over the whole list and writes the total to AusgewähltAnzahl,
        /// which in turn updates the texts and CanOpen.
        /// </summary>
        public void Select2(ListViewProjekt pjkt)
        {
            var tmpAnz = 0;
            foreach (var item in AktProjekte)
            {
                if (item.IsSelected)
                {
                    tmpAnz++;
                }
            }
            AusgewähltAnzahl = tmpAnz;
        }

        /// <summary>
        /// Clears every tick. Setting SelectedProjekt to null at the end triggers the recount, so
        /// the count ends at 0 even when the list is empty.
        /// </summary>
        public void UnSelectAll()
        {
            if (AktProjekte != null)
            {
                foreach (var item in AktProjekte)
                {
                    item.IsSelected = false;
                    AusgewähltAnzahl = 0;
                }
            }
            SelectedProjekt = null;
        }

        #endregion

        #region Alte löschen

        /// <summary>
        /// Permanently removes entries that are flagged deleted and at least 30 days old. It asks
        /// only in the deleted view. In any other view the result stays None, and only IsDoingWork
        /// is reset.
        /// </summary>
        public async void AlteLöschen()
        {
            var res = CMessageBoxResult.None;
            if (IsGelöschtMenu)
            {
                res = CamEasyMessageBox.Show(App.GetResourceString("s2731", 30), App.GetResourceString("s2596"),
                CMessageBoxButton.YesNo);
            }

            if (res == CMessageBoxResult.OK || res == CMessageBoxResult.Yes)
            {
                IsDoingWork = true;

                foreach (var item in AktProjekte)
                {
                    // If the date text cannot be parsed, dt stays DateTime.MinValue, so the age is
                    // far above 30 days and the entry counts as old. A parsed date from 31 days
                    // ago gives 31, which is 30 or more, so the entry is removed. One from 29.5
                    // days ago is kept.
                    DateTime.TryParse(item.ErstellungsDatum, out var dt);

                    if ((DateTime.Now - dt).TotalDays >= 30)
                    {
                        foreach (var pi in _projektManager.Projekte)
                        {
                            // Only the first project with the same name is removed. The break
                            // right after Delete ensures the Projekte enumeration does not
                            // continue after the collection has changed.
                            if (pi.Name == item.Name && item.IsGeloescht)
                            {
                                _projektManager.Delete(pi);
                                break;
                            }
                        }
                    }

                    // Saving and reloading happen once per listed entry. The outer foreach keeps
                    // walking the collection it started on, because LoadGelöschteProjekte assigns
                    // a new collection to AktProjekte instead of changing the old one.
                    await _projektManager.SaveAll();

                    if (IsGelöschtMenu)
                    {
                        Thread.Sleep(100);
                        LoadGelöschteProjekte();
                    }
                }
            }

            IsDoingWork = false;
        }

        #endregion

        #region Löschen

        /// <summary>
        /// Deletes in two stages. A ticked entry that is not yet deleted is only flagged deleted,
        /// on both the list wrapper and the project. An entry already flagged deleted is removed
        /// for good through ProjektManager.Delete.
        /// </summary>
        public async Task Löschen()
        {
            var res = CMessageBoxResult.None;
            if (IsGelöschtMenu)
            {
                res = CamEasyMessageBox.Show(App.GetResourceString("s455"), App.GetResourceString("s043"),
                CMessageBoxButton.YesNo);
            }
            else
            {
                res = CamEasyMessageBox.Show(App.GetResourceString("s318"), App.GetResourceString("s043"),
                CMessageBoxButton.YesNo);
            }

            if (res == CMessageBoxResult.OK || res == CMessageBoxResult.Yes)
            {
                IsDoingWork = true;

                // The lazy query is bound to the collection AktProjekte holds at this moment. A
                // reload inside the loop replaces the property but not this sequence. If
                // AktProjekte is null, the query is null and nothing happens.
                var ausgewählteProjekte = AktProjekte?.Where(w => w.IsSelected);
                if (ausgewählteProjekte != null)
                {
                    foreach (var projekt in ausgewählteProjekte)
                    {
                        if (projekt.IsSelected)
                        {
                            // Setting SelectedProjekt recounts the ticks first. Clearing
                            // IsSelected and decrementing afterwards then leaves the count at the
                            // number of ticked entries still left.
                            SelectedProjekt = projekt;
                            var tmpPI = _projektManager.Projekte.Where(x => x.Name == projekt.Name);
                            if (tmpPI != null)
                            {
                                // For a soft delete, every project with the matching name is
                                // flagged, because there is no break. For a hard delete, only the
                                // first match is removed, and the loop stops right away.
                                foreach (var proj in tmpPI)
                                {
                                    if (projekt.IsGeloescht)
                                    {
                                        _projektManager.Delete(proj);
                                        break;
                                    }
                                    projekt.Status = App.GetResourceString("s2277");
                                    projekt.IsGeloescht = true;
                                    proj.IsGeloescht = true;
                                }
                            }

                            projekt.IsSelected = false;
                            AusgewähltAnzahl--;

                        }

                        await _projektManager.SaveAll();

                        if (IsGelöschtMenu)
                        {
                            Thread.Sleep(100);
                            LoadGelöschteProjekte();
                        }
                    }
                }

                // IsDoingWork is reset only in the confirmed branch, which is also the only branch
                // that sets it.
                IsDoingWork = false;
            }
        }

        #endregion

        #region USB

        /// <summary>
        /// Uses the first character of the drive root as the drive letter, so E:\ becomes E. If no
        /// drive is found or ejecting fails, it asks the user. Answering Yes calls this method
        /// again, so it retries until ejecting works or the user answers No.
        /// </summary>
        public void EjectUSB()
        {
            var isEjected = false;

            var usbDrive = _mainViewModel.GetCurrentUSB();
            if (usbDrive != null)
            {
                isEjected = Utilities.IO.USBEject.EjectDrive(usbDrive.RootDirectory.Name.Substring(0, 1));
            }

            if (isEjected)
            {
                CamEasyMessageBox.Show(App.GetResourceString("s727"), App.GetResourceString("s227"), CMessageBoxButton.OK);
            }
            else
            {
                if (CamEasyMessageBox.Show(App.GetResourceString("s726"), App.GetResourceString("s1110"),
                              CMessageBoxButton.YesNo) == CMessageBoxResult.Yes)
                {
                    EjectUSB();
                }
            }
        }
        #endregion

        #region Wiederherstellen

        /// <summary>
        /// Works only from the deleted view. It clears the deleted flag on every project whose name
        /// matches a ticked entry and sets the entry's status text. The project list is saved once
        /// for each listed entry.
        /// </summary>
        public async Task Wiederherstellen()
        {
            var res = CMessageBoxResult.None;
            if (IsGelöschtMenu)
            {
                res = CamEasyMessageBox.Show(App.GetResourceString("s2732"), App.GetResourceString("s2340"),
                CMessageBoxButton.YesNo);
            }

            if (res == CMessageBoxResult.OK || res == CMessageBoxResult.Yes)
            {
                IsDoingWork = true;

                foreach (var item in AktProjekte)
                {
                    if (item.IsSelected)
                    {
                        SelectedProjekt = item;
                        foreach (var pi in _projektManager.Projekte)
                        {
                            if (pi.Name == item.Name)
                            {
                                item.Status = App.GetResourceString("s2740");
                                pi.IsGeloescht = false;
                            }
                        }

                        item.IsSelected = false;
                        AusgewähltAnzahl--;
                    }

                    await _projektManager.SaveAll();
                }

                IsDoingWork = false;
            }
        }
        #endregion

        #region Export

        /// <summary>
        /// If no stick is present, USB polling is started in the main view model and a message is
        /// shown, and nothing is copied. Otherwise each ticked entry is checked for space,
        /// optionally confirmed for overwriting, given a viewer and copied.
        /// </summary>
        public async Task Export()
        {
            var usbDrive = _mainViewModel.GetCurrentUSB();
            if (usbDrive == null)
            {
                _mainViewModel.StartCheckForUSBStick();
                CamEasyMessageBox.Show(App.GetResourceString("s2491"), App.GetResourceString("s1110"), CMessageBoxButton.OK);
            }
            else
            {
                var anySuccessfulExport = false;
                IsDoingWork = true;

                foreach (var item in AktProjekte)
                {
                    if (item.IsSelected)
                    {
                        SelectedProjekt = item;

                        var fromDirectory = Path.Combine(Paths.LOCAL_ROOT,
                            item.SpeicherPfad);
                        var toDirectory = Path.Combine(Paths.USB_ROOT, "Easy", item.Name);

                        // Both sizes are cut down to whole MiB before comparing. A 1.5 MiB project
                        // becomes 1, and 1.2 MiB of free space also becomes 1. Since 1 < 1 is
                        // false, that export goes ahead.
                        var directorySize = GetDirectorySize(fromDirectory) / 1024 / 1024; //Size in MB
                        if (usbDrive.AvailableFreeSpace / 1024 / 1024 < directorySize)
                        {
                            // When space runs out, the entry stays ticked and the count is not
                            // decremented, so the entry is still selected after the run.
                            CamEasyMessageBox.Show(App.GetResourceString("s2614"), App.GetResourceString("s1110"), CMessageBoxButton.OK);
                        }
                        else
                        {
                            if (Directory.Exists(toDirectory))
                            {
                                // If the target folder exists, the user must confirm overwriting.
                                // Answering No skips the copy, but the entry is still unticked
                                // below.
                                if (CamEasyMessageBox.Show(item.Name + " " + App.GetResourceString("s384"),
                                    App.GetResourceString("s385"),
                                    CMessageBoxButton.YesNo) == CMessageBoxResult.Yes)
                                {
                                    // ViewerAnlegen needs SelectedProjekt to be set, which
                                    // happened above, and it runs before the copy starts. Task.Run
                                    // moves the blocking CopyDirectory call off the calling thread
                                    // while this method awaits it.
                                    await ViewerAnlegen();
                                    await Task.Run(() =>
                                    {
                                        CopyDirectory(fromDirectory, toDirectory);
                                    });
                                    anySuccessfulExport = true;
                                }
                            }
                            else
                            {
                                await ViewerAnlegen();
                                await Task.Run(() =>
                                {
                                    CopyDirectory(fromDirectory, toDirectory);
                                });
                                anySuccessfulExport = true;
                            }

                            item.IsSelected = false;

                            AusgewähltAnzahl--;
                        }
                    }

                }

                // Saving here keeps the IsExportiert flags that the copier's Completed handler set
                // during the loop.
                await _projektManager.SaveAll();

                IsDoingWork = false;

                // The notice appears only after at least one copy was started. Answering No turns
                // the setting off and saves it, so the notice does not come back.
                if (Settings.Default.ZeigeUpdateMeldungViewer == true)
                {
                    if (anySuccessfulExport)
                    {
                        if (CamEasyMessageBox.Show(App.GetResourceString("s2748"), App.GetResourceString("s259"), CMessageBoxButton.YesNo) == CMessageBoxResult.No)
                        {
                            Settings.Default.ZeigeUpdateMeldungViewer = false;
                            Settings.Default.Save();
                        }
                    }
                }

                // The stick is ejected after every export attempt with a drive present, even if
                // nothing was copied.
                EjectUSB();

            }
        }

        /// <summary>
        /// Makes the project matching SelectedProjekt.Name the current project and points
        /// KantenManager at its folder. It then reloads the Kanten and fills the embedded HTML
        /// template with pipes, remarks and report links. Any exception is logged with its message
        /// only, so Export carries on with the copy. The current project is reset to null
        /// afterwards in every case.
        /// </summary>
        public async Task ViewerAnlegen()
        {
            try
            {
                foreach (var proj in _mainViewModel.ProjektManager.Projekte)
                {
                    if (proj.Name.Equals(SelectedProjekt.Name))
                    {
                        _mainViewModel.ProjektViewModel.SelectedProject = proj;
                        _mainViewModel.KantenManager.SetzeAktuellenProjektPfad(_mainViewModel.ProjektViewModel.SelectedProject.SpeicherPfad);
                        await _mainViewModel.KanteViewModel.ReloadKanten();
                        break;
                    }
                }

                var assembly = Assembly.GetExecutingAssembly();
                // Every placeholder is filled by string.Replace, which replaces each occurrence of
                // the token in the template.
                var viewer = new StreamReader(assembly.GetManifestResourceStream("CamEasy.Viewer.index.html")).ReadToEnd();

                // Name and inspector are HTML-encoded because they go into markup, while the date
                // and time use fixed format patterns.
                viewer = viewer.Replace("{{Projectname}}", System.Net.WebUtility.HtmlEncode(SelectedProjekt.Name));
                viewer = viewer.Replace("{{Date}}", _mainViewModel.ProjektViewModel.SelectedProject.ErstellungsDatum.ToString("dd.MM.yyyy"));
                viewer = viewer.Replace("{{Time}}", _mainViewModel.ProjektViewModel.SelectedProject.ErstellungsDatum.ToString("HH:mm:ss"));
                viewer = viewer.Replace("{{Inspector}}", System.Net.WebUtility.HtmlEncode(_mainViewModel.ProjektViewModel.SelectedProject.Inspekteur));

                viewer = viewer.Replace("{{DateString}}", App.GetResourceString("s463"));
                viewer = viewer.Replace("{{TimeString}}", App.GetResourceString("s307"));
                viewer = viewer.Replace("{{InspectorString}}", App.GetResourceString("s429"));

                // The video hint is plain literal text: German when Sprache is DE or AUT, English
                // for any other value.
                if (Settings.Default.Sprache.Equals("DE") || Settings.Default.Sprache.Equals("AUT"))
                {
                    viewer = viewer.Replace("{{VideoInfo}}", "Bitte verwenden Sie einen aktuellen Browser um das Video abzuspielen.");
                }
                else
                {
                    viewer = viewer.Replace("{{VideoInfo}}", "Please use a current browser to play the video.");
                }

                var kanten = _mainViewModel.KantenManager.Kanten;

                var sbPipes = new StringBuilder();
                var sbRemarks = new StringBuilder();
                var sbReports = new StringBuilder();

                // num is a 1-based counter. It becomes the pipe's id and is repeated as pid in
                // that pipe's remarks and report line, which ties them together in the generated
                // script.
                var num = 1;

                // These templates use {0} style tokens filled by Replace rather than
                // string.Format, because string.Format would throw a FormatException on the
                // literal braces of the object syntax.
                var strPipe =
                    "{ id: {0}, name: '{1}', ordner: '{2}', class:'{3}' },";

                var strRem =
                    "{ pid: {0}, time:'{1}', sec:{2}, typ:'{3}', title:'{4}', stationierung:'{5}' },";

                var strRep =
                    "{ pid: {0}, name:'{1}', file:'{2}' },";

                var activeVideo = "";

                // Pipes are ordered from oldest to newest. Only the first gets the active class,
                // and its folder's Video.mp4 becomes the active video. With no Kanten, all three
                // lists and the active video stay empty.
                foreach (var kante in kanten.OrderBy(o => o.ErstellungsDatum))
                {
                    if (num == 1)
                    {
                        var newPipe = strPipe.Replace("{0}", num.ToString());
                        newPipe = newPipe.Replace("{1}", JsStringEncode(kante.Name));
                        newPipe = newPipe.Replace("{2}", JsStringEncode(kante.OrdnerName));
                        newPipe = newPipe.Replace("{3}", "active");
                        sbPipes.AppendLine(newPipe);

                        activeVideo = kante.OrdnerName + "/Video.mp4";
                    }
                    else
                    {
                        var newPipe = strPipe.Replace("{0}", num.ToString());
                        newPipe = newPipe.Replace("{1}", JsStringEncode(kante.Name));
                        newPipe = newPipe.Replace("{2}", JsStringEncode(kante.OrdnerName));
                        newPipe = newPipe.Replace("{3}", "");
                        sbPipes.AppendLine(newPipe);
                    }

                    // A missing Untersuchung is loaded through UntersuchungManager and stored on
                    // the Kante for later use. If it is still null, that pipe gets no remarks and
                    // no report line, but num still goes up so the following ids stay in step.
                    if (kante.Untersuchung == null)
                    {
                        _mainViewModel.UntersuchungManager.SetzeAktuellenKantePfad(kante);
                        _mainViewModel.UntersuchungManager.LoadUntersuchung();
                        kante.Untersuchung = _mainViewModel.UntersuchungManager.GetUntersuchung();
                    }

                    if (kante.Untersuchung != null)
                    {
                        foreach (var fs in kante.Untersuchung.Feststellungen)
                        {
                            // FrameNr 1250 gives 62.5 seconds, so the time text is 1:02 and sec is
                            // 62.50. Replacing a comma with a dot keeps sec a valid JavaScript
                            // number under cultures that use a decimal comma.
                            var time = TimeSpan.FromSeconds(fs.FrameNr / 20.0);
                            var newRem = strRem.Replace("{0}", num.ToString());
                            var timeString = $"{time.Minutes}:{time.Seconds:D2}";
                            newRem = newRem.Replace("{1}", timeString);
                            newRem = newRem.Replace("{2}", time.TotalSeconds.ToString("F2").Replace(",", "."));

                            // Labels come from resource strings with single quotes
                            // backslash-escaped, because they go into single-quoted literals.
                            // Anmerkung and any type not listed share the same label.
                            switch (fs.FeststellungTyp)
                            {
                                case FESTSTELLUNG_TYP.Serie:
                                    newRem = newRem.Replace("{3}", App.GetResourceString("s108").Replace("'", "\\'"));
                                    break;
                                case FESTSTELLUNG_TYP.Rechts:
                                    newRem = newRem.Replace("{3}", App.GetResourceString("s111").Replace("'", "\\'"));
                                    break;
                                case FESTSTELLUNG_TYP.Rechts45:
                                    newRem = newRem.Replace("{3}", App.GetResourceString("s112").Replace("'", "\\'"));
                                    break;
                                case FESTSTELLUNG_TYP.Rechts90Kurz:
                                    newRem = newRem.Replace("{3}", App.GetResourceString("s113").Replace("'", "\\'"));
                                    break;
                                case FESTSTELLUNG_TYP.Abzweig:
                                    newRem = newRem.Replace("{3}", App.GetResourceString("s1129").Replace("'", "\\'"));
                                    break;
                                case FESTSTELLUNG_TYP.Anmerkung:
                                    newRem = newRem.Replace("{3}", App.GetResourceString("s110").Replace("'", "\\'"));
                                    break;
                                default:
                                    newRem = newRem.Replace("{3}", App.GetResourceString("s110").Replace("'", "\\'"));
                                    break;
                            }

                            newRem = newRem.Replace("{4}", JsStringEncode(fs.FeststellungText));
                            newRem = newRem.Replace("{5}", fs.Stationierung + "m");
                            sbRemarks.AppendLine(newRem);
                        }

                        var newRep = strRep.Replace("{0}", num.ToString());
                        // The report link points to an .xps file next to the pipe folder when
                        // Sprache is HE, and to a .pdf file otherwise.
                        if (Settings.Default.Sprache == "HE")
                        {
                            newRep = newRep.Replace("{1}", JsStringEncode(kante.Name + ".xps"));
                            newRep = newRep.Replace("{2}", JsStringEncode(kante.OrdnerName + "/" + kante.Name + ".xps"));
                        }
                        else
                        {
                            newRep = newRep.Replace("{1}", JsStringEncode(kante.Name + ".pdf"));
                            newRep = newRep.Replace("{2}", JsStringEncode(kante.OrdnerName + "/" + kante.Name + ".pdf"));
                        }
                        sbReports.AppendLine(newRep);
                    }
                    num = num + 1;
                }

                viewer = viewer.Replace("{{pipes}}", sbPipes.ToString());
                viewer = viewer.Replace("{{remarks}}", sbRemarks.ToString());
                viewer = viewer.Replace("{{reports}}", sbReports.ToString());
                viewer = viewer.Replace("{{ActiveVideo}}", activeVideo);

                // The viewer is written into the project's TempPath and replaces any earlier file
                // of the same name. vue.js is written only if _assets does not already contain it.
                File.WriteAllText(Path.Combine(_mainViewModel.ProjektViewModel.SelectedProject.TempPath, "Easy Viewer.html"), viewer);

                var assetsDi = new DirectoryInfo(Path.Combine(_mainViewModel.ProjektViewModel.SelectedProject.TempPath, "_assets"));
                if (!assetsDi.Exists)
                {
                    assetsDi.Create();
                }

                var assetFile = new FileInfo(Path.Combine(assetsDi.FullName, "vue.js"));
                if (!assetFile.Exists)
                {
                    var ressourceFile = new StreamReader(assembly.GetManifestResourceStream("CamEasy.Viewer.vue.js")).ReadToEnd();
                    File.WriteAllText(assetFile.FullName, ressourceFile);
                }
            }
            catch(Exception ex)
            {
                State.Logger.Add(ex.Message);
            }

            // Runs after the try/catch, so the current project is cleared both after success and
            // after a logged failure.
            _mainViewModel.ProjektViewModel.SelectedProject = null;
        }

        #endregion

        #region Import

        /// <summary>
        /// Works only in the USB view. It copies each ticked entry from the stick's Easy folder
        /// back to its local path. It does not set IsDoingWork or untick entries. Because the copy
        /// uses the same Completed handler as export, a finished import also marks name-matching
        /// projects as exported.
        /// </summary>
        public async Task Import()
        {
            if (IsUSBMenu)
            {
                foreach (var item in AktProjekte)
                {
                    if (item.IsSelected)
                    {
                        SelectedProjekt = item;

                        var fromDirectory = Path.Combine(Paths.USB_ROOT, "Easy",
                            item.Name);
                        var toDirectory = Path.Combine(Paths.LOCAL_ROOT, item.SpeicherPfad);

                        await Task.Run(() =>
                        {
                            CopyDirectory(fromDirectory, toDirectory);
                        });
                    }
                }
            }
        }

        #endregion

        #region Allgemeine Funktionen

        internal void CopyDirectory(string fromDirectory, string toDirectory)
        {
            // je Kopie ein neuer Kopierer (Export und Import)
            _directoryCopierSync = new Utilities.IO.DirectoryCopierSync();
            // The progress bar and the status start at 0 % on SelectedProjekt. The event handlers
            // below keep writing to that same entry, so it must not change while the copy runs.
            SelectedProjekt.ShowProgressbar = true;
            SelectedProjekt.Status = "0 %";
            _directoryCopierSync.BytesCopiedChanged +=
                DirectoryCopierSync_BytesCopiedChanged;
            _directoryCopierSync.Completed +=
                DirectoryCopierSync_Completed;
            _directoryCopierSync.TotalBytesToCopyChanged +=
                DirectoryCopierSync_TotalBytesToCopyChanged;
            _directoryCopierSync.Canceled +=
                DirectoryCopierSync_Canceled;
            // The copy is set up first, and Start then blocks until it ends. The copier is kept in
            // a field so Cancel can stop the one that is currently running.
            _directoryCopierSync.CopyDirectory(fromDirectory, toDirectory, true);

            var itemsNotCopied = _directoryCopierSync.Start();

            // Start returns the entries that were not copied, and only the first failed path is
            // reported.
            if (itemsNotCopied.Length > 0)
            {
                ZeigeNichtKopiert(itemsNotCopied[0].FullName);
            }
        }

        // eigene Methode, damit CopyDirectory ohne WPF (Mono, Tests) übersetzt werden kann
        private static void ZeigeNichtKopiert(string pfad)
        {
            CamEasyMessageBox.Show(App.GetResourceString("s1284") + ": " + pfad,
                App.GetResourceString("s1110"), CMessageBoxButton.OK);
        }

        /// <summary>
        /// On cancel, the progress bar is hidden and the handlers are detached from this copier, so
        /// a later copier does not share them.
        /// </summary>
        private void DirectoryCopierSync_Canceled()
        {
            SelectedProjekt.ShowProgressbar = false;
            _directoryCopierSync.BytesCopiedChanged -=
                DirectoryCopierSync_BytesCopiedChanged;
            _directoryCopierSync.Completed -=
                DirectoryCopierSync_Completed;
            _directoryCopierSync.Canceled -=
                DirectoryCopierSync_Canceled;
        }
        /// <summary>
        /// Stores the total size that DirectoryCopierSync_BytesCopiedChanged uses as the divisor
        /// for the percent value. That handler therefore needs this event to have arrived first.
        /// </summary>
        private void DirectoryCopierSync_TotalBytesToCopyChanged(long obj)
        {
            SelectedProjekt.MaxCopiedValue = obj;
        }
        /// <summary>
        /// A finished copy hides the progress bar, marks every project with the same name as
        /// exported and sets the done status text. It then detaches the handlers.
        /// </summary>
        private void DirectoryCopierSync_Completed()
        {
            SelectedProjekt.ShowProgressbar = false;
            foreach (var item in _projektManager.Projekte)
            {
                if (item.Name == SelectedProjekt.Name)
                {
                    item.IsExportiert = true;
                }
            }
            SelectedProjekt.Status = App.GetResourceString("s2742");
            _directoryCopierSync.BytesCopiedChanged -=
                DirectoryCopierSync_BytesCopiedChanged;
            _directoryCopierSync.Completed -=
                DirectoryCopierSync_Completed;
            _directoryCopierSync.Canceled -=
                DirectoryCopierSync_Canceled;
        }

        private void DirectoryCopierSync_BytesCopiedChanged(long obj)
        {
            // The percent figure is the copied bytes divided by MaxCopiedValue, scaled by 100 and
            // rounded to whole digits for the status text.
            double copiedPercent = obj / SelectedProjekt.MaxCopiedValue * 100d;
            SelectedProjekt.Status = copiedPercent.ToString("F0") + " %";
            SelectedProjekt.CopiedValue = (int)obj;
        }

        protected override async void OnActivate()
        {
            base.OnActivate();
        }

        /// <summary>
        /// While work is running, closing needs confirmation. After Yes, an active copy is
        /// cancelled first and then the screen closes. With no work running, it closes right away.
        /// </summary>
        public void Cancel()
        {
            if (IsDoingWork)
            {
                if (CamEasyMessageBox.Show(App.GetResourceString("s2157") + System.Environment.NewLine + App.GetResourceString("s608"), App.GetResourceString("s210"), CMessageBoxButton.YesNo) == CMessageBoxResult.Yes)
                {
                    if (_directoryCopierSync != null)
                    {
                        _directoryCopierSync.Cancel();
                    }
                    TryClose();
                }
            }
            else
            {
                TryClose();
            }
        }

        /// <summary>
        /// Cancel runs first and may ask to confirm if work is running. Then the main project view
        /// is created and the menu is closed. The project with the name of SelectedProjekt opens in
        /// archive mode if it is exported, otherwise in edit mode, and the Kante tab is activated.
        /// SelectedProjekt must be set, which CanOpen requires through a single selection.
        /// </summary>
        public void OpenProject()
        {
            Cancel();
            _mainViewModel.ErzeugeProjekt();
            _mainViewModel.CloseMenü(null, null);
            foreach (var item in _mainViewModel.ProjektManager.Projekte)
            {
                if (item.Name == SelectedProjekt.Name)
                {
                    if (item.IsExportiert)
                    {
                        _mainViewModel.ProjektViewModel.ArchivButton();
                    }
                    else
                    {
                        _mainViewModel.ProjektViewModel.BearbeitungButton();
                    }
                    _mainViewModel.ProjektViewModel.SelectedProject = item;
                    break;
                }
            }
            _mainViewModel.ProjektViewModel.AktiviereKanteTab();
        }

        /// <summary>
        /// After confirmation, every ticked entry and the first project with its name lose their
        /// exported flag, and the entry gets the restored status text. The ticks stay, and nothing
        /// is saved here.
        /// </summary>
        public void Bearbeiten()
        {
            if (CamEasyMessageBox.Show(pelriRel.App.GetResourceString("s2755"), pelriRel.App.GetResourceString("s2141"),
                CMessageBoxButton.YesNo) == CMessageBoxResult.Yes)
            {
                foreach (var item in AktProjekte)
                {
                    if (item.IsSelected)
                    {
                        item.IsExportiert = false;
                        item.Status = App.GetResourceString("s2740");
                        foreach (var pi in _mainViewModel.ProjektManager.Projekte)
                        {
                            if (pi.Name == item.Name)
                            {
                                pi.IsExportiert = false;
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region TextTastaturViewModel

        /// <summary>
        /// Both handlers are detached before the property is cleared, so TextTastaturViewModel must
        /// still be set when this runs.
        /// </summary>
        private void DisposeTextTastaturViewModel()
        {
            TextTastaturViewModel.TextEingabeFertig -= TextTastaturViewModel_TextEingabeFertig;
            TextTastaturViewModel.TextEingabeAbbruch -= TextTastaturViewModel_TextEingabeAbbruch;
            TextTastaturViewModel = null;
        }

        private void TextTastaturViewModel_TextEingabeFertig(string obj)
        {
        }

        /// <summary>
        /// Cancelling text input is the only path shown here that disposes the keyboard view model,
        /// while finishing text input does nothing.
        /// </summary>
        private void TextTastaturViewModel_TextEingabeAbbruch()
        {
            DisposeTextTastaturViewModel();
        }

        #endregion
    }
}
