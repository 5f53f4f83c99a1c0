namespace PeripherieBus.Contract.CanDelegates
{
    /// <summary>
    /// Nachrichten-IDs des Firmware-Updates über den Bus (UpdateFileProgress, HardwareUpdateViewModel).
    /// Der Rechner sendet InitUpdate (ID 0, P1 = Software-ID) und die Pakete (ID 7, 1026 Bytes:
    /// Offset + 1024 Daten); das Gerät bestätigt das Init mit derselben ID und jedes Paket mit
    /// (Offset, S1, S2) unter der Paket-ID. Während des Flashens lässt CCanBus nur die IDs 0, 7 und 8
    /// durch.
    /// </summary>
    public static class SW_UpdateHandCube
    {
        public enum CanMsgToMCU
        {
            InitUpdate = 0,
            Paket = 7
        }

        public enum CanMsgFromMCU
        {
            InitUpdateAck = 0,
            PaketCheckSumResp = 7
        }
    }
}
