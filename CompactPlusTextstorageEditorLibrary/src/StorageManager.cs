/*
 * Root object holding the list of Storage objects; the XmlInclude attributes tell XmlSerializer
 * about the Storage, Gruppe and Eintrag types it meets in this tree.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Utilities.Command;

namespace CompactPlusTextstorageEditorLibrary
{
    [XmlInclude(typeof(Gruppe))]
    [XmlInclude(typeof(Eintrag))]
    [XmlInclude(typeof(Storage))]
    public class StorageManager
    {
        // Der StorageManager enhält eine Liste aus Storages
        private ObservableCollection<Storage> _storages;

        public ObservableCollection<Storage> Storages { get => _storages; set => _storages = value; }

        public StorageManager()
        {
            _storages = new ObservableCollection<Storage>();
        }
    }
}
