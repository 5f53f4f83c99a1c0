/*
 * Der Projekt-Reiter: zeigt die Projekte des ProjektManagers (Bearbeitung: nicht exportierte,
 * Archiv: exportierte; gelöschte nie), legt neue an und meldet die Auswahl. SelectedProjektChanged
 * wird wie beim KanteViewModel zweimal ausgelöst: mit true/false, ob die Kantenansicht freigegeben
 * wird, und mit null, sobald das Projekt gespeichert ist und seine Kanten geladen werden sollen.
 */
using Caliburn.Micro;
using Action = System.Action;
using CamEasy.Projekt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Settings = CamEasy.Properties.Settings;

namespace CamEasy.ViewModels
{
    public class ProjektViewModel : Screen
    {
        /// <summary>
        /// Owns the Projekte collection that this tab filters and the Save calls that run on
        /// selection changes and on deactivation.
        /// </summary>
        private readonly ProjektManager _projektManager;
        private readonly MainViewModel _mainViewModel;
        private ProjektInfoViewModel _selectedProject;
        private bool _isEnabled;
        private bool _isArchivVisible;
        /// <summary>
        /// Replaced on each BearbeiteText call; only the keyboard opened last is held here.
        /// </summary>
        private TextTastaturViewModel _tastaturViewModel;

        public ProjektViewModel(ProjektManager projektManager, MainViewModel mainViewModel)
        {
            _projektManager = projektManager;
            _mainViewModel = mainViewModel;
            // Projekte is a filtered copy, so additions and removals in the manager's collection
            // must be announced again; changes to items' IsExportiert or IsGeloescht raise no
            // CollectionChanged.
            _projektManager.Projekte.CollectionChanged += (s, e) => NotifyOfPropertyChange(nameof(Projekte));
        }

        #region Events
        /// <summary>
        /// (SpeicherPfad des Projekts, Kantenansicht freigeben: true/false, null = Projekt geändert)
        /// </summary>
        public event Action<string, bool?> SelectedProjektChanged;

        public event Action KanteTabAktivieren;
        #endregion

        #region Properties
        /// <summary>
        /// The getter follows the selected project's name, falling back to the suggested name
        /// constant, and the setter discards any value, so the title cannot be set from outside.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (SelectedProject != null)
                    return SelectedProject.Name;
                return Global.Constants.EASY_NAMENSVORSCHLAG_PROJEKT;
            }
            set
            {
            }
        }

        public int IconNr => 1;

        /// <summary>
        /// Die angezeigten Projekte, neueste zuerst.
        /// </summary>
        public IEnumerable<ProjektInfoViewModel> Projekte
        {
            get
            {
                // Each read builds a new list. Example: a project with IsExportiert true and
                // IsGeloescht false is shown only while IsArchivVisible is true; projects with
                // equal dates keep the manager's order.
                return _projektManager.Projekte.Where(p => !p.IsGeloescht && p.IsExportiert == IsArchivVisible).OrderByDescending(p => p.ErstellungsDatum).ToList();
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyOfPropertyChange(nameof(IsEnabled));
                }
            }
        }

        /// <summary>
        /// true: das Archiv (exportierte Projekte) wird angezeigt.
        /// </summary>
        public bool IsArchivVisible
        {
            get { return _isArchivVisible; }
            set
            {
                if (_isArchivVisible != value)
                {
                    _isArchivVisible = value;
                    NotifyOfPropertyChange(nameof(IsArchivVisible));
                    // Projekte depends on IsArchivVisible, so the filtered list must be re-read
                    // whenever it flips.
                    NotifyOfPropertyChange(nameof(Projekte));
                }
            }
        }

        /// <summary>
        /// Not announced when IsArchivVisible changes; only ArchivButton and BearbeitungButton
        /// notify it, so setting IsArchivVisible elsewhere leaves the button state stale.
        /// </summary>
        public bool CanHinzufuegen => !IsArchivVisible;

        public ProjektInfoViewModel SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                if (_selectedProject != value)
                {
                    // The outgoing project is saved before it is replaced, unless it is marked
                    // deleted; the returned task is not awaited here.
                    if (_selectedProject != null && !_selectedProject.IsGeloescht)
                    {
                        _projektManager.Save(_selectedProject);
                    }

                    _selectedProject = value;
                    NotifyOfPropertyChange(nameof(SelectedProject));
                    NotifyOfPropertyChange(nameof(DisplayName));

                    // First event: the new path with true, or (null, false) when the selection is
                    // cleared.
                    SelectedProjektChanged?.Invoke(value?.SpeicherPfad, value != null);

                    if (value != null)
                    {
                        // Second event only for a real project: ProjektChanged(true) saves it and
                        // raises the event again with null, so its edges get loaded.
                        ProjektChanged(true);
                    }
                }
            }
        }
        #endregion

        #region Methoden
        public async Task LoadProjekte()
        {
            await _projektManager.LoadProjekte();
            NotifyOfPropertyChange(nameof(Projekte));
        }

        /// <summary>
        /// Speichert das gewählte Projekt (save) und meldet es, damit seine Kanten geladen werden.
        /// </summary>
        internal void ProjektChanged(bool save = false)
        {
            if (save)
            {
                // Blocks the calling thread for at most 1000 ms; if saving takes longer, the code
                // moves on while the save task keeps running.
                _projektManager.Save(SelectedProject).Wait(1000);
            }

            if (SelectedProject != null)
            {
                // Null as the second argument is the signal that the project changed and its edges
                // should be loaded.
                SelectedProjektChanged?.Invoke(SelectedProject.SpeicherPfad, null);
            }

            NotifyOfPropertyChange(nameof(DisplayName));
        }

        public void ArchivButton()
        {
            IsArchivVisible = true;
            NotifyOfPropertyChange(nameof(CanHinzufuegen));
        }

        public void BearbeitungButton()
        {
            IsArchivVisible = false;
            NotifyOfPropertyChange(nameof(CanHinzufuegen));
        }

        public void AktiviereKanteTab()
        {
            // Without a selected project the request is dropped silently.
            if (SelectedProject != null)
                KanteTabAktivieren?.Invoke();
        }

        /// <summary>
        /// Neues Projekt anlegen; ohne Datenträger (LOCAL_ROOT) kommt die Meldung s2491.
        /// </summary>
        public void Hinzufuegen()
        {
            // Whether the LOCAL_ROOT folder exists is the only check made before a project is
            // created.
            if (System.IO.Directory.Exists(Global.Paths.LOCAL_ROOT))
            {
                AddProjekt();
            }
            else
            {
                Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s2491"));
            }
        }

        public void AddProjekt()
        {
            // Switches to the editing list first, so the new project is selected while that list
            // is shown rather than the archive.
            BearbeitungButton();
            // Assigning the selection saves the previous project and raises both
            // SelectedProjektChanged events for the new one.
            SelectedProject = _projektManager.CreateNewProjekt();
            NotifyOfPropertyChange(nameof(Projekte));

            // Projektart wählen (zalvoDor = nachträglich einschreiben, LetzteProjektart); die Namenstastatur wartet, bis sie geschlossen ist
            var projekt = SelectedProject;
            var projektartAuswahl = new ProjektartAuswahlViewModel();
            projektartAuswahl.ResultChanged += isNachträglichEinschreiben => projekt.IsNachträglichEinschreiben = isNachträglichEinschreiben;
            projektartAuswahl.Show();

            // Opens straight away with the name field; per the comment above, the keyboard waits
            // until the type dialog has been closed.
            BearbeiteText("Projektname");
        }

        /// <summary>
        /// Öffnet die Tastatur für eine Eigenschaft des gewählten Projekts; tag ist der Name der
        /// Gruppe im Festwortspeicher (Projektname, Strasse, Ort, Inspekteur, Auftraggeber, Auftragnehmer).
        /// </summary>
        public void BearbeiteText(string tag)
        {
            if (SelectedProject == null)
                return;
            // Only renaming is blocked by the flag; the other fields stay editable.
            if (tag == "Projektname" && !SelectedProject.KannNameVeraendertWerden)
                return;

            string text;
            switch (tag)
            {
                case "Projektname": text = SelectedProject.Name; break;
                case "Strasse": text = SelectedProject.Strasse; break;
                case "Ort": text = SelectedProject.Ort; break;
                case "Inspekteur": text = SelectedProject.Inspekteur; break;
                case "Auftraggeber": text = SelectedProject.Auftraggeber; break;
                case "Auftragnehmer": text = SelectedProject.Auftragnehmer; break;
                // An unknown tag opens no keyboard.
                default: return;
            }

            // A null field opens with empty input, and the fourth argument is true only for the
            // project name.
            _tastaturViewModel = new TextTastaturViewModel(DisplayName, text ?? "", "", tag == "Projektname", tag);
            // With language setting "HE", the keyboard starts with both Shift and Caps Lock
            // switched off.
            if (Settings.Default.Sprache == "HE")
            {
                _tastaturViewModel.TextTastaturVM.TastaturViewModel.ShiftPressed = false;
                _tastaturViewModel.TextTastaturVM.TastaturViewModel.IsCapsLock = false;
            }
            // Captures the tag, and the text is written to whatever project is selected when input
            // finishes, not necessarily the one it was opened for.
            _tastaturViewModel.TextEingabeFertig += neuerText => TextUebernehmen(tag, neuerText);
            Global.Overlay.ShowGlobalOverlay(_tastaturViewModel, false, false);
        }

        private void TextUebernehmen(string tag, string text)
        {
            if (SelectedProject == null)
                return;

            switch (tag)
            {
                case "Projektname": SelectedProject.Name = text; break;
                case "Strasse": SelectedProject.Strasse = text; break;
                case "Ort": SelectedProject.Ort = text; break;
                case "Inspekteur": SelectedProject.Inspekteur = text; break;
                case "Auftraggeber": SelectedProject.Auftraggeber = text; break;
                case "Auftragnehmer": SelectedProject.Auftragnehmer = text; break;
            }

            // Saves and raises the change event even if the text was unchanged or the tag matched
            // no case.
            ProjektChanged(true);
        }

        /// <summary>
        /// Lädt neue Hauskoordinaten, wenn die Adresseingabe mit Hauskoordinaten eingeschaltet ist.
        /// </summary>
        public async Task StartHauskoordinatenUpdate()
        {
            // Without the Hauskoordinaten setting, nothing is created or loaded.
            if (Settings.Default.Hauskoordinaten)
            {
                var hauskoordinatenUpdate = new HauskoordinatenUpdateViewModel();
                await hauskoordinatenUpdate.UpdateHauskoordinaten();
            }
        }
        #endregion

        /// <summary>
        /// Die Projektverwaltung ändert Gelöscht/Exportiert, ohne die Liste zu ändern: beim Zeigen neu filtern.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            // Reapplies the filter, so projects exported or deleted elsewhere move to the right
            // list when the tab is shown again.
            NotifyOfPropertyChange(nameof(Projekte));
        }

        protected override void OnDeactivate(bool close)
        {
            // Saves the current selection when the tab is left; the task is not awaited, so base
            // deactivation goes ahead at once.
            _projektManager.Save(SelectedProject);

            base.OnDeactivate(close);
        }
    }
}
