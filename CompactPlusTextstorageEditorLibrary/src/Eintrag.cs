/*
 * Models one named entry that cannot remove itself: its delete command only raises
 * LöscheAktuellesElement, and whoever subscribed does the removal.
 */
using System;
using Utilities.Command;

namespace CompactPlusTextstorageEditorLibrary
{
    // Ein einzelner Eintrag
    // enthält nur eine Bezeichnung
    public class Eintrag
    {
        private string _bez;
        public string Bezeichnung
        { get { return _bez; } set { _bez = value; } }

        public Eintrag() { }

        /// <summary>
        /// Stores the given label as is; null is accepted too.
        /// </summary>
        public Eintrag(string bez)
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
                // Built on first read and reused afterwards, so every binding gets the same
                // command instance.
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
            // With no subscriber attached the null-conditional call does nothing.
            LöscheAktuellesElement?.Invoke();
        }
    }
}
