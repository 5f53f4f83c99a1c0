/*
 * Verwaltet die Projekte: jedes Projekt ist ein Ordner unter <LOCAL_ROOT>\Easy mit der Datei
 * Projekt.pid (Easy.DTO.ProjektInfo, XML); darin liegen die Kantenordner K1, K2, ... Der
 * SpeicherPfad eines Projekts ist relativ zu Global.Paths.LOCAL_ROOT. USBProjekte sind die
 * Projekte, die auf dem USB-Stick unter <USB>\Easy liegen (exportiert, zum Import).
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

namespace CamEasy.Projekt
{
    public class ProjektManager
    {
        public ObservableCollection<ProjektInfoViewModel> Projekte { get; } = new ObservableCollection<ProjektInfoViewModel>();

        public ObservableCollection<ProjektInfoViewModel> USBProjekte { get; } = new ObservableCollection<ProjektInfoViewModel>();

        /// <summary>
        /// Liest die Projekte unter LOCAL_ROOT und auf dem USB-Stick neu ein.
        /// </summary>
        public async Task LoadProjekte()
        {
            var lokaleProjekte = await Task.Run(() =>
            {
                if (String.IsNullOrEmpty(Global.Paths.LOCAL_ROOT) || !Directory.Exists(Global.Paths.LOCAL_ROOT))
                {
                    return new List<ProjektInfoViewModel>();
                }
                return LeseProjekte(Global.Paths.GetBaseFolder(), Global.Paths.LOCAL_ROOT);
            });

            Projekte.Clear();
            foreach (var pivm in lokaleProjekte)
            {
                Projekte.Add(pivm);
            }

            var usbProjekte = await Task.Run(() =>
            {
                string usbRoot = Global.Paths.USB_ROOT;
                if (String.IsNullOrEmpty(usbRoot) || usbRoot == Global.Paths.LOCAL_ROOT)
                {
                    return new List<ProjektInfoViewModel>();
                }
                return LeseProjekte(Global.Paths.GetBaseFolderUSB(), null);
            });

            USBProjekte.Clear();
            foreach (var pivm in usbProjekte)
            {
                USBProjekte.Add(pivm);
            }
        }

        /// <summary>
        /// Liest alle Unterordner von basisOrdner, die eine Projekt.pid enthalten. Bei lokalen
        /// Projekten (root gesetzt) liegt das Projekt unter root\SpeicherPfad, sonst in seinem Ordner.
        /// </summary>
        private static List<ProjektInfoViewModel> LeseProjekte(string basisOrdner, string root)
        {
            var projekte = new List<ProjektInfoViewModel>();

            if (String.IsNullOrEmpty(basisOrdner) || !Directory.Exists(basisOrdner))
            {
                return projekte;
            }

            foreach (var ordner in Directory.GetDirectories(basisOrdner))
            {
                var datei = Path.Combine(ordner, Global.Constants.EASY_PROJEKTINFO_DATEI);
                if (!File.Exists(datei))
                {
                    continue;
                }

                ProjektInfo info;
                try
                {
                    info = SerializationHelper.DeserializeFromFile<ProjektInfo>(datei);
                }
                catch (InvalidOperationException)
                {
                    // keine lesbare Projekt.pid: der Ordner ist kein Projekt
                    continue;
                }

                if (info == null)
                {
                    continue;
                }

                var pivm = new ProjektInfoViewModel(info);
                pivm.TempPath = root != null ? Path.Combine(root, pivm.SpeicherPfad) : ordner;
                projekte.Add(pivm);
            }

            return projekte;
        }

        /// <summary>
        /// Legt ein neues Projekt unter <LOCAL_ROOT>\Easy an (Ordner und Projekt.pid) und nimmt es in
        /// Projekte auf. Der Name ist "Projekt n" mit der kleinsten freien Nummer; er darf geändert
        /// werden, bis die erste Kante gewählt wird.
        /// </summary>
        public ProjektInfoViewModel CreateNewProjekt()
        {
            var erstellungsDatum = DateTime.Now;

            string ordnerName = erstellungsDatum.ToString("yyyyMMdd_HHmmss");
            string ordner = Path.Combine(Global.Paths.GetBaseFolder(), ordnerName);
            int zusatz = 1;
            while (Directory.Exists(ordner))
            {
                ordnerName = erstellungsDatum.ToString("yyyyMMdd_HHmmss") + "_" + zusatz++;
                ordner = Path.Combine(Global.Paths.GetBaseFolder(), ordnerName);
            }
            Directory.CreateDirectory(ordner);

            int nummer = 1;
            while (Projekte.Any(p => p.Name == Global.Constants.EASY_NAMENSVORSCHLAG_PROJEKT + " " + nummer))
            {
                nummer++;
            }

            var info = new ProjektInfo()
            {
                Name = Global.Constants.EASY_NAMENSVORSCHLAG_PROJEKT + " " + nummer,
                KannNameVeraendertWerden = true,
                SpeicherPfad = Path.Combine(Global.Constants.EASY_BASE_FOLDER, ordnerName),
                ErstellungsDatum = erstellungsDatum,
                Version = typeof(ProjektManager).Assembly.GetName().Version.ToString()
            };

            var pivm = new ProjektInfoViewModel(info);
            pivm.TempPath = ordner;
            pivm.HasChanges = true;

            Projekte.Add(pivm);
            Save(pivm).Wait();

            return pivm;
        }

        /// <summary>
        /// Schreibt die Projekt.pid, wenn das Projekt Änderungen hat.
        /// </summary>
        public Task Save(ProjektInfoViewModel pivm)
        {
            return Task.Run(() =>
            {
                if (pivm == null || !pivm.HasChanges)
                {
                    return;
                }

                pivm.HasChanges = false;

                var ordner = Path.Combine(Global.Paths.LOCAL_ROOT, pivm.SpeicherPfad);
                if (!Directory.Exists(ordner))
                {
                    Directory.CreateDirectory(ordner);
                }

                SerializationHelper.SerializeToFile(pivm.ToProjektInfo(), Path.Combine(ordner, Global.Constants.EASY_PROJEKTINFO_DATEI));
            });
        }

        /// <summary>
        /// Speichert alle geänderten Projekte.
        /// </summary>
        public Task SaveAll()
        {
            return Task.WhenAll(Projekte.ToList().Select(Save));
        }

        /// <summary>
        /// Löscht das Projekt mit seinem Ordner endgültig.
        /// </summary>
        public void Delete(ProjektInfoViewModel pivm)
        {
            if (pivm == null)
            {
                return;
            }

            var ordner = Path.Combine(Global.Paths.LOCAL_ROOT, pivm.SpeicherPfad);
            if (Directory.Exists(ordner))
            {
                Directory.Delete(ordner, true);
            }

            Projekte.Remove(pivm);
        }
    }
}
