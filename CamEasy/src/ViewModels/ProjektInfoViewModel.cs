/*
 * Ein Projekt (Projekt.pid, Easy.DTO.ProjektInfo) als bindbares Objekt. SpeicherPfad ist relativ zu
 * Global.Paths.LOCAL_ROOT; TempPath ist der volle Ordner, in dem das Projekt gerade liegt (lokal oder
 * auf dem USB-Stick). Jede Änderung eines gespeicherten Werts setzt HasChanges, ProjektManager.Save
 * schreibt dann die Datei und setzt es zurück.
 */
using CamEasy.Helpers;
using Easy.DTO;
using System;

namespace CamEasy.ViewModels
{
    /// <summary>
    /// Of the settable values, all but SpeicherPfad, ErstellungsDatum and Version call
    /// SetHasChanges, so changing only those three does not mark the project as changed.
    /// </summary>
    public class ProjektInfoViewModel : PropertyChangedHelper
    {
        private string _name;
        private string _strasse;
        private string _ort;
        private bool _kannNameVeraendertWerden;
        private string _speicherPfad;
        private DateTime _erstellungsDatum;
        private string _inspekteur;
        private string _auftraggeber;
        private string _auftragnehmer;
        private double _utmO;
        private double _utmN;
        private bool _isNachträglichEinschreiben;
        private bool _isExportiert;
        private bool _isGeloescht;
        private string _version;

        #region Properties
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Assigning an equal value does nothing: no HasChanges and no event. String !=
                // compares content, so assigning "Musterweg" over "Musterweg" leaves HasChanges
                // false.
                if (_name != value)
                {
                    _name = value;
                    // HasChanges is set before the notification, so a handler that reacts to the
                    // property change already sees it as true.
                    SetHasChanges();
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Strasse
        {
            get
            {
                return _strasse;
            }
            set
            {
                if (_strasse != value)
                {
                    _strasse = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Strasse));
                }
            }
        }

        public string Ort
        {
            get
            {
                return _ort;
            }
            set
            {
                if (_ort != value)
                {
                    _ort = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Ort));
                }
            }
        }

        /// <summary>
        /// Counts as a change like the texts; ProjektViewModel.BearbeiteText reads this flag and
        /// refuses to open the name keyboard when it is false.
        /// </summary>
        public bool KannNameVeraendertWerden
        {
            get
            {
                return _kannNameVeraendertWerden;
            }
            set
            {
                if (_kannNameVeraendertWerden != value)
                {
                    _kannNameVeraendertWerden = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(KannNameVeraendertWerden));
                }
            }
        }

        /// <summary>
        /// Raises only the notification, without SetHasChanges, so moving a project to another path
        /// does not by itself make ProjektManager.Save treat it as changed.
        /// </summary>
        public string SpeicherPfad
        {
            get
            {
                return _speicherPfad;
            }
            set
            {
                if (_speicherPfad != value)
                {
                    _speicherPfad = value;
                    OnPropertyChanged(nameof(SpeicherPfad));
                }
            }
        }

        /// <summary>
        /// Also leaves HasChanges alone; DateTime != compares ticks, so even a one-tick difference
        /// raises the notification.
        /// </summary>
        public DateTime ErstellungsDatum
        {
            get
            {
                return _erstellungsDatum;
            }
            set
            {
                if (_erstellungsDatum != value)
                {
                    _erstellungsDatum = value;
                    OnPropertyChanged(nameof(ErstellungsDatum));
                }
            }
        }

        public string Inspekteur
        {
            get
            {
                return _inspekteur;
            }
            set
            {
                if (_inspekteur != value)
                {
                    _inspekteur = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Inspekteur));
                }
            }
        }

        public string Auftraggeber
        {
            get
            {
                return _auftraggeber;
            }
            set
            {
                if (_auftraggeber != value)
                {
                    _auftraggeber = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Auftraggeber));
                }
            }
        }

        public string Auftragnehmer
        {
            get
            {
                return _auftragnehmer;
            }
            set
            {
                if (_auftragnehmer != value)
                {
                    _auftragnehmer = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Auftragnehmer));
                }
            }
        }

        /// <summary>
        /// Double != is used, so NaN never equals itself: assigning NaN again marks a change and
        /// raises the event every time.
        /// </summary>
        public double UtmO
        {
            get
            {
                return _utmO;
            }
            set
            {
                if (_utmO != value)
                {
                    _utmO = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(UtmO));
                }
            }
        }

        public double UtmN
        {
            get
            {
                return _utmN;
            }
            set
            {
                if (_utmN != value)
                {
                    _utmN = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(UtmN));
                }
            }
        }

        /// <summary>
        /// Set through ProjektartAuswahlViewModel.ResultChanged when a new project is created,
        /// which marks it as changed before its first save with that value.
        /// </summary>
        public bool IsNachträglichEinschreiben
        {
            get
            {
                return _isNachträglichEinschreiben;
            }
            set
            {
                if (_isNachträglichEinschreiben != value)
                {
                    _isNachträglichEinschreiben = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(IsNachträglichEinschreiben));
                }
            }
        }

        /// <summary>
        /// Together with IsGeloescht, this decides which list of ProjektViewModel.Projekte shows
        /// the project: exported ones appear only in the archive, deleted ones in neither list.
        /// </summary>
        public bool IsExportiert
        {
            get
            {
                return _isExportiert;
            }
            set
            {
                if (_isExportiert != value)
                {
                    _isExportiert = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(IsExportiert));
                }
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
                if (_isGeloescht != value)
                {
                    _isGeloescht = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(IsGeloescht));
                }
            }
        }

        /// <summary>
        /// Like SpeicherPfad, this raises only the notification and does not set HasChanges.
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    OnPropertyChanged(nameof(Version));
                }
            }
        }

        /// <summary>
        /// Voller Pfad des Projektordners.
        /// </summary>
        public string TempPath { get; internal set; }

        /// <summary>
        /// Plain auto-property without notification, so bindings do not see it change;
        /// SetHasChanges only ever sets it to true, and clearing it is left to the caller.
        /// </summary>
        public bool HasChanges { get; set; }
        #endregion Properties

        /// <summary>
        /// Copies through the setters, so each non-empty value sets HasChanges and raises its event
        /// along the way; the reset at the end must stay the last step.
        /// </summary>
        public ProjektInfoViewModel(ProjektInfo p)
        {
            Name = p.Name;
            Strasse = p.Strasse;
            Ort = p.Ort;
            KannNameVeraendertWerden = p.KannNameVeraendertWerden;
            SpeicherPfad = p.SpeicherPfad;
            ErstellungsDatum = p.ErstellungsDatum;
            Inspekteur = p.Inspekteur;
            Auftraggeber = p.Auftraggeber;
            Auftragnehmer = p.Auftragnehmer;
            UtmO = p.UtmO;
            UtmN = p.UtmN;
            IsNachträglichEinschreiben = p.IsNachträglichEinschreiben;
            IsExportiert = p.IsExportiert;
            IsGeloescht = p.IsGeloescht;
            Version = p.Version;
            // Undoes the HasChanges set by the assignments above, so a freshly loaded project
            // starts unchanged.
            HasChanges = false;
        }

        /// <summary>
        /// Builds a new DTO on each call from the fifteen stored values; TempPath and HasChanges
        /// are not part of it, so a round trip through ProjektInfo loses them.
        /// </summary>
        internal ProjektInfo ToProjektInfo()
        {
            return new ProjektInfo()
            {
                Name = Name,
                Strasse = Strasse,
                Ort = Ort,
                KannNameVeraendertWerden = KannNameVeraendertWerden,
                SpeicherPfad = SpeicherPfad,
                ErstellungsDatum = ErstellungsDatum,
                Inspekteur = Inspekteur,
                Auftraggeber = Auftraggeber,
                Auftragnehmer = Auftragnehmer,
                UtmO = UtmO,
                UtmN = UtmN,
                IsNachträglichEinschreiben = IsNachträglichEinschreiben,
                IsExportiert = IsExportiert,
                IsGeloescht = IsGeloescht,
                Version = Version
            };
        }

        private void SetHasChanges()
        {
            HasChanges = true;
        }
    }
}
