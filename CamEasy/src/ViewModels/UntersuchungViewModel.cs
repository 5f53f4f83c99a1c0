/*
 * Holds one inspection's data for the UI: storage folder, video file, creation date, flow
 * direction, completion flag and the findings, each wrapped as FeststellungInfoViewModel. It is
 * filled from an UntersuchungInfo. Any change to a stored value, including adding or removing a
 * finding, sets HasChanges. HasChanges is only ever set to true here.
 */
using CamEasy.ViewModels.EditFotoVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CamEasy.Helpers;
using Easy.DTO;
using System.Windows;
using System.Windows.Shapes;
using System.IO;
using static CamEasy.Global;

namespace CamEasy.ViewModels
{
    public class UntersuchungViewModel : PropertyChangedHelper
    {
        private UntersuchungMode _mode;
        private string _speicherPfad;
        private DateTime _erstellungsDatum;
        private string _videoDateiName;
        private ObservableCollection<FeststellungInfoViewModel> _feststellungen;
        private bool _untersuchungFertig;
        private bool? _isInFließrichtung;

        /// <summary>
        /// Set by the setters of SpeicherPfad, VideoDateiName, Feststellungen, UntersuchungFertig
        /// and IsInFließrichtung and by AddFeststellung and DeleteFeststellung; Mode and
        /// ErstellungsDatum do not touch it.
        /// </summary>
        public bool HasChanges { get; set; }

        public UntersuchungMode Mode
        {
            get { return _mode; }
            // PLAY is refused with InvalidOperationException when no file exists at
            // VideoDateiNamePlayer, so playback mode is never entered without a video; File.Exists is
            // false for a null or empty name, so those are refused too. Other modes are accepted
            // without checks.
            set
            {
                if (value == _mode) return;
                if (value == UntersuchungMode.PLAY)
                {
                    if (string.IsNullOrEmpty(VideoDateiName) || !File.Exists(VideoDateiNamePlayer))
                        throw new InvalidOperationException("Modus kann nicht auf PLAY gesetzt werden wenn kein Video existiert");
                }
                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        public string SpeicherPfad
        {
            get { return _speicherPfad; }
            set
            {
                if (_speicherPfad != value)
                {
                    _speicherPfad = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(SpeicherPfad));
                }
            }
        }

        public DateTime ErstellungsDatum
        {
            get { return _erstellungsDatum; }
            set
            {
                if (_erstellungsDatum != value)
                {
                    _erstellungsDatum = value;
                    OnPropertyChanged(nameof(ErstellungsDatum));
                }
            }
        }

        public string VideoDateiName
        {
            get { return _videoDateiName; }
            set
            {
                if (_videoDateiName != value)
                {
                    _videoDateiName = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(VideoDateiName));
                    OnPropertyChanged(nameof(VideoDateiNamePlayer));
                }
            }
        }

        /// <summary>
        /// Absolute path for the player, built from LOCAL_ROOT and VideoDateiName; Path.Combine
        /// throws if VideoDateiName is null.
        /// </summary>
        public string VideoDateiNamePlayer
        {
            get { return System.IO.Path.Combine(Global.Paths.LOCAL_ROOT, VideoDateiName); }
        }

        public ObservableCollection<FeststellungInfoViewModel> Feststellungen
        {
            get { return _feststellungen; }
            set
            {
                if (_feststellungen != value)
                {
                    _feststellungen = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(Feststellungen));
                }
            }
        }

        public bool UntersuchungFertig
        {
            get { return _untersuchungFertig; }
            set
            {
                if (_untersuchungFertig != value)
                {
                    _untersuchungFertig = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(UntersuchungFertig));
                }
            }
        }

        public bool? IsInFließrichtung
        {
            get { return _isInFließrichtung; }
            set
            {
                if (_isInFließrichtung != value)
                {
                    _isInFließrichtung = value;
                    SetHasChanges();
                    OnPropertyChanged(nameof(IsInFließrichtung));
                }
            }
        }

        /// <summary>
        /// Leaves Feststellungen null, so a collection must be assigned before AddFeststellung or
        /// DeleteFeststellung is used.
        /// </summary>
        public UntersuchungViewModel()
        {
            
        }
        /// <summary>
        /// SpeicherPfad is assigned before SetFeststellungen runs because photo paths are built
        /// from it. The setters flag only values that differ, so HasChanges ends true as soon as
        /// any copied value differs from its default.
        /// </summary>
        public UntersuchungViewModel(UntersuchungInfo u)
        {
            IsInFließrichtung = u.IsInFließrichtung;
            VideoDateiName = u.VideoDateiName;
            SpeicherPfad = u.SpeicherPfad;
            ErstellungsDatum = u.ErstellungsDatum;
            Feststellungen = SetFeststellungen(u.Feststellungen);
            UntersuchungFertig = u.UntersuchungFertig;
        }

        /// <summary>
        /// Wraps each stored finding and first joins a photo name with LOCAL_ROOT and SpeicherPfad:
        /// with SpeicherPfad A and FotoName b.jpg, the name becomes LOCAL_ROOT, A and b.jpg
        /// combined. The FotoName of the passed-in FeststellungInfo is rewritten in place. A
        /// finding without a photo keeps its name, and so does every finding when SpeicherPfad is
        /// empty.
        /// </summary>
        private ObservableCollection<FeststellungInfoViewModel> SetFeststellungen(ObservableCollection<FeststellungInfo> feststellungen)
        {
            var neueFeststellungen = new ObservableCollection<FeststellungInfoViewModel>();
            foreach (var feststellung in feststellungen)
            {
                if (!string.IsNullOrEmpty(feststellung.FotoName) && !string.IsNullOrEmpty(SpeicherPfad))
                {
                    feststellung.FotoName = System.IO.Path.Combine(Paths.LOCAL_ROOT, SpeicherPfad, feststellung.FotoName);
                }
                neueFeststellungen.Add(new FeststellungInfoViewModel(feststellung));
            }
            return neueFeststellungen;
        }

        public void SetHasChanges()
        {
            HasChanges = true;
        }

        /// <summary>
        /// Changing the collection does not pass through the Feststellungen setter, so both methods
        /// set the change flag explicitly.
        /// </summary>
        internal void DeleteFeststellung(FeststellungInfoViewModel selectedFeststellung)
        {
            Feststellungen.Remove(selectedFeststellung);
            SetHasChanges();
        }

        internal void AddFeststellung(FeststellungInfoViewModel fi)
        {
            Feststellungen.Add(fi);
            SetHasChanges();
        }
    }
}
