/*
 * Runs the language selection dialog. The constructor fills a fixed list of language keys and
 * preselects the one stored in Settings.Default.Sprache. Confirming a different key saves it and
 * asks through the shared MeldungViewModel whether to restart; on yes, the main view model is shut
 * down and the current process name is started again. The same file defines ComboBoxItem, the key
 * and display pair used by these dialogs, and StorageViewModel, which copies group and entry names
 * from an Easy.DTO.Storage into view models.
 */
using System.Collections.Generic;
using System.Linq;
using CamEasy.Properties;
using Global = CamEasy.Global;
using System;
using System.Diagnostics;
using pelriRel;
using CamEasy.UserControls;
using Caliburn.Micro;

namespace CamEasy.ViewModels
{
    public class SprachAuswahlViewModel : ScreenWithOverlay
    {
        private MainViewModel _mainViewModel;

        public List<ComboBoxItem> ComboBoxItemsList { get; set; } = new List<ComboBoxItem>();

        public ComboBoxItem AktSpracheItem { get; set; }

        public SprachAuswahlViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            SprachenAktualisieren();
            getCurrentLanguage();
        }

        private void getCurrentLanguage()
        {
            // Stays null when the stored key is not in the list, and in that case SpracheOk does
            // nothing.
            AktSpracheItem = ComboBoxItemsList.Where(ml => ml.Key == Settings.Default.Sprache).FirstOrDefault();
        }

        public void SpracheAbbruch()
        {
            TryClose();
        }

        private void RestartApp(string applicationName)
        {
            try
            {
                // Events are deregistered before shutdown. An ArgumentException from either call
                // is printed, and the restart still goes ahead.
                _mainViewModel.DeRegisterEvents();
                _mainViewModel.ShutdownApp();
            }
            catch (ArgumentException argEx)
            {
                Console.WriteLine(argEx.Message);
            }

            // Starts a new process by the current process name, with no arguments.
            Process.Start(applicationName, "");
        }

        public void SpracheOk()
        {
            if (AktSpracheItem?.Key != null)
            {
                // Choosing the language that is already stored just closes the dialog, without
                // saving or asking.
                if (AktSpracheItem.Key != Settings.Default.Sprache)
                {
                    Settings.Default.Sprache = AktSpracheItem.Key;
                    Settings.Default.Save();

                    Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, App.GetResourceString("s2495"));
                    // The handler is attached right after the question is shown and removes itself
                    // on the first answer, so it runs once per question.
                    Global.MeldungViewModel.ResultChanged += MeldungViewModel_ResultChanged;
                }
                else
                {
                    SpracheAbbruch();
                }
            }
        }

        private void MeldungViewModel_ResultChanged(bool obj)
        {
            if (obj)
            {
                string applicationToStart = Process.GetCurrentProcess().ProcessName;
                RestartApp(applicationToStart);
            }
            // Detached on both answers. A no answer leaves the new language saved while the app
            // keeps running.
            Global.MeldungViewModel.ResultChanged -= MeldungViewModel_ResultChanged;
        }

        public void SprachenAktualisieren()
        {
            // The keys are what gets stored in Settings.Default.Sprache, and the values are the
            // display texts.
            ComboBoxItemsList.Add(new ComboBoxItem("AUT", "AUT / Austria"));
            ComboBoxItemsList.Add(new ComboBoxItem("CH-FR", "CH-FR / Switzerland"));
            ComboBoxItemsList.Add(new ComboBoxItem("CH-IT", "CH-IT / Switzerland"));
            ComboBoxItemsList.Add(new ComboBoxItem("CH-DE", "CH-DE / Switzerland"));
            ComboBoxItemsList.Add(new ComboBoxItem("CZ", "CZ / Czech Republic"));
            ComboBoxItemsList.Add(new ComboBoxItem("DE", "DE / Germany"));
            ComboBoxItemsList.Add(new ComboBoxItem("DK", "DK / Denmark"));
            ComboBoxItemsList.Add(new ComboBoxItem("EN", "EN / United Kingdom"));
            ComboBoxItemsList.Add(new ComboBoxItem("ES", "ES / Spain"));
            ComboBoxItemsList.Add(new ComboBoxItem("FI", "FI / Finland"));
            ComboBoxItemsList.Add(new ComboBoxItem("FR", "FR / France"));
            ComboBoxItemsList.Add(new ComboBoxItem("HE", "HE / Hebrew"));
            ComboBoxItemsList.Add(new ComboBoxItem("HR", "HR / Croatia"));
            ComboBoxItemsList.Add(new ComboBoxItem("IT", "IT / Italy"));
            ComboBoxItemsList.Add(new ComboBoxItem("NL", "NL / Netherlands"));
            ComboBoxItemsList.Add(new ComboBoxItem("NO", "NO / Norway"));
            ComboBoxItemsList.Add(new ComboBoxItem("PL", "PL / Poland"));
            ComboBoxItemsList.Add(new ComboBoxItem("RU", "RU / Russia"));
            ComboBoxItemsList.Add(new ComboBoxItem("SE", "SE / Sweden"));
        }
    }

    public class ComboBoxItem
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public ComboBoxItem(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }

    public class StorageViewModel
    {
        public string Bezeichnung { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<GruppeViewModel> Gruppen { get; } = new System.Collections.ObjectModel.ObservableCollection<GruppeViewModel>();

        public StorageViewModel(Easy.DTO.Storage storage)
        {
            Bezeichnung = storage.Bezeichnung;
            // Replaces the collection built by the field initializer, which a getter-only property
            // allows inside the constructor.
            Gruppen = GetGruppen(storage.Gruppen);
        }

        private System.Collections.ObjectModel.ObservableCollection<GruppeViewModel> GetGruppen(System.Collections.ObjectModel.ObservableCollection<Easy.DTO.Gruppe> gruppenModels)
        {
            var gruppenVM = new System.Collections.ObjectModel.ObservableCollection<GruppeViewModel>();
            // Only Bezeichnung is copied from each group and entry, and their order is kept.
            foreach (var gruppe in gruppenModels)
            {
                var gruppenVM2 = new GruppeViewModel
                {
                    Bezeichnung = gruppe.Bezeichnung
                };

                // A missing Einträge collection is replaced on the DTO itself with an empty one,
                // so the group still gets a view model, just with no entries.
                if (gruppe.Einträge == null)
                {
                    gruppe.Einträge = new System.Collections.ObjectModel.ObservableCollection<Easy.DTO.Eintrag>();
                }

                foreach (var eintrag in gruppe.Einträge)
                {
                    var eintragVM = new EintragViewModel
                    {
                        Bezeichnung = eintrag.Bezeichnung
                    };

                    gruppenVM2.Einträge.Add(eintragVM);
                }

                gruppenVM.Add(gruppenVM2);
            }

            return gruppenVM;
        }
    }
}
