/*
 * Hält den Schadenskatalog für die Feststellungen: die Datei TextStorage.cpp.xml des
 * Schadenskatalog-Editors (Wurzel StorageManager mit der Liste Storages; jeder Storage ist eine
 * Norm mit Gruppen und deren Einträgen). StorageList sind die Normen der Datei, currentStorage die
 * gewählte (Bezeichnung null = noch keine gewählt). Ein Katalog von einem Laufwerk wird mit
 * KopiereSchadenskatalog an den Katalogpfad kopiert.
 */
using Easy.DTO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CamEasy.Schadenskatalog
{
    public class SchadenskatalogManager
    {
        private readonly string _schadenskatalogPfad;

        public List<Storage> StorageList { get; private set; } = new List<Storage>();

        public Storage currentStorage { get; set; } = new Storage();

        /// <summary>
        /// Katalog am Pfad Global.Paths.EASY_SCHADENSKATALOG_PFAD.
        /// </summary>
        public SchadenskatalogManager()
        {
            _schadenskatalogPfad = Global.Paths.EASY_SCHADENSKATALOG_PFAD;
            LoadSchadenskatalog();
        }

        /// <summary>
        /// Liest die Katalogdatei (neu). Ohne Datei ist die Liste leer; eine gewählte Norm wird
        /// durch die gleichnamige aus der neuen Datei ersetzt.
        /// </summary>
        public void LoadSchadenskatalog()
        {
            var storages = new List<Storage>();

            if (File.Exists(_schadenskatalogPfad))
            {
                var serializer = new XmlSerializer(typeof(SchadenskatalogDatei));
                using (var stream = File.OpenRead(_schadenskatalogPfad))
                {
                    var datei = serializer.Deserialize(stream) as SchadenskatalogDatei;
                    if (datei?.Storages != null)
                    {
                        storages = datei.Storages;
                    }
                }
            }

            StorageList = storages;

            if (currentStorage?.Bezeichnung != null)
            {
                currentStorage = StorageList.FirstOrDefault(s => s.Bezeichnung == currentStorage.Bezeichnung) ?? new Storage();
            }
        }

        /// <summary>
        /// Kopiert die Katalogdatei quelle an den Katalogpfad; false, wenn sie fehlt oder nicht
        /// kopiert werden kann.
        /// </summary>
        public bool KopiereSchadenskatalog(string quelle)
        {
            if (!File.Exists(quelle))
            {
                return false;
            }

            try
            {
                File.Copy(quelle, _schadenskatalogPfad, true);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Aufbau der Datei TextStorage.cpp.xml.
    /// </summary>
    [XmlRoot("StorageManager")]
    public class SchadenskatalogDatei
    {
        public List<Storage> Storages;
    }
}
