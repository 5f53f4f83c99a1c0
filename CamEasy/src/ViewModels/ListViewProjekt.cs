/*
 * Holds one project's details for display and binding, copying them from a ProjektInfoViewModel
 * when constructed. Every property setter stores its value and then raises a change notification
 * under the property's own name. The constructor picks a localized status text and counts matching
 * subdirectories of the project's temporary path. The progress fields start at zero or false and
 * change only when other code sets them.
 */
using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;

namespace CamEasy.ViewModels
{
    public class ListViewProjekt : Screen
    {
        private string _name;
        private bool _isSelected;
        private string _erstellungsDatum;
        private string _speicherPfad;
        private string _status;
        private int _copiedValue;
        private int _anzahlLeitungen;
        private double _maxCopiedValue;
        private bool _showProgressbar;
        private bool _isExportiert;
        private bool _isGeloescht;
        private string _version; 

        public ListViewProjekt(ProjektInfoViewModel pivm)
        {
            // Fields are assigned directly here, so no change notifications fire for these values;
            // only Status and AnzahlLeitungen below go through their notifying setters.
            _name = pivm.Name;
            // The date is kept as text in day.month.four-digit-year form, so a value assigned
            // later through ErstellungsDatum is stored as given, without this formatting.
            _erstellungsDatum = pivm.ErstellungsDatum.ToString("dd.MM.yyyy");
            _speicherPfad = pivm.SpeicherPfad;
            _isExportiert = pivm.IsExportiert;
            _isGeloescht = pivm.IsGeloescht;
            _version = pivm.Version;

            // Deleted takes precedence over exported, so a project that is both deleted and
            // exported shows the deleted status text.
            if (_isGeloescht)
            {
                Status = pelriRel.App.GetResourceString("s2277");
            }
            else if (_isExportiert)
            {
                Status = pelriRel.App.GetResourceString("s2742");
            }
            else
            {
                Status = pelriRel.App.GetResourceString("s2740");
            }

            // GetDirectories lists only the immediate subdirectories and throws if the temporary
            // path does not exist, so construction fails in that case.
            DirectoryInfo tempInfo = new DirectoryInfo(pivm.TempPath);
            // Counts subdirectories whose names begin with an uppercase "K": with "K1", "K2" and
            // "data" the count is 2, and "k3" would not be counted.
            AnzahlLeitungen = tempInfo.GetDirectories().Where(d => d.Name.StartsWith("K")).Count();
        }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                // No equality check is made, so assigning the current value still raises a
                // notification; the same holds for every setter below.
                NotifyOfPropertyChange("Version");
            }
        }

        public bool IsGeloescht
        {
            get
            {
                return _isGeloescht;
            }
            set
            {
                _isGeloescht = value;
                NotifyOfPropertyChange("IsGeloescht");
            }
        }
        
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange("Name");
            }
        }

        public string ErstellungsDatum
        {
            get { return _erstellungsDatum; }
            set
            {
                _erstellungsDatum = value;
                NotifyOfPropertyChange("ErstellungsDatum");
            }
        }
        

        /// <summary>
        /// Not set by the constructor, so each new instance starts unselected.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange("IsSelected");
            }
        }

        public string SpeicherPfad
        {
            get { return _speicherPfad; }
            set
            {
                _speicherPfad = value;
                NotifyOfPropertyChange("SpeicherPfad");
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyOfPropertyChange("Status");
            }
        }
        
        public int AnzahlLeitungen
        {
            get { return _anzahlLeitungen; }
            set
            {
                _anzahlLeitungen = value;
                NotifyOfPropertyChange("AnzahlLeitungen");
            }
        }

        /// <summary>
        /// CopiedValue is an int while MaxCopiedValue is a double, and neither setter checks the
        /// value against the other.
        /// </summary>
        public int CopiedValue
        {
            get { return _copiedValue; }
            set
            {
                _copiedValue = value;
                NotifyOfPropertyChange("CopiedValue");
            }
        }

        public double MaxCopiedValue
        {
            get { return _maxCopiedValue; }
            set
            {
                _maxCopiedValue = value;
                NotifyOfPropertyChange("MaxCopiedValue");
            }
        }

        public bool ShowProgressbar
        {
            get { return _showProgressbar; }
            set
            {
                _showProgressbar = value;
                NotifyOfPropertyChange("ShowProgressbar");
            }
        }
        

        public bool IsExportiert
        {
            get { return _isExportiert; }
            set
            {
                _isExportiert = value;
                NotifyOfPropertyChange("IsExportiert");
            }
        }
    }
}
