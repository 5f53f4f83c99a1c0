/*
 * Die Firmwaredateien für die Platinen im Ordner "Hardware Files". Eine Datei heißt
 * <SoftwareID>_<SoftwareRevision>[_<Anzeigetext>].<Endung>, z. B. "32_1921_Kamera K61HD.bin".
 * CheckUpdateVerfügbar liefert zu einer gemeldeten Platine (PlatinenSoftwareNummer) die Datei mit
 * derselben Software-ID und der höchsten Revision, wenn diese neuer ist als die der Platine.
 */
using PeripherieBus.Contract;
using PeripherieBus.Contract.HardwareUpdate;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CamEasy.Hardware
{
    public class HardwareUpdateInfo
    {
        private readonly List<UpdateFile> _updateFiles = new List<UpdateFile>();

        /// <summary>
        /// Liest die Dateien des Ordners; Dateien, deren Name nicht mit ID_Revision beginnt, werden übergangen.
        /// </summary>
        public void LoadHardwareUpdateFiles(string path)
        {
            _updateFiles.Clear();

            if (!Directory.Exists(path))
            {
                return;
            }

            foreach (var datei in Directory.GetFiles(path))
            {
                var teile = Path.GetFileNameWithoutExtension(datei).Split(new[] { '_' }, 3);
                int softwareID, softwareRevision;
                if (teile.Length < 2 || !int.TryParse(teile[0], out softwareID) || !int.TryParse(teile[1], out softwareRevision))
                {
                    continue;
                }

                _updateFiles.Add(new UpdateFile()
                {
                    FullName = datei,
                    SoftwareID = softwareID,
                    SoftwareRevision = softwareRevision,
                    Text = teile.Length > 2 ? teile[2] : "SID " + softwareID + " REV " + softwareRevision
                });
            }
        }

        /// <summary>
        /// Neueste Datei für die Platine, wenn sie neuer ist als deren Software; sonst null.
        /// </summary>
        public UpdateFile CheckUpdateVerfügbar(PlatinenSoftwareNummer platine)
        {
            var neueste = _updateFiles.Where(u => u.SoftwareID == platine.SoftwareID)
                                      .OrderByDescending(u => u.SoftwareRevision)
                                      .FirstOrDefault();

            if (neueste == null || neueste.SoftwareRevision <= platine.SoftwareRevision)
            {
                return null;
            }

            return new UpdateFile(neueste.FullName, platine.IpAdresse, neueste.SoftwareID, neueste.Text)
            {
                SoftwareRevision = neueste.SoftwareRevision
            };
        }
    }
}
