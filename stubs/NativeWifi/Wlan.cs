// Stand-in for the Managed Wifi API (namespace NativeWifi, not served by any registry): the WLAN
// data types, with only the members kshellLib (WWlanTool) uses.
using System;

namespace NativeWifi
{
    public static class Wlan
    {
        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 0x1,
            IncludeAllManualHiddenProfiles = 0x2
        }

        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        public enum Dot11AuthAlgorithm : uint
        {
            IEEE80211_Open = 1,
            IEEE80211_SharedKey = 2,
            WPA = 3,
            WPA_PSK = 4,
            WPA_None = 5,
            RSNA = 6,
            RSNA_PSK = 7
        }

        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        public enum WlanConnectionMode
        {
            Profile = 0,
            TemporaryProfile,
            DiscoverySecure,
            DiscoveryUnsecure,
            Auto,
            Invalid
        }

        [Flags]
        public enum WlanProfileFlags
        {
            AllUser = 0,
            GroupPolicy = 1,
            User = 2
        }

        [Flags]
        public enum WlanNotificationSource
        {
            None = 0,
            ACM = 0x8,
            MSM = 0x10
        }

        public enum WlanNotificationCodeAcm
        {
            ConnectionStart = 9,
            ConnectionComplete = 10,
            ConnectionAttemptFail = 11,
            Disconnecting = 20,
            Disconnected = 21
        }

        public enum WlanNotificationCodeMsm
        {
            Associating = 1,
            Associated = 2,
            Connected = 6,
            Disconnected = 10
        }

        /// <summary>An SSID: up to 32 bytes, of which the first SSIDLength count.</summary>
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            /// <summary>
            /// Unlike the Managed Wifi API, SSID is not marshalled here as a fixed 32-byte array.
            /// </summary>
            public byte[] SSID;
        }

        /// <summary>
        /// This carries four of the Managed Wifi API's fields, and none for BSS type,
        /// connectability or security.
        /// </summary>
        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public uint wlanSignalQuality;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
        }

        public struct WlanBssEntry
        {
            public Dot11Ssid dot11Ssid;
            public uint linkQuality;
        }

        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public uint wlanSignalQuality;
        }

        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
        }

        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
        }

        public struct WlanConnectionNotificationData
        {
            public string profileName;
        }

        /// <summary>Builds the SSID of a network name (the bytes of the name, at most 32).</summary>
        internal static Dot11Ssid ToDot11Ssid(string name)
        {
            var bytes = new byte[32];
            // ASCII encoding turns a non-ASCII character into '?', and only 32 bytes are kept: a
            // 40-character name gives SSIDLength 32, and null gives 0.
            var raw = System.Text.Encoding.ASCII.GetBytes(name ?? "");
            var len = Math.Min(raw.Length, 32);
            Array.Copy(raw, bytes, len);
            return new Dot11Ssid { SSID = bytes, SSIDLength = (uint)len };
        }
    }
}
