namespace PushBodyManager.Properties
{
    /// <summary>
    /// Where the PushBuddy is reached over UDP once its WLAN is joined. The defaults are the
    /// PushBuddy's own address (10.123.45.1:9393) and the local port 9393; runs and tests on a
    /// machine without a PushBuddy point them at a peer on 127.0.0.1.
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
        [global::System.Configuration.DefaultSettingValueAttribute("10.123.45.1")]
        public string PushBuddyIpAdresse
        {
            get
            {
                return ((string)(this["PushBuddyIpAdresse"]));
            }
            set
            {
                this["PushBuddyIpAdresse"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9393")]
        public int PushBuddyPort
        {
            get
            {
                return ((int)(this["PushBuddyPort"]));
            }
            set
            {
                this["PushBuddyPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9393")]
        public int PushBuddyLokalerPort
        {
            get
            {
                return ((int)(this["PushBuddyLokalerPort"]));
            }
            set
            {
                this["PushBuddyLokalerPort"] = value;
            }
        }
    }
}
