/*
 * Models a named group of Eintrag objects kept in an ObservableCollection, so adding or removing
 * entries raises collection-change notifications. Like Eintrag, the group does not delete itself:
 * its command raises LöscheAktuellesElement and the subscriber decides what to remove.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Utilities.Command;

namespace CompactPlusTextstorageEditorLibrary
{
    public class Gruppe
    {
        // Eine Gruppe enthält er eine Bezeichnung und eine Liste an Einträgen
        private string _bezeichnung;
        private ObservableCollection<Eintrag> _einträge;

        public string Bezeichnung
        { get { return _bezeichnung; } set { _bezeichnung = value; } }

        public ObservableCollection<Eintrag> Einträge
        { get { return _einträge; } set { _einträge = value; } }

        public Gruppe()
        {
            // The parameterless and label constructors both start with an empty list, so Einträge
            // is not null after either.
            _einträge = new ObservableCollection<Eintrag>();
        }

        public Gruppe(string bez) : this()
        {
            _bezeichnung = bez;
        }

        /// <summary>
        /// Keeps the caller's collection instance rather than a copy, so changes made through
        /// either reference are seen by both; it skips this(), so passing null leaves Einträge
        /// null.
        /// </summary>
        public Gruppe(ObservableCollection<Eintrag> einträge, string bez)
        {
            _einträge = einträge;
            _bezeichnung = bez;
        }

        private void Add(Eintrag eintrag)
        {
            _einträge.Add(eintrag);
        }

        private void Delete(Eintrag eintrag)
        {
            // Remove takes out the first matching entry and leaves the list unchanged if it is
            // absent.
            _einträge.Remove(eintrag);
        }

        // Methoden zum Löschen des aktuellen Eintrages 
        public event Action LöscheAktuellesElement;

        private DelegateCommand _dcDeleteAktElement;
        public DelegateCommand DcDeleteAktElement
        {
            get
            {
                // Created once on first access and cached in the field.
                if (_dcDeleteAktElement == null)
                {
                    _dcDeleteAktElement = new DelegateCommand(this.DcDeleteAktElementExecute, this.DcDeleteAktElementCanExecute);
                }
                return _dcDeleteAktElement;
            }
        }
        private bool DcDeleteAktElementCanExecute(object o)
        {
            return true;
        }
        private void DcDeleteAktElementExecute(object o)
        {
            LöscheAktuellesElement?.Invoke();
        }
    }
}
