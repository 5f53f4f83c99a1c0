/*
 * Lets the user pick one storage from the SchadenskatalogManager by its Bezeichnung. Aktualisieren
 * copies the names and preselects the first. Ok writes the storage with the selected name to the
 * manager's currentStorage and closes. Abbruch only sets IstAbgebrochen and closes.
 */
using Easy.DTO;
using System.Collections.Generic;
using Caliburn.Micro;
using CamEasy.UserControls;
using System.Windows;
using CamEasy.Schadenskatalog;


namespace CamEasy.ViewModels
{
    public class NormAuswahlViewModel : ScreenWithOverlay
    {
        public string CurrentStorage { get; set; }
        public List<string> StorageList { get; set; } = new List<string>();
        public string TextStoragePath { get; set; }
        public bool IstAbgebrochen { get; set; }

        SchadenskatalogManager _schadenskatalogManager;

        public NormAuswahlViewModel(SchadenskatalogManager schadenskatalogManager)
        {
            _schadenskatalogManager = schadenskatalogManager;
            Aktualisieren(_schadenskatalogManager);
        }

        public void Abbruch()
        {
            IstAbgebrochen = true;
            TryClose();
        }

        /// <summary>
        /// With no selection, or a name that no storage has, Ok neither assigns nor closes.
        /// Storages are matched by name, so with duplicate names the last match stays assigned.
        /// </summary>
        public void Ok()
        {
            if (CurrentStorage != null)
            {
                foreach (Storage storage in _schadenskatalogManager.StorageList)
                {
                    if (storage.Bezeichnung == CurrentStorage)
                    {
                        _schadenskatalogManager.currentStorage = storage;
                        TryClose();
                    }
                }
            }
        }
        public void Aktualisieren(SchadenskatalogManager schadenskatalogManager)
        {
            // Clears before filling so repeated calls do not duplicate names; with an empty list,
            // CurrentStorage keeps its previous value.
            StorageList.Clear();
            foreach (Storage storage in schadenskatalogManager.StorageList)
            {
                StorageList.Add(storage.Bezeichnung);
                NotifyOfPropertyChange(nameof(StorageList));
            }
            if (StorageList?.Count > 0)
                CurrentStorage = StorageList[0];
        }
    }
}
