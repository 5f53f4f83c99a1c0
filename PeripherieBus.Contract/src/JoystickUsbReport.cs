namespace PeripherieBus.Contract
{
    /// <summary>
    /// Ein gelesener HID-Report eines Joysticks/Bedienpults, mit der Art des Geräts und der
    /// Report-Nummer, wie ihn die Joystick-Klassen (017) in ihre Warteschlange legen.
    /// </summary>
    public class JoystickUsbReport
    {
        public enum JoystickTyp
        {
            Joystick,
            Profi,
            Compact,
            Studio,
            StudioV2,
            StudioV3_Links,
            StudioV3_Rechts,
            Connexion3D_TransLeft,
            Connexion3D_TransRight,
            Connexion3D_Buttons,
            Xbox360
        }

        public JoystickUsbReport(JoystickTyp typ, byte[] data, int reportNr)
        {
            Typ = typ;
            Data = data ?? new byte[0];
            ReportNr = reportNr;
        }

        public JoystickTyp Typ { get; }

        public byte[] Data { get; }

        public int ReportNr { get; }
    }
}
