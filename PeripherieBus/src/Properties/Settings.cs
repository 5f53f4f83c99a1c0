namespace PeripherieBus.Properties
{
    /// <summary>
    /// Where the bus reaches the devices over UDP. The devices have addresses 10.10.x.y; they are
    /// reached on the network GeraeteNetz (its first two bytes take the place of 10.10, default
    /// 10.10.0.0, i.e. as addressed) at port GeraetePort, and the bus listens on LokalerPort.
    /// Runs and tests without devices set GeraeteNetz to 127.10.0.0, so that every datagram and
    /// ping stays on this machine (127.0.0.0/8).
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10.10.0.0")]
        public string GeraeteNetz
        {
            get
            {
                return ((string)(this["GeraeteNetz"]));
            }
            set
            {
                this["GeraeteNetz"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7475")]
        public int GeraetePort
        {
            get
            {
                return ((int)(this["GeraetePort"]));
            }
            set
            {
                this["GeraetePort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7475")]
        public int LokalerPort
        {
            get
            {
                return ((int)(this["LokalerPort"]));
            }
            set
            {
                this["LokalerPort"] = value;
            }
        }
    }
}
