// Stand-in for the Managed Wifi API (namespace NativeWifi, not served by any registry):
// WlanClient and its interfaces, with only the members kshellLib (WWlanTool) and
// CamEasy (WLANFunctions: Scan, ConnectSynchronously, GetProfileXml) call.
// The interfaces are this machine's wireless adapters (System.Net.NetworkInformation); the
// stand-in has no radio access, so a scan finds no network in reach, profiles are kept in
// memory, and a connect attempt ends with ConnectionAttemptFail.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace NativeWifi
{
    public class WlanClient
    {
        private readonly WlanInterface[] _interfaces;

        public WlanClient()
        {
            _interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .Select(n => new WlanInterface(n))
                .ToArray();
        }

        public WlanInterface[] Interfaces
        {
            get { return _interfaces; }
        }

        public class WlanInterface
        {
            public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);

            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            private const int ERROR_NOT_FOUND = 1168;
            private const int ERROR_ALREADY_EXISTS = 183;

            private readonly NetworkInterface _networkInterface;
            private readonly Dictionary<string, string> _profiles = new Dictionary<string, string>();
            private string _connectedProfile;

            internal WlanInterface(NetworkInterface networkInterface)
            {
                _networkInterface = networkInterface;
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get
                {
                    return _networkInterface.OperationalStatus == OperationalStatus.Up
                        ? Wlan.WlanInterfaceState.Connected
                        : Wlan.WlanInterfaceState.Disconnected;
                }
            }

            /// <summary>The connection of the interface; throws while it is not connected.</summary>
            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    if (InterfaceState != Wlan.WlanInterfaceState.Connected)
                        throw new Win32Exception(ERROR_NOT_FOUND, "The interface is not connected.");

                    var name = _connectedProfile ?? "";
                    return new Wlan.WlanConnectionAttributes
                    {
                        isState = Wlan.WlanInterfaceState.Connected,
                        profileName = name,
                        wlanAssociationAttributes = new Wlan.WlanAssociationAttributes { dot11Ssid = Wlan.ToDot11Ssid(name) }
                    };
                }
            }

            /// <summary>Networks in reach: none, the stand-in cannot scan.</summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                return new Wlan.WlanAvailableNetwork[0];
            }

            public Wlan.WlanBssEntry[] GetNetworkBssList()
            {
                return new Wlan.WlanBssEntry[0];
            }

            /// <summary>Stores a profile under the &lt;name&gt; of its XML.</summary>
            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                var root = XElement.Parse(profileXml);
                var name = root.Elements().First(e => e.Name.LocalName == "name").Value;
                if (_profiles.ContainsKey(name) && !overwrite)
                    throw new Win32Exception(ERROR_ALREADY_EXISTS, "Profile exists: " + name);
                _profiles[name] = profileXml;
            }

            public void DeleteProfile(string profileName)
            {
                if (!_profiles.Remove(profileName))
                    throw new Win32Exception(ERROR_NOT_FOUND, "No profile: " + profileName);
            }

            /// <summary>
            /// Starts a connection by profile; the outcome arrives through WlanConnectionNotification.
            /// No network is in reach of the stand-in, so the attempt fails.
            /// </summary>
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile)
            {
                if (!_profiles.ContainsKey(profile))
                    throw new Win32Exception(ERROR_NOT_FOUND, "No profile: " + profile);

                Notify(Wlan.WlanNotificationCodeAcm.ConnectionStart, profile);
                Notify(Wlan.WlanNotificationCodeAcm.ConnectionAttemptFail, profile);
            }

            /// <summary>
            /// Connects by profile and waits for the outcome; true when the profile is connected.
            /// The stand-in's Connect reports its outcome at once, so the timeout is not waited for.
            /// </summary>
            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, int connectTimeout)
            {
                bool verbunden = false;
                WlanConnectionNotificationEventHandler ergebnis = (notifyData, connNotifyData) =>
                {
                    if (connNotifyData.profileName == profile && notifyData.notificationCode == (int)Wlan.WlanNotificationCodeAcm.ConnectionComplete)
                        verbunden = true;
                };

                WlanConnectionNotification += ergebnis;
                try
                {
                    Connect(connectionMode, bssType, profile);
                }
                finally
                {
                    WlanConnectionNotification -= ergebnis;
                }
                return verbunden;
            }

            /// <summary>The XML of a stored profile.</summary>
            public string GetProfileXml(string profileName)
            {
                string xml;
                if (!_profiles.TryGetValue(profileName, out xml))
                    throw new Win32Exception(ERROR_NOT_FOUND, "No profile: " + profileName);
                return xml;
            }

            /// <summary>Requests a scan; the stand-in has no radio, so the list of networks stays empty.</summary>
            public void Scan()
            {
            }

            public void Disconnect()
            {
                if (_connectedProfile == null)
                    return;
                var profile = _connectedProfile;
                Notify(Wlan.WlanNotificationCodeAcm.Disconnecting, profile);
                _connectedProfile = null;
                Notify(Wlan.WlanNotificationCodeAcm.Disconnected, profile);
            }

            private void Notify(Wlan.WlanNotificationCodeAcm code, string profile)
            {
                WlanConnectionNotification?.Invoke(
                    new Wlan.WlanNotificationData { notificationSource = Wlan.WlanNotificationSource.ACM, notificationCode = (int)code },
                    new Wlan.WlanConnectionNotificationData { profileName = profile });
            }
        }
    }
}
