namespace PeripherieBus.Contract.HardwareUpdate
{
    /// <summary>
    /// Eine Firmwaredatei für eine Platine: Pfad, Zieladresse im Kameranetz, Software-ID (geht im
    /// Init-Paket an das Gerät) und ein Anzeigetext für den Updatedialog.
    /// </summary>
    public class UpdateFile
    {
        public UpdateFile()
        {
        }

        public UpdateFile(string fullName, IP_Devices ipAdresse, int softwareID, string text)
        {
            FullName = fullName;
            IpAdresse = ipAdresse;
            SoftwareID = softwareID;
            Text = text;
        }

        public string FullName { get; set; }

        public IP_Devices IpAdresse { get; set; }

        public int SoftwareID { get; set; }

        public int SoftwareRevision { get; set; }

        public string Text { get; set; }
    }
}
