namespace PeripherieBus.Contract
{
    /// <summary>
    /// Antwort einer Platine (ID 6) auf die Betriebsstundenabfrage (ID 4 an 10.10.255.255):
    /// P0 Gruppe, P1 Artikelnummer wie in der Versionsantwort 1943, P2/P3 die Betriebsstunden als
    /// 32-Bit-Wert (P2 unteres, P3 oberes Wort).
    /// </summary>
    public class BetriebsstundenInfo
    {
        public BetriebsstundenInfo(CANMsg msg)
        {
            Gruppe = (Gruppe)msg.P0;
            Artikelnummer = (Artikelnummer)msg.P1;
            Betriebsstunden = (uint)(ushort)msg.P2 | ((uint)(ushort)msg.P3 << 16);
            IpAdresse = (IP_Devices)msg.IP_ADDRESS;
        }

        public Gruppe Gruppe { get; }

        public Artikelnummer Artikelnummer { get; }

        public uint Betriebsstunden { get; }

        public IP_Devices IpAdresse { get; }

        public override string ToString()
        {
            return Artikelnummer + ": " + Betriebsstunden + " h";
        }
    }
}
