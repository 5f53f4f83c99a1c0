/*
 * Verwaltet die Kanten (Leitungen) des aktuellen Projekts: jede Kante ist ein Ordner K<n> im
 * Projektordner mit der Datei Kante.kid (Easy.DTO.KantenInfo, XML); darin liegen Untersuchung.uid,
 * Video und Fotos. Der SpeicherPfad einer Kante ist wie der des Projekts relativ zu
 * Global.Paths.LOCAL_ROOT.
 */
using CamEasy.Helpers;
using CamEasy.ViewModels;
using Easy.DTO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CamEasy.Kante
{
    public class KantenManager
    {
        private string _projektPfad;

        /// <summary>
        /// Die Kanten des Projekts; jedes LoadKanten legt die Liste neu an (das KanteViewModel holt sich
        /// danach ihre Ansicht mit Sortierung neu).
        /// </summary>
        public ObservableCollection<KanteInfoViewModel> Kanten { get; private set; } = new ObservableCollection<KanteInfoViewModel>();

        /// <summary>
        /// Eine Kante kann angelegt werden, sobald ein Projekt gewählt ist.
        /// </summary>
        public bool CanAddKante
        {
            get { return !String.IsNullOrEmpty(_projektPfad); }
        }

        /// <summary>
        /// Setzt das Projekt (SpeicherPfad relativ zu LOCAL_ROOT), dessen Kanten verwaltet werden.
        /// </summary>
        public void SetzeAktuellenProjektPfad(string projektPfad)
        {
            _projektPfad = projektPfad;
        }

        /// <summary>
        /// Liest die Kanten des aktuellen Projekts neu ein, sofort (nicht im Hintergrund): MainViewModel.ErzeugeKante
        /// lädt über ProjektChanged neu und legt gleich danach die neue Kante an, die in der neuen Liste stehen muss.
        /// </summary>
        public Task LoadKanten()
        {
            Kanten = new ObservableCollection<KanteInfoViewModel>(LeseKanten(_projektPfad));
            return Task.CompletedTask;
        }

        private static List<KanteInfoViewModel> LeseKanten(string projektPfad)
        {
            var geleseneKanten = new List<KanteInfoViewModel>();
            if (String.IsNullOrEmpty(projektPfad) || String.IsNullOrEmpty(Global.Paths.LOCAL_ROOT))
            {
                return geleseneKanten;
            }

            var projektOrdner = Path.Combine(Global.Paths.LOCAL_ROOT, projektPfad);
            if (!Directory.Exists(projektOrdner))
            {
                return geleseneKanten;
            }

            foreach (var ordner in Directory.GetDirectories(projektOrdner))
            {
                var datei = Path.Combine(ordner, Global.Constants.EASY_KANTEINFO_DATEI);
                if (!File.Exists(datei))
                {
                    continue;
                }

                var info = SerializationHelper.DeserializeFromFile<KantenInfo>(datei);
                if (info != null)
                {
                    var kivm = new KanteInfoViewModel(info);
                    kivm.HasChanges = false;
                    geleseneKanten.Add(kivm);
                }
            }

            return geleseneKanten;
        }

        /// <summary>
        /// Legt im aktuellen Projekt den Ordner K&lt;n&gt; (nächste freie Nummer) und dessen Kante.kid an
        /// und nimmt die Kante in Kanten auf. Vorgeschlagener Name: "Leitung n".
        /// </summary>
        public KanteInfoViewModel CreateNewKante()
        {
            var projektOrdner = Path.Combine(Global.Paths.LOCAL_ROOT, _projektPfad);

            int nummer = Kanten.Select(k => k.OrdnerNummer).DefaultIfEmpty(0).Max() + 1;
            while (Directory.Exists(Path.Combine(projektOrdner, Global.Constants.EASY_KANTEN_ORDNER + nummer)))
            {
                nummer++;
            }

            string ordnerName = Global.Constants.EASY_KANTEN_ORDNER + nummer;

            var info = new KantenInfo()
            {
                Name = Global.Constants.EASY_NAMENSVORSCHLAG_KANTE + " " + nummer,
                ErstellungsDatum = DateTime.Now,
                SpeicherPfad = Path.Combine(_projektPfad, ordnerName),
                OrdnerName = ordnerName,
                OrdnerNummer = nummer,
                KannNameVeraendertWerden = true,
                VideoAngelegt = false
            };

            Directory.CreateDirectory(Path.Combine(projektOrdner, ordnerName));

            var kivm = new KanteInfoViewModel(info);
            kivm.HasChanges = true;

            Kanten.Add(kivm);
            Save(kivm).Wait();

            return kivm;
        }

        /// <summary>
        /// Schreibt die Kante.kid, wenn die Kante Änderungen hat und nicht gelöscht ist.
        /// </summary>
        public Task Save(KanteInfoViewModel kivm)
        {
            return Task.Run(() =>
            {
                if (kivm == null || kivm.IsGeloescht || !kivm.HasChanges)
                {
                    return;
                }

                kivm.HasChanges = false;

                var ordner = Path.Combine(Global.Paths.LOCAL_ROOT, kivm.SpeicherPfad);
                if (!Directory.Exists(ordner))
                {
                    Directory.CreateDirectory(ordner);
                }

                var info = new KantenInfo()
                {
                    Name = kivm.Name,
                    Material = kivm.Material,
                    Durchmesser = kivm.Durchmesser,
                    Nutzung = kivm.Nutzung,
                    ErstellungsDatum = kivm.ErstellungsDatum,
                    SpeicherPfad = kivm.SpeicherPfad,
                    OrdnerName = kivm.OrdnerName,
                    OrdnerNummer = kivm.OrdnerNummer,
                    KannNameVeraendertWerden = kivm.KannNameVeraendertWerden,
                    VideoAngelegt = kivm.VideoAngelegt
                };

                SerializationHelper.SerializeToFile(info, Path.Combine(ordner, Global.Constants.EASY_KANTEINFO_DATEI));
            });
        }

        /// <summary>
        /// Speichert alle geänderten Kanten.
        /// </summary>
        public Task SaveAll()
        {
            return Task.WhenAll(Kanten.ToList().Select(Save));
        }

        /// <summary>
        /// Löscht die Kante mit ihrem Ordner (Untersuchung, Video, Fotos).
        /// </summary>
        public void Delete(KanteInfoViewModel kivm)
        {
            if (kivm == null)
            {
                return;
            }

            var ordner = Path.Combine(Global.Paths.LOCAL_ROOT, kivm.SpeicherPfad);
            if (Directory.Exists(ordner))
            {
                Directory.Delete(ordner, true);
            }

            Kanten.Remove(kivm);
        }
    }
}
