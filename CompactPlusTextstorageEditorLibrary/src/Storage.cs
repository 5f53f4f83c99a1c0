/*
 * Models one named storage made of Gruppe objects, the level above Gruppe and Eintrag. Both
 * constructors start the group list empty, and deletion follows the same pattern as below: the
 * command only raises LöscheAktuellesElement and leaves the removal to a subscriber.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Utilities.Command;

namespace CompactPlusTextstorageEditorLibrary
{
    public class Storage
    {
        // Ein Storage ist eine Liste aus Gruppen und eine Bezeichnung
        private ObservableCollection<Gruppe> _gruppen;
        private string _bez;

        public ObservableCollection<Gruppe> Gruppen
        { get { return _gruppen; } set { _gruppen = value; } }

        public string Bezeichnung
        { get { return _bez; } set { _bez = value; } }

        public Storage() 
        {
            _gruppen = new ObservableCollection<Gruppe>();
        }

        public Storage(string bez) : this()
        {
            _bez = bez;
        }

        // Methoden zum Löschen des aktuellen Eintrages 
        public event Action LöscheAktuellesElement;

        private DelegateCommand _dcDeleteAktElement;
        public DelegateCommand DcDeleteAktElement
        {
            get
            {
                if (_dcDeleteAktElement == null)
                {
                    _dcDeleteAktElement = new DelegateCommand(this.DcDeleteAktElementExecute, this.DcDeleteAktElementCanExecute);
                }
                return _dcDeleteAktElement;
            }
        }
        private bool DcDeleteAktElementCanExecute(object o)
        {
            // Deletion is never disabled, whatever parameter arrives.
            return true;
        }
        private void DcDeleteAktElementExecute(object o)
        {
            LöscheAktuellesElement?.Invoke();
        }
    }
}
