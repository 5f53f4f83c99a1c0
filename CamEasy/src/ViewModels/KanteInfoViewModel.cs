/*
 * Wraps a KantenInfo record for editing and tracks whether any user-editable value has changed
 * since it was loaded. The constructor copies every field from the record through the property
 * setters. Most setters mark the model as changed, so HasChanges is set back to false only at the
 * end. Name, Material, VideoAngelegt, Durchmesser, KannNameVeraendertWerden and Nutzung count as
 * edits. SpeicherPfad and ErstellungsDatum only raise change notification and never set
 * HasChanges.
 */
using CamEasy.Helpers;
using Easy.DTO;
using System;

namespace CamEasy.ViewModels
{
    public class KanteInfoViewModel : PropertyChangedHelper
    {
        private string _name;
        private Material _material;
        private string _durchmesser;
        private bool _kannNameVeraendertWerden;
        private string _speicherPfad;
        private DateTime _erstellungsDatum;
        private bool _videoAngelegt;
        private AbwasserArt _nutzung;

        #region Properties
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Setting the same name again neither marks a change nor raises a notification,
                // and this pattern holds for every guarded setter in this class.
                if (_name != value)
                {
                    _name = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public bool CanEntferneAktuellesElement => true;

        /// <summary>
        /// Set only from this assembly; this class never reads it.
        /// </summary>
        public bool IsGeloescht { get; internal set; }

        public Material Material
        {
            get
            {
                return _material;
            }
            set
            {
                // Uses the != operator of Material, so what counts as a change follows that type's
                // equality.
                if (_material != value)
                {
                    _material = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Material));
                }
            }
        }

        public bool VideoAngelegt
        {
            get
            {
                return _videoAngelegt;
            }
            set
            {
                if (_videoAngelegt != value)
                {
                    _videoAngelegt = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(VideoAngelegt));
                }
            }
        }

        public string Durchmesser
        {
            get
            {
                return _durchmesser;
            }
            set
            {
                if (_durchmesser != value)
                {
                    _durchmesser = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Durchmesser));
                }
            }
        }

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

        public string SpeicherPfad
        {
            get
            {
                return _speicherPfad;
            }
            // Changing the storage path does not count as an edit, so HasChanges stays as it was.
            set
            {
                if (_speicherPfad != value)
                {
                    _speicherPfad = value;
                    OnPropertyChanged(nameof(SpeicherPfad));
                }
            }
        }

        public DateTime ErstellungsDatum
        {
            get
            {
                return _erstellungsDatum;
            }
            // Like SpeicherPfad, the creation date updates the view without marking the model as
            // changed.
            set
            {
                if (_erstellungsDatum != value)
                {
                    _erstellungsDatum = value;
                    OnPropertyChanged(nameof(ErstellungsDatum));
                }
            }
        }

        public AbwasserArt Nutzung
        {
            get
            {
                return _nutzung;
            }
            set
            {
                if (_nutzung != value)
                {
                    _nutzung = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Nutzung));
                }
            }
        }

        /// <summary>
        /// Becomes true through any counting setter and is never reset here after construction; it
        /// stays publicly settable so that callers can clear it after saving.
        /// </summary>
        public bool HasChanges { get; set; }
        public string OrdnerName { get; internal set; }
        public int OrdnerNummer { get; internal set; }
        public UntersuchungViewModel Untersuchung { get; internal set; }
        #endregion Properties

        /// <summary>
        /// All values go through the setters, which already set HasChanges for every differing
        /// value, so HasChanges = false must stay the last step or a freshly loaded edge would look
        /// edited. OrdnerName and OrdnerNummer are assigned directly and carry no change tracking.
        /// </summary>
        public KanteInfoViewModel(KantenInfo k)
        {
            Name = k.Name;
            Material = k.Material;
            Durchmesser = k.Durchmesser;
            KannNameVeraendertWerden = k.KannNameVeraendertWerden;
            SpeicherPfad = k.SpeicherPfad;
            ErstellungsDatum = k.ErstellungsDatum;
            OrdnerName = k.OrdnerName;
            OrdnerNummer = k.OrdnerNummer;
            VideoAngelegt = k.VideoAngelegt;
            Nutzung = k.Nutzung;
            HasChanges = false;
        }

        /// <summary>
        /// The single place where the counting setters mark the model as changed.
        /// </summary>
        private void SetHasChanges()
        {
            HasChanges = true;
        }
    }
}
