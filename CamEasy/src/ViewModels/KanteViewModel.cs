/*
 * Backs the list of Kanten: loads them through KantenManager into a view sorted by
 * ErstellungsDatum and keeps one selected Kante, saving the previous one when the selection
 * changes. Selection and renames are reported through SelectedKanteChanged and KanteNameChanged. A
 * new Kante is created and selected first, then named through a keyboard overlay whose Text
 * changes rename it and whose cancel deletes it without asking; any other deletion goes through a
 * yes/no message. Diameter and material choices depend on Settings.Default.Sprache.
 * UntersuchungPlayViewModel plays the selected Kante's video and is hidden again on its Collapse
 * event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using Action = System.Action;
using CamEasy.Kante;
using CamEasy.Properties;
using System;
using Settings = CamEasy.Properties.Settings;
using Utilities.Logging;
using static System.Net.Mime.MediaTypeNames;
using System.Timers;
using CamEasy.Untersuchung;
using System.Threading.Tasks;
using pelriRel;
using System.ComponentModel;
using System.Linq.Expressions;
using Easy;
using LiveVideoProviderManager;

namespace CamEasy.ViewModels
{
    public class KanteViewModel : Screen
    {
        #region Variables
        /// <summary>
        /// Loads, creates, saves and deletes Kanten; ReloadKanten, CanAddKante, Save and the
        /// deletion handler check it for null.
        /// </summary>
        KantenManager _kantenManager;

        KanteInfoViewModel _selectedKante;
        public bool ProjektArchivVisible
        {
            get { return _projektArchivVisible; }
            set
            {
                if (value != _projektArchivVisible)
                {
                    _projektArchivVisible = value;
                    NotifyOfPropertyChange("ProjektArchivVisible");
                }
            }
        }
        private bool _projektArchivVisible;

        /// <summary>
        /// Null until ReloadKanten has run; the setter does not notify, so ReloadKanten raises the
        /// change itself.
        /// </summary>
        public ICollectionView Kanten { get; internal set; }

        KanteInfoViewModel _lastSelectedKante;

        bool _isEnabled;

        UntersuchungPlayViewModel _untersuchungPlayViewModel;

        bool _showUntersuchungPlayViewModel;

        private TextTastaturViewModel _tastaturViewModel;


        /// <summary>
        /// Diameter labels offered for selection; the constructor picks one of the three lists by
        /// language.
        /// </summary>
        private List<string> _durchmesserListeStandard = new List<string>() { "40mm", "50mm", "60mm", "70mm", "90mm", "100mm", "110mm", "125mm", "150mm", "160mm", "200mm", "250mm", "300mm", "350mm", "400mm" };

        private List<string> _durchmesserListeFI = new List<string>() { "25mm", "32mm", "75mm", "100mm", "110mm", "125mm", "150mm", "160mm", "200mm", "225mm", "250mm", "300mm", "315mm" };

        private List<string> _durchmesserListeNL = new List<string>() { "40mm", "50mm", "60mm", "70mm", "75mm", "80mm", "90mm", "100mm", "110mm", "125mm", "150mm", "160mm", "200mm", "250mm", "300mm", "350mm", "400mm" };

        /// <summary>
        /// Each entry pairs a Kürzel with a display text; the last entry has an empty Kürzel.
        /// </summary>
        private List<Easy.DTO.Material> _materialListeStandard = new List<Easy.DTO.Material>() {
            new Easy.DTO.Material("PVC",App.GetResourceString("s2532")),
            new Easy.DTO.Material("STZ", App.GetResourceString("s2550")),
            new Easy.DTO.Material("GG", App.GetResourceString("s2534")),
            new Easy.DTO.Material("B", App.GetResourceString("s2533")),
            new Easy.DTO.Material("PP",  App.GetResourceString("s2535")),
            new Easy.DTO.Material("AZ", App.GetResourceString("s2554")),
            new Easy.DTO.Material("CNS", App.GetResourceString("s2555")),
            new Easy.DTO.Material("FZ", App.GetResourceString("s2556")),
            new Easy.DTO.Material("GFK",  App.GetResourceString("s2557")),
            new Easy.DTO.Material("GGG", App.GetResourceString("s2558")),
            new Easy.DTO.Material("BS", App.GetResourceString("s2559")),
            new Easy.DTO.Material("EIS",  App.GetResourceString("s2560")),
            new Easy.DTO.Material("KST", App.GetResourceString("s2561")),
            new Easy.DTO.Material("MA", App.GetResourceString("s2562")),
            new Easy.DTO.Material("MIX", App.GetResourceString("s2563")),
            new Easy.DTO.Material("OB", App.GetResourceString("s2564")),
            new Easy.DTO.Material("P",  App.GetResourceString("s2565")),
            new Easy.DTO.Material("PC", App.GetResourceString("s2566")),
            new Easy.DTO.Material("PCC", App.GetResourceString("s2567")),
            new Easy.DTO.Material("PEHD", App.GetResourceString("s2568")),
            new Easy.DTO.Material("PH", App.GetResourceString("s2569")),
            new Easy.DTO.Material("PHB", App.GetResourceString("s2570")),
            new Easy.DTO.Material("PVCU", App.GetResourceString("s2571")),
            new Easy.DTO.Material("SPB", App.GetResourceString("s2572")),
            new Easy.DTO.Material("ST", App.GetResourceString("s2573")),
            new Easy.DTO.Material("STB", App.GetResourceString("s2574")),
            new Easy.DTO.Material("",App.GetResourceString("s1301")) };

        /// <summary>
        /// Several entries here share the empty Kürzel, so matching by Kürzel in
        /// SetzeMaterialUndAbwasserArt can only ever find the first of them, Ruukku.
        /// </summary>
        private List<Easy.DTO.Material> _materialListeFI = new List<Easy.DTO.Material>() {
            new Easy.DTO.Material("P","Muovi"),
            new Easy.DTO.Material("PVC","PVC"),
            new Easy.DTO.Material("B","Betoni"),
            new Easy.DTO.Material("GG","Valurauta"),
            new Easy.DTO.Material("SS","Haponkestävä teräs"),
            new Easy.DTO.Material("ST","Teräs"),
            new Easy.DTO.Material("PEHD","PEH"),
            new Easy.DTO.Material("","Ruukku"),
            new Easy.DTO.Material("","Sukkasujutus"),
            new Easy.DTO.Material("","Pätkäsujutus"),
            new Easy.DTO.Material("","Pitkäsujutus"),
            new Easy.DTO.Material("","Ruiskupinnoitus"),
            new Easy.DTO.Material("","Sujutettu")
        };

        private List<Easy.DTO.Material> _materialListeNL = new List<Easy.DTO.Material>() {
            new Easy.DTO.Material("PVC",App.GetResourceString("s2532")),
            new Easy.DTO.Material("STZ", App.GetResourceString("s2550")),
            new Easy.DTO.Material("GG", App.GetResourceString("s2534")),
            new Easy.DTO.Material("B", App.GetResourceString("s2533")),
            new Easy.DTO.Material("PP",  App.GetResourceString("s2535")),
            new Easy.DTO.Material("AZ", App.GetResourceString("s2554")),
            new Easy.DTO.Material("CNS", App.GetResourceString("s2555")),
            new Easy.DTO.Material("FZ", App.GetResourceString("s2556")),
            new Easy.DTO.Material("GFK",  App.GetResourceString("s2557")),
            new Easy.DTO.Material("GGG", App.GetResourceString("s2558")),
            new Easy.DTO.Material("BS", App.GetResourceString("s2559")),
            new Easy.DTO.Material("EIS",  App.GetResourceString("s2560")),
            new Easy.DTO.Material("KST", App.GetResourceString("s2561")),
            new Easy.DTO.Material("MA", App.GetResourceString("s2562")),
            new Easy.DTO.Material("MIX", App.GetResourceString("s2563")),
            new Easy.DTO.Material("OB", App.GetResourceString("s2564")),
            new Easy.DTO.Material("P",  App.GetResourceString("s2565")),
            new Easy.DTO.Material("PC", App.GetResourceString("s2566")),
            new Easy.DTO.Material("PCC", App.GetResourceString("s2567")),
            new Easy.DTO.Material("PEHD", App.GetResourceString("s2568")),
            new Easy.DTO.Material("PH", App.GetResourceString("s2569")),
            new Easy.DTO.Material("PHB", App.GetResourceString("s2570")),
            new Easy.DTO.Material("PVCU", App.GetResourceString("s2571")),
            new Easy.DTO.Material("SPB", App.GetResourceString("s2572")),
            new Easy.DTO.Material("ST", App.GetResourceString("s2573")),
            new Easy.DTO.Material("STB", App.GetResourceString("s2574")),
            new Easy.DTO.Material("",App.GetResourceString("s1301")),
            new Easy.DTO.Material("","Gebakken Klei (Gres)") };


        public List<string> DurchmesserListe { get; private set; }

        public List<Easy.DTO.Material> MaterialListe { get; private set; }

        /// <summary>
        /// The same list for every language.
        /// </summary>
        public List<Easy.DTO.AbwasserArt> AbwasserArtListe { get; } = new List<Easy.DTO.AbwasserArt>()
        {
            new Easy.DTO.AbwasserArt("RW", App.GetResourceString("s1303")),
            new Easy.DTO.AbwasserArt("SW", App.GetResourceString("s1304")),
            new Easy.DTO.AbwasserArt("MW", App.GetResourceString("s1302")),
            new Easy.DTO.AbwasserArt("SS" , App.GetResourceString("s1301"))
        };
        #endregion

        public KanteViewModel(KantenManager kantenManager, UntersuchungPlayViewModel untersuchungPlayViewModel)
        {
            // FI and NL get their own lists; any other value falls back to the standard lists.
            switch (Settings.Default.Sprache)
            {
                case "FI":
                    DurchmesserListe = _durchmesserListeFI;
                    MaterialListe = _materialListeFI;
                    break;
                case "NL":
                    DurchmesserListe = _durchmesserListeNL;
                    MaterialListe = _materialListeNL;
                    break;
                default:
                    DurchmesserListe = _durchmesserListeStandard;
                    MaterialListe = _materialListeStandard;
                    break;
            }
            _kantenManager = kantenManager;
            _untersuchungPlayViewModel = untersuchungPlayViewModel;
            _untersuchungPlayViewModel.Collapse += _untersuchungPlayViewModel_Collapse;

            // Created once and reused for every new Kante; AddKante resets its text and shift
            // state each time.
            _tastaturViewModel = new TextTastaturViewModel(App.GetResourceString("s696"), "", "",true,"Kantename");
            _tastaturViewModel.PropertyChanged += _tastaturViewModel_PropertyChanged;
            _tastaturViewModel.TextEingabeAbbruch += _tastaturViewModel_TextEingabeAbbruch;

        }



        private void _tastaturViewModel_TextEingabeAbbruch()
        {
            // Cancelling the name entry deletes the selected Kante through the forced path,
            // without the confirmation question.
            if (SelectedKante != null)
                EntferneAktuellesElement(true);
        }

        private void SetzeMaterialUndAbwasserArt()
        {
            // Replaces the Kante's Material and Nutzung with the entry of the current lists that
            // has the same Kürzel, so the Kante refers to an instance the list offers. No match
            // gives null: a Kante with Material SS loses its material under the standard list,
            // since only the FI list holds SS.
            if (SelectedKante != null)
            {
                if (SelectedKante.Material!=null)
                    SelectedKante.Material = MaterialListe.Where(ml => ml.Kürzel == SelectedKante.Material.Kürzel).FirstOrDefault();
                if (SelectedKante.Nutzung!=null)
                    SelectedKante.Nutzung = AbwasserArtListe.Where(al => al.Kürzel == SelectedKante.Nutzung.Kürzel).FirstOrDefault();

            }
        }


        private void _tastaturViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                // Every Text change of the keyboard becomes the selected Kante's name and is
                // passed on through KanteNameChanged.
                SelectedKante.Name = ((TextTastaturViewModel)sender).Text;
                KanteNameChanged?.Invoke(SelectedKante, SelectedKante.Name);
            }
        }

        private void _untersuchungPlayViewModel_Collapse()
        {
            // Hides the player whenever it raises Collapse.
            ShowUntersuchungPlayViewModel = false;
        }

        protected override void OnActivate()
        {
            // Saves the current selection before the screen is activated.
            Save();

            base.OnActivate();
        }


        protected override void OnDeactivate(bool close)
        {
            Save();

            // The player is hidden whenever this screen is left.
            ShowUntersuchungPlayViewModel = false;

            base.OnDeactivate(close);
        }

        #region Events
        /// <summary>
        /// this event is raised when another kante was selected
        /// the attribute controls if the kanteninformation get notified
        /// </summary>
        public event Action<KanteInfoViewModel, bool?> SelectedKanteChanged;

        /// <summary>
        /// Raised with the Kante and its new name each time the keyboard text renames it.
        /// </summary>
        public event Action<KanteInfoViewModel, string> KanteNameChanged;
        #endregion

        #region Methoden
        public async Task ReloadKanten()
        {
            if (_kantenManager != null)
            {
                await _kantenManager.LoadKanten();

                Kanten = CollectionViewSource.GetDefaultView(_kantenManager.Kanten);
                // The default view of the manager's collection is sorted ascending by
                // ErstellungsDatum, so the oldest Kante comes first.
                Kanten.SortDescriptions.Add(new SortDescription("ErstellungsDatum", ListSortDirection.Ascending));

                NotifyOfPropertyChange("Kanten");
            }
        }
        #endregion

        #region Auswahl (=> Hauptmenü)
        public override string DisplayName
        {
            get
            {
                // Shows the selected Kante's name, otherwise the s1200 resource text; the empty
                // setter discards assigned values, so the title always follows the selection.
                if (SelectedKante != null)
                    return SelectedKante.Name;
                return App.GetResourceString("s1200");
            }
            set
            {
            }
        }

        public int IconNr => 2;

        public bool CanDeleteKante
        {
            get
            {
                if (SelectedKante != null)
                    return true;

                return false;
            }
        }

        public bool CanEntferneAktuellesElement
        {
            get
            {
                // Deletion is blocked while the player is shown; ShowUntersuchungPlayViewModel
                // raises this property's change.
                if (ShowUntersuchungPlayViewModel)
                    return false;

                return true;
            }
        }

        public bool CanAddKante
        {
            get
            {
                // False while no manager is set; otherwise the manager decides.
                return _kantenManager != null && _kantenManager.CanAddKante;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyOfPropertyChange("IsEnabled");
                }
            }
        }

        public bool IsKanteSelected
        {
            get
            {
                // True only for a selected Kante with no created video; it is false for a Kante
                // whose VideoAngelegt is set.
                if (SelectedKante != null && !SelectedKante.VideoAngelegt)
                    return true;

                return false;
            }
        }
        #endregion

        #region Properties
        public UntersuchungViewModel Untersuchung
        {
            get
            {
                return _selectedKante.Untersuchung;
            }
            set
            {
                _selectedKante.Untersuchung = value;
            }
        }
        public KanteInfoViewModel SelectedKante
        {
            get
            {
                return _selectedKante;
            }
            set
            {
                if (_selectedKante != value)
                {
                    // The outgoing Kante is saved unless it is marked deleted, so a deleted Kante
                    // is not written back when the selection moves away.
                    if (SelectedKante != null && !SelectedKante.IsGeloescht)
                    {
                        // save last selected item!
                        _kantenManager.Save(SelectedKante);
                    }

                    _selectedKante = value;
                    // Also refreshes the properties that derive from the selection.
                    NotifyOfPropertyChange("SelectedKante");
                    NotifyOfPropertyChange("CanDeleteKante");
                    NotifyOfPropertyChange("IsKanteSelected");
                    NotifyOfPropertyChange("DisplayName");

                    // Subscribers get true only for a Kante without video; null, or a Kante with
                    // video, gives false. For a non-null Kante, KanteChanged(true) then saves it
                    // and raises SelectedKanteChanged a second time with null, so handlers see two
                    // calls.
                    if (_selectedKante == null)
                    {
                        SelectedKanteChanged?.Invoke(value, false);
                    }
                    else
                    {
                        if (SelectedKante.VideoAngelegt)
                        {
                            SelectedKanteChanged?.Invoke(value, false);
                        }
                        else
                        {
                            SelectedKanteChanged?.Invoke(value, true);
                        }
                        KanteChanged(true);
                    }
                    // Runs after the events, so handlers see the Kante before its Material and
                    // Nutzung are matched to the current lists.
                    SetzeMaterialUndAbwasserArt();
                }
            }
        }

        public UntersuchungPlayViewModel UntersuchungPlayViewModel
        {
            get
            {
                return _untersuchungPlayViewModel;
            }
            set
            {
                if (_untersuchungPlayViewModel != value)
                {
                    _untersuchungPlayViewModel = value;
                    NotifyOfPropertyChange("UntersuchungPlayViewModel");
                }
            }
        }


        public bool ShowUntersuchungPlayViewModel
        {
            get
            {
                return _showUntersuchungPlayViewModel;
            }
            set
            {
                if (_showUntersuchungPlayViewModel != value)
                {
                    _showUntersuchungPlayViewModel = value;
                    NotifyOfPropertyChange("ShowUntersuchungPlayViewModel");
                    // CanEntferneAktuellesElement depends on this flag, so its change is raised
                    // too.
                    NotifyOfPropertyChange("CanEntferneAktuellesElement");
                }
            }
        }

        #endregion

        #region CanMethoden
        public void AddKante()
        {
            // Goes through the SelectedKante setter, which saves the previous Kante and announces
            // the new one before naming starts.
            SelectedKante = _kantenManager.CreateNewKante();
            _tastaturViewModel.Text = "";
            // For HE, shift and caps lock are switched off; for every other language shift starts
            // pressed.
            if (Settings.Default != null && Settings.Default != null && Properties.Settings.Default.Sprache == "HE")
            {
                _tastaturViewModel.TextTastaturVM.TastaturViewModel.ShiftPressed = false;
                _tastaturViewModel.TextTastaturVM.TastaturViewModel.IsCapsLock = false;
            }
            else
                _tastaturViewModel.TextTastaturVM.TastaturViewModel.ShiftPressed = true;
            // From here the keyboard's Text and cancel handlers above either name the new Kante or
            // delete it.
            Global.Overlay.ShowGlobalOverlay(_tastaturViewModel, false, false);
        }

        void EntferneAktuellesElement(bool forceDelete = false)
        {
            // forceDelete skips the question and acts as if the user had confirmed.
            if (forceDelete)
            {
                MeldungViewModel_ResultChanged(true);
                return;
            }

            // With no argument C# picks the parameterless public overload, since it prefers a
            // candidate that needs no default parameter, so this path asks first.
            EntferneAktuellesElement();
        }

        public void EntferneAktuellesElement()
        {
            Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, App.GetResourceString("s2493"));

            // Subscribed once per question; the handler unsubscribes after any answer, so one
            // answer leads to at most one deletion.
            Global.MeldungViewModel.ResultChanged += MeldungViewModel_ResultChanged;
        }

        void MeldungViewModel_ResultChanged(bool obj)
        {
            if (obj && SelectedKante != null)
            {
                // IsGeloescht is set before Delete, so the SelectedKante setter will not save this
                // Kante again when the selection later moves away; the player releases its media
                // before the Kante is deleted.
                SelectedKante.IsGeloescht = true;

                UntersuchungPlayViewModel.MediaElementUnloaded();

                _kantenManager?.Delete(SelectedKante);
            }

            // Runs for every answer, also on the forced path where nothing was subscribed;
            // removing a delegate that is not attached does nothing.
            Global.MeldungViewModel.ResultChanged -= MeldungViewModel_ResultChanged;
        }

        void Save()
        {
            // Called on activation and deactivation; without a manager nothing is saved.
            if (_kantenManager != null)
            {
                _kantenManager.Save(SelectedKante);
            }
        }

        public void PlayVideo()
        {
            // The player is shown first, which also disables deletion through
            // CanEntferneAktuellesElement.
            ShowUntersuchungPlayViewModel = true;

            UntersuchungPlayViewModel.Play();

            KanteChanged();
        }


        internal void KanteChanged(bool save = false)
        {
            if(save)
            {
                // Waits at most 1000 ms for the save; if it takes longer, the caller continues
                // while the save still runs.
                _kantenManager.Save(SelectedKante).Wait(1000);
            }

            if (SelectedKante != null)
            {
                _lastSelectedKante = SelectedKante;
                // Null as the second argument marks a plain change notice, unlike the true or
                // false sent on a selection change.
                SelectedKanteChanged?.Invoke(SelectedKante, null);
            }
               
            NotifyOfPropertyChange("DisplayName");
        }

        #endregion

        public void Hinzufuegen()
        {
            // A Kante is created only when the local root directory exists; otherwise an error
            // message is shown and nothing else changes.
            if (System.IO.Directory.Exists(Global.Paths.LOCAL_ROOT))
            {
                AddKante();
            }
            else
            {
                Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s2491"));
            }
        }

        public event Action LiveTabAktivieren;

        public void AktiviereLiveTab()
        {
            // The live tab is requested only while a Kante is selected.
            if (SelectedKante != null)
                LiveTabAktivieren?.Invoke();
        }

        internal void ClearLastSelectedKante()
        {
            this._lastSelectedKante = null;
        }

        internal void UpdateSelectedKante()
        {
            // Re-announces the current selection with false; SelectedKante may be null here.
            SelectedKanteChanged?.Invoke(this.SelectedKante, false);
        }
    }
}
