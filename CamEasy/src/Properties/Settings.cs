/*
 * Benutzereinstellungen von Easy (Settings.Default): Sprache, Autopause, Frequenz, Hauskoordinaten,
 * Berichtskopf (Logo, Farbe), Bildbearbeitung, Update-Meldungen, WLAN-Automatik und die zuletzt
 * gewählte Projektart. Gespeichert werden sie im Benutzerprofil (user.config); UpgradeRequired
 * zeigt an, dass die Werte einer Vorversion noch zu übernehmen sind (App: Upgrade()).
 */
using System.Configuration;
using System.Windows;
using System.Windows.Media;

namespace CamEasy.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Wrapped by ApplicationSettingsBase.Synchronized, so reads and writes through Default
        /// share one synchronized instance, created once when the type is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Every caller gets that same instance, so a value set through Default is seen by later
        /// readers in the same process without reloading.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// UserScopedSetting keeps the value per user; the DefaultSettingValue string applies until
        /// a stored value exists and is converted to the property type by the settings provider.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("DE")]
        public string Sprache
        {
            // The indexer key must match the property name exactly, because
            // ApplicationSettingsBase looks the setting up by that name; the cast unboxes the
            // stored object to the declared type.
            get { return ((string)(this["Sprache"])); }
            // Assigning changes only the in-memory value; it reaches user.config only when the
            // settings are saved.
            set { this["Sprache"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            // With its default of true, a settings set without a stored value reports true until
            // something sets it to false and the settings are saved.
            get { return ((bool)(this["UpgradeRequired"])); }
            set { this["UpgradeRequired"] = value; }
        }

        /// <summary>
        /// Autopause der Aufnahme in Sekunden, 0 = aus.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Autopause
        {
            // Unboxing needs a boxed int; values written through this setter always are one.
            get { return ((int)(this["Autopause"])); }
            set { this["Autopause"] = value; }
        }

        /// <summary>
        /// Frequenz in Hz, eine der Einstellungen-Auswahl (512, 633, 640).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("512")]
        public short Frequenz
        {
            // Stored and read as short, so the unboxing cast succeeds only for a boxed short,
            // which the setter's parameter type guarantees.
            get { return ((short)(this["Frequenz"])); }
            set { this["Frequenz"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Hauskoordinaten
        {
            // Independent of HauskoordinatenEinstellung, which keeps its stored order even while
            // this flag is false.
            get { return ((bool)(this["Hauskoordinaten"])); }
            set { this["Hauskoordinaten"] = value; }
        }

        /// <summary>
        /// Fünf Schlüssel der Adressreihenfolge, mit ';' getrennt (HauskoordinatenEinstellungViewModel).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("PLZ;GMD;ORT;STR;HSNR")]
        public string HauskoordinatenEinstellung
        {
            // Kept as one string, so a new order replaces the whole value; this getter checks
            // neither the number of keys nor the separator.
            get { return ((string)(this["HauskoordinatenEinstellung"])); }
            set { this["HauskoordinatenEinstellung"] = value; }
        }

        /// <summary>
        /// Server der Hauskoordinaten-Daten (HauskoordinatenClient.BaseUrl).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://update-files.example")]
        public string HauskoordinatenUpdateUrl
        {
            // Returned as a plain string, in whatever form was stored; the default applies until
            // the user stores another server.
            get { return ((string)(this["HauskoordinatenUpdateUrl"])); }
            set { this["HauskoordinatenUpdateUrl"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UnterstützteAdresseingabe
        {
            get { return ((bool)(this["UnterstützteAdresseingabe"])); }
            set { this["UnterstützteAdresseingabe"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool KameraPositionHalten
        {
            // Defaults to false, like the other option flags in this class.
            get { return ((bool)(this["KameraPositionHalten"])); }
            set { this["KameraPositionHalten"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LogoDateiname
        {
            get { return ((string)(this["LogoDateiname"])); }
            set { this["LogoDateiname"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Left")]
        public HorizontalAlignment LogoAusrichtung
        {
            // The default "Left" is converted to HorizontalAlignment.Left by the enum's type
            // conversion; the getter unboxes to that enum.
            get { return ((HorizontalAlignment)(this["LogoAusrichtung"])); }
            set { this["LogoAusrichtung"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FF000000")]
        public Color BerichtkopfFarbe
        {
            // "#FF000000" is an ARGB string that the Color type converter turns into opaque black;
            // Color is a struct, so the getter returns a copy, and only assigning a new value
            // changes the setting.
            get { return ((Color)(this["BerichtkopfFarbe"])); }
            set { this["BerichtkopfFarbe"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FFFF0000")]
        public Color BildBearbeitungFarbe
        {
            // Same ARGB form; the FF alpha makes the default red fully opaque.
            get { return ((Color)(this["BildBearbeitungFarbe"])); }
            set { this["BildBearbeitungFarbe"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ZeigeUpdateMeldung
        {
            // Independent of ZeigeUpdateMeldungViewer; each flag keeps its own stored value, so
            // turning off one leaves the other unchanged.
            get { return ((bool)(this["ZeigeUpdateMeldung"])); }
            set { this["ZeigeUpdateMeldung"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ZeigeUpdateMeldungViewer
        {
            get { return ((bool)(this["ZeigeUpdateMeldungViewer"])); }
            set { this["ZeigeUpdateMeldungViewer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WlanAutoConnect
        {
            // Stored separately from WlanAutoConnectName, so the name keeps its value while
            // automatic connection is off.
            get { return ((bool)(this["WlanAutoConnect"])); }
            set { this["WlanAutoConnect"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string WlanAutoConnectName
        {
            get { return ((string)(this["WlanAutoConnectName"])); }
            set { this["WlanAutoConnectName"] = value; }
        }

        /// <summary>
        /// "Easy" oder "ZalvoDor" (ProjektartAuswahlViewModel).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Easy")]
        public string LetzteProjektart
        {
            // Any string can be stored here; the getter does not restrict it to the values named
            // above.
            get { return ((string)(this["LetzteProjektart"])); }
            set { this["LetzteProjektart"] = value; }
        }
    }
}
