/*
 * Keeps one examination per edge. SetzeAktuellenKantePfad must be called first to fix the edge
 * folder and its Untersuchung.uid path. LoadUntersuchung then reads that file relative to
 * Global.Paths.LOCAL_ROOT, or creates and saves a new examination with no findings if the file is
 * missing. The loaded view model is held in a field, and GetUntersuchung returns it. Save copies a
 * view model and each of its findings back into plain info objects, then writes them on a worker
 * task. The stored edge view model also backs the video flag and the line name sent to Global.OSD.
 */
using CamEasy.ViewModels;
using Easy.DTO;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace CamEasy.Untersuchung
{
    public class UntersuchungManager
    {
        string _untersuchungDateiPfad;
        string _untersuchungOrdner;
        KanteInfoViewModel _kivm;
        UntersuchungViewModel _untersuchungViewModel;



        /// <summary>
        /// The previous view model is cleared first, so if the file exists but deserializes to
        /// null, GetUntersuchung returns null afterwards.
        /// </summary>
        internal void LoadUntersuchung()
        {
            _untersuchungViewModel = null;

            var filePath = System.IO.Path.Combine(Global.Paths.LOCAL_ROOT, _untersuchungDateiPfad);
            if (System.IO.File.Exists(filePath))
            {
                var untersuchungInfo = Helpers.SerializationHelper.DeserializeFromFile<UntersuchungInfo>(filePath);
                if (untersuchungInfo != null)
                {
                    _untersuchungViewModel = new UntersuchungViewModel(untersuchungInfo);
                }
            }
            else
            {
                UntersuchungInfo newUntersuchung = new UntersuchungInfo()
                {
                    VideoDateiName = System.IO.Path.Combine(_untersuchungOrdner, "Video.mp4"),
                    SpeicherPfad = _untersuchungOrdner,
                    ErstellungsDatum = DateTime.Now,
                    Feststellungen = new ObservableCollection<FeststellungInfo>()

                };
                _untersuchungViewModel = new UntersuchungViewModel(newUntersuchung);
                // Save skips the write unless HasChanges is set on this view model, and the
                // returned task is not awaited here.
                Save(_untersuchungViewModel);
            }
        }

        internal Task Save(UntersuchungViewModel uvm)
        {
            if (uvm == null || !uvm.HasChanges)
            {
                return Task.FromResult(0);
            }

            // The flag is cleared before the copy and the background write, so a write that fails
            // does not set it back.
            uvm.HasChanges = false;
            UntersuchungInfo info = new UntersuchungInfo();
            info.IsInFließrichtung = uvm.IsInFließrichtung;
            info.ErstellungsDatum = uvm.ErstellungsDatum;
            info.SpeicherPfad = uvm.SpeicherPfad;
            info.VideoDateiName = uvm.VideoDateiName;
            info.Feststellungen = GetFeststellungInfoModels(uvm.Feststellungen);
            info.UntersuchungFertig = uvm.UntersuchungFertig;


            var filePath = System.IO.Path.Combine(Global.Paths.LOCAL_ROOT, _untersuchungDateiPfad);
            // The fields are copied and the path is built on the calling thread, and only
            // serialization runs on the task. Later assignments to the view model's properties
            // therefore do not reach this write.
            return Task.Run(() =>
            {
                Helpers.SerializationHelper.SerializeToFile(info, filePath);
            });
        }

        private ObservableCollection<FeststellungInfo> GetFeststellungInfoModels(ObservableCollection<FeststellungInfoViewModel> feststellungen)
        {
            ObservableCollection<FeststellungInfo> feststellungInfos = new ObservableCollection<FeststellungInfo>();
            foreach (var fiVm in feststellungen)
            {
                // A missing photo is stored as an empty string rather than null; otherwise only
                // the Name of the FotoName object is kept.
                string fotoname = "";
                if (fiVm.FotoName != null)
                {
                    fotoname = fiVm.FotoName.Name;
                }

                var feststellungInfo = new FeststellungInfo()
                {
                    Winkel = fiVm.Winkel,
                    VonUhrzeit = fiVm.VonUhrzeit,
                    BisUhrzeit = fiVm.BisUhrzeit,
                    Durchmesser = fiVm.Durchmesser,
                    FeststellungTyp = fiVm.FeststellungTyp,
                    FeststellungText = fiVm.FeststellungText,
                    FotoName = fotoname,
                    Stationierung = fiVm.Stationierung,
                    FrameNr = fiVm.FrameNr,
                    ErstellungsDatum = fiVm.ErstellungsDatum

                };
                feststellungInfos.Add(feststellungInfo);
            }
            return feststellungInfos;
        }

        internal void SetzeAktuellenKantePfad(KanteInfoViewModel kivm)
        {
            // With a null edge the folder stays empty, so the file resolves to Untersuchung.uid
            // directly under LOCAL_ROOT.
            string pfad = "";
            _kivm = kivm;
            if (kivm != null)
            {
                pfad = kivm.SpeicherPfad;
            }
            _untersuchungDateiPfad = System.IO.Path.Combine(pfad, "Untersuchung.uid");
            _untersuchungOrdner = pfad;
        }

        internal UntersuchungViewModel GetUntersuchung()
        {
            return _untersuchungViewModel;
        }

        /// <summary>
        /// SetzeAktuellenKantePfad must have been called with a non-null edge first, because _kivm
        /// is used here without a check.
        /// </summary>
        internal void KanteVideoAngelegt()
        {
            _kivm.VideoAngelegt = true;
            _kivm.HasChanges = true;
            SetLeitungsBezeichnung();
        }

        internal bool IsKanteVideoAngelegt()
        {
            return _kivm !=null && _kivm.VideoAngelegt;
        }

        internal void SetLeitungsBezeichnung()
        {
            if (_kivm != null)
            {
                Global.OSD.SetLeitungsBezeichnung(_kivm.Name);
            }
        }
    }
}
