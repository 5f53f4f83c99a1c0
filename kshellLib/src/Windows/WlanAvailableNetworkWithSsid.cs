/*
 * Pairs a native wireless network record with an SSID string supplied by the caller. The signal
 * quality and default authentication algorithm are read straight from the wrapped record on each
 * access, and the SSID is kept exactly as passed to the constructor, with no conversion or check.
 */
using NativeWifi;
using System.Security.Cryptography;

namespace kshellLib.Windows
{
    public class WlanAvailableNetworkWithSsid
    {
        #region private Felder

        private Wlan.WlanAvailableNetwork _wlanAvailableNetwork;
        private string _ssid;
        #endregion
        #region öffentliche Eigenschaften

        public Wlan.WlanAvailableNetwork WlanAvailableNetwork
        {
            get { return _wlanAvailableNetwork; }
        }

        public string Ssid
        {
            get { return _ssid; }
        }

        public uint WlanSignalQuality
        {
            get { return _wlanAvailableNetwork.wlanSignalQuality; }
        }

        public Wlan.Dot11AuthAlgorithm Dot11DefaultAuthAlgorithm
        {
            get { return _wlanAvailableNetwork.dot11DefaultAuthAlgorithm; }
        }
        #endregion
        #region Konstruktoren

        public WlanAvailableNetworkWithSsid(Wlan.WlanAvailableNetwork wlanAvailableNetwork, string ssid)
        {
            _wlanAvailableNetwork = wlanAvailableNetwork;
            _ssid = ssid;
        }
        #endregion
    }
}
