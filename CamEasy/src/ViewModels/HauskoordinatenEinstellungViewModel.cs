/*
 * Lets the user arrange up to five address parts (PLZ, GMD, ORT, STR, HSNR) into an order for the
 * Hauskoordinaten setting and previews the result with sample values. Each slot has its own list
 * of the same six options, the first being the blank LEER entry. Setting a slot clears any other
 * slot that holds the same non-blank part and then rebuilds the preview. The constructor loads the
 * slots from the semicolon-separated HauskoordinatenEinstellung setting, and Ok writes them back
 * in the same slot order.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using pelriRel;
using CamEasy.Properties;
using CamEasy.UserControls;
using Global = CamEasy.Global;

namespace CamEasy.ViewModels
{
    public class HauskoordinatenEinstellungViewModel : ScreenWithOverlay
    {
        /// <summary>
        /// Each ComboBox binds to its own list instance with equal content. Index 0 of each list is
        /// the LEER entry that duplicate slots are reset to.
        /// </summary>
        public List<ComboBoxItem> ErsteComboBoxItemsList { get; set; } = new List<ComboBoxItem>();
        public List<ComboBoxItem> ZweiteComboBoxItemsList { get; set; } = new List<ComboBoxItem>();
        public List<ComboBoxItem> DritteComboBoxItemsList { get; set; } = new List<ComboBoxItem>();
        public List<ComboBoxItem> VierteComboBoxItemsList { get; set; } = new List<ComboBoxItem>();
        public List<ComboBoxItem> FünfteComboBoxItemsList { get; set; } = new List<ComboBoxItem>();
        /// <summary>
        /// Scratch list that ListeAktualisieren rebuilds from the five slots in order; it holds
        /// null for any slot whose stored key had no match.
        /// </summary>
        public List<ComboBoxItem> AllItemsList { get; set; } = new List<ComboBoxItem>();

        private ComboBoxItem _erstesItem;
        public ComboBoxItem ErstesItem
        {
            get => _erstesItem;
            set
            {
                if (_erstesItem != value)
                {
                    _erstesItem = value;
                    // The duplicate check runs before the preview is rebuilt, so the preview
                    // already reflects any slot that was reset to LEER.
                    CheckMehrfacheEinträge(ErstesItem);
                    ErstelleBeispiel();
                    NotifyOfPropertyChange("ErstesItem");
                }
            }
        }

        private ComboBoxItem _zweitesItem;
        public ComboBoxItem ZweitesItem
        {
            get => _zweitesItem;
            set
            {
                if (_zweitesItem != value)
                {
                    _zweitesItem = value;
                    // Same pattern as ErstesItem: for example, choosing PLZ here while ErstesItem
                    // already holds PLZ resets ErstesItem to LEER.
                    CheckMehrfacheEinträge(ZweitesItem);
                    ErstelleBeispiel();
                    NotifyOfPropertyChange("ZweitesItem");
                }
            }
        }

        private ComboBoxItem _drittesItem;
        public ComboBoxItem DrittesItem
        {
            get => _drittesItem;
            set
            {
                if (_drittesItem != value)
                {
                    _drittesItem = value;
                    CheckMehrfacheEinträge(DrittesItem);
                    ErstelleBeispiel();
                    NotifyOfPropertyChange("DrittesItem");
                }
            }
        }

        private ComboBoxItem _viertesItem;
        public ComboBoxItem ViertesItem
        {
            get => _viertesItem;
            set
            {
                if (_viertesItem != value)
                {
                    _viertesItem = value;
                    CheckMehrfacheEinträge(ViertesItem);
                    ErstelleBeispiel();
                    NotifyOfPropertyChange("ViertesItem");
                }
            }
        }

        private ComboBoxItem _fünftesItem;
        public ComboBoxItem FünftesItem
        {
            get => _fünftesItem;
            set
            {
                if (_fünftesItem != value)
                {
                    _fünftesItem = value;
                    CheckMehrfacheEinträge(FünftesItem);
                    ErstelleBeispiel();
                    NotifyOfPropertyChange("FünftesItem");
                }
            }
        }

        private string _hauskoordinatenBeispielText;
        public string HauskoordinatenBeispielText
        {
            get => _hauskoordinatenBeispielText;
            set
            {
                if (_hauskoordinatenBeispielText != value)
                {
                    _hauskoordinatenBeispielText = value;
                    NotifyOfPropertyChange("HauskoordinatenBeispielText");
                }
            }
        }

        public HauskoordinatenEinstellungViewModel()
        {
            // The lists must be filled before the stored setting is matched against them.
            ComboboxInitialisieren();
            getCurrentSetting();
        }

        private void getCurrentSetting()
        {
            // The stored string must have at least five semicolon-separated parts, or the lookups
            // below raise IndexOutOfRangeException. A key that is not found in a list leaves that
            // slot null.
            var hauskoordinatenEinstellungen = Settings.Default.HauskoordinatenEinstellung.Split(';');

            // Slots are assigned first to fifth. Each assignment already runs the duplicate check
            // and the preview, and slots not yet assigned are still null, so the check skips them.
            ErstesItem = ErsteComboBoxItemsList.Where(ml => ml.Key == hauskoordinatenEinstellungen[0]).FirstOrDefault();
            ZweitesItem = ZweiteComboBoxItemsList.Where(ml => ml.Key == hauskoordinatenEinstellungen[1]).FirstOrDefault();
            DrittesItem = DritteComboBoxItemsList.Where(ml => ml.Key == hauskoordinatenEinstellungen[2]).FirstOrDefault();
            ViertesItem = VierteComboBoxItemsList.Where(ml => ml.Key == hauskoordinatenEinstellungen[3]).FirstOrDefault();
            FünftesItem = FünfteComboBoxItemsList.Where(ml => ml.Key == hauskoordinatenEinstellungen[4]).FirstOrDefault();
            // A final rebuild after all five slots are set, so the preview covers the complete
            // loaded order.
            ListeAktualisieren();
            ErstelleBeispiel();
        }

        private void ListeAktualisieren()
        {
            // Rebuilt on every call, so the list always mirrors the five slot properties in slot
            // order.
            AllItemsList.Clear();
            AllItemsList.Add(ErstesItem);
            AllItemsList.Add(ZweitesItem);
            AllItemsList.Add(DrittesItem);
            AllItemsList.Add(ViertesItem);
            AllItemsList.Add(FünftesItem);
        }

        /// <summary>
        /// Compares each other slot's Key with the changed slot's Key and replaces any match other
        /// than LEER with index 0 of that slot's list. The reset goes through the slot's setter,
        /// whose own check runs with a LEER root and so changes nothing further. Reference
        /// inequality keeps the changed slot itself from being reset.
        /// </summary>
        private void CheckMehrfacheEinträge(ComboBoxItem rootItem)
        {
            ListeAktualisieren();
            if (ErstesItem != rootItem && ErstesItem != null && ErstesItem.Key.Equals(rootItem.Key) && rootItem.Key != "LEER")
            {
                ErstesItem = ErsteComboBoxItemsList[0];
            }
            if (ZweitesItem != rootItem && ZweitesItem != null && ZweitesItem.Key.Equals(rootItem.Key) && rootItem.Key != "LEER")
            {
                ZweitesItem = ZweiteComboBoxItemsList[0];
            }
            if (DrittesItem != rootItem && DrittesItem != null && DrittesItem.Key.Equals(rootItem.Key) && rootItem.Key != "LEER")
            {
                DrittesItem = DritteComboBoxItemsList[0];
            }
            if (ViertesItem != rootItem && ViertesItem != null && ViertesItem.Key.Equals(rootItem.Key) && rootItem.Key != "LEER")
            {
                ViertesItem = VierteComboBoxItemsList[0];
            }
            if (FünftesItem != rootItem && FünftesItem != null && FünftesItem.Key.Equals(rootItem.Key) && rootItem.Key != "LEER")
            {
                FünftesItem = FünfteComboBoxItemsList[0];
            }
        }

        private void ErstelleBeispiel()
        {
            ListeAktualisieren();
            int plz = 12345;
            string ortsteil = "Musterstadt";
            string gemeinde = "Musterstadt";
            string strasse = "Musterstraße";
            int hsnr = 1;

            // Cleared first so each rebuild starts empty; every append below raises a change
            // notification through the setter.
            HauskoordinatenBeispielText = "";

            foreach (var ml in AllItemsList)
            {
                // Building stops at the first null slot, so any parts in later slots are left out
                // of the preview.
                if (ml == null)
                {
                    return;
                }

                // Each part appends its sample value and a space. With slots PLZ, ORT, STR, HSNR,
                // LEER the text becomes "12345 Musterstadt Musterstraße 1 " with a trailing space,
                // and LEER adds nothing.
                switch (ml.Key)
                {
                    case "PLZ":
                        HauskoordinatenBeispielText += plz + " ";
                        break;
                    case "GMD":
                        HauskoordinatenBeispielText += gemeinde + " ";
                        break;
                    case "ORT":
                        HauskoordinatenBeispielText += ortsteil + " ";
                        break;
                    case "STR":
                        HauskoordinatenBeispielText += strasse + " ";
                        break;
                    case "HSNR":
                        HauskoordinatenBeispielText += hsnr + " ";
                        break;
                    case "LEER":
                        continue;
                }
            }
        }

        /// <summary>
        /// Closes without saving, so the stored setting keeps its previous order.
        /// </summary>
        public void Abbruch()
        {
            TryClose();
        }

        public void Ok()
        {
            // Writes the keys joined by ";" in slot order, the same format that getCurrentSetting
            // splits, for example "PLZ;ORT;STR;HSNR;LEER". The dialog closes only after the
            // settings are saved.
            if (ErstesItem.Key != null)
            {
                Settings.Default.HauskoordinatenEinstellung = ErstesItem.Key + ";" + ZweitesItem.Key + ";" + DrittesItem.Key + ";" + ViertesItem.Key + ";" + FünftesItem.Key;
                Settings.Default.Save();
                TryClose();
            }
        }

        /// <summary>
        /// Each of the five lists gets the same six entries in the same order: LEER first, then
        /// PLZ, GMD, ORT, STR and HSNR, each paired with its display text.
        /// </summary>
        public void ComboboxInitialisieren()
        {
            ErsteComboBoxItemsList.Add(new ComboBoxItem("LEER", " "));
            ErsteComboBoxItemsList.Add(new ComboBoxItem("PLZ", "Postleitzahl"));
            ErsteComboBoxItemsList.Add(new ComboBoxItem("GMD", "Gemeinde"));
            ErsteComboBoxItemsList.Add(new ComboBoxItem("ORT", "Ortsteil"));
            ErsteComboBoxItemsList.Add(new ComboBoxItem("STR", "Strasse"));
            ErsteComboBoxItemsList.Add(new ComboBoxItem("HSNR", "Hausnummer"));

            ZweiteComboBoxItemsList.Add(new ComboBoxItem("LEER", " "));
            ZweiteComboBoxItemsList.Add(new ComboBoxItem("PLZ", "Postleitzahl"));
            ZweiteComboBoxItemsList.Add(new ComboBoxItem("GMD", "Gemeinde"));
            ZweiteComboBoxItemsList.Add(new ComboBoxItem("ORT", "Ortsteil"));
            ZweiteComboBoxItemsList.Add(new ComboBoxItem("STR", "Strasse"));
            ZweiteComboBoxItemsList.Add(new ComboBoxItem("HSNR", "Hausnummer"));

            DritteComboBoxItemsList.Add(new ComboBoxItem("LEER", " "));
            DritteComboBoxItemsList.Add(new ComboBoxItem("PLZ", "Postleitzahl"));
            DritteComboBoxItemsList.Add(new ComboBoxItem("GMD", "Gemeinde"));
            DritteComboBoxItemsList.Add(new ComboBoxItem("ORT", "Ortsteil"));
            DritteComboBoxItemsList.Add(new ComboBoxItem("STR", "Strasse"));
            DritteComboBoxItemsList.Add(new ComboBoxItem("HSNR", "Hausnummer"));

            VierteComboBoxItemsList.Add(new ComboBoxItem("LEER", " "));
            VierteComboBoxItemsList.Add(new ComboBoxItem("PLZ", "Postleitzahl"));
            VierteComboBoxItemsList.Add(new ComboBoxItem("GMD", "Gemeinde"));
            VierteComboBoxItemsList.Add(new ComboBoxItem("ORT", "Ortsteil"));
            VierteComboBoxItemsList.Add(new ComboBoxItem("STR", "Strasse"));
            VierteComboBoxItemsList.Add(new ComboBoxItem("HSNR", "Hausnummer"));

            FünfteComboBoxItemsList.Add(new ComboBoxItem("LEER", " "));
            FünfteComboBoxItemsList.Add(new ComboBoxItem("PLZ", "Postleitzahl"));
            FünfteComboBoxItemsList.Add(new ComboBoxItem("GMD", "Gemeinde"));
            FünfteComboBoxItemsList.Add(new ComboBoxItem("ORT", "Ortsteil"));
            FünfteComboBoxItemsList.Add(new ComboBoxItem("STR", "Strasse"));
            FünfteComboBoxItemsList.Add(new ComboBoxItem("HSNR", "Hausnummer"));
        }
    }
}
