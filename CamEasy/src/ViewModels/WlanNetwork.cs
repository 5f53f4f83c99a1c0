/*
 * Wraps one entry from the native Wi-Fi list of available networks for display. The constructor
 * stores the raw entry, decodes the SSID as UTF-8 from the byte array and copies the signal
 * quality. The profile name in the entry decides whether the network is known. IsVerbunden and
 * IsAutoConnect are set from outside and notify the view.
 */
using System;
using System.Text;
using CamEasy.UserControls;
using NativeWifi;
using static NativeWifi.Wlan;

namespace CamEasy.ViewModels
{
    public class WlanNetwork : ScreenWithOverlay
    {
        /// <summary>
        /// Notifies on every assignment, even when the value does not change, unlike IsVerbunden.
        /// </summary>
        public bool IsAutoConnect
        {
            get
            {
                return _isAutoConnect;
            }
            set
            {
                _isAutoConnect = value;
                NotifyOfPropertyChange();
            }
        }

        public WlanAvailableNetwork WlanAvailableNetwork
        {
            get { return _wlanAvailableNetwork; }
            // Set only in the constructor and without notification, so Profile and KnownNetwork
            // reflect the entry the object was built with.
            private set
            {
                _wlanAvailableNetwork = value;
            }
        }

        public uint SignalQuality
        {
            get { return _signalQuality; }
            private set
            {
                _signalQuality = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsVerbunden
        {
            get
            {
                return _isVerbunden;
            }
            set
            {
                if (_isVerbunden != value)
                {
                    _isVerbunden = value;
                    NotifyOfPropertyChange();
                }
            }
        }

        public string Ssid
        {
            get { return _ssid; }
            private set
            {
                _ssid = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// An empty or null profile name makes KnownNetwork false; any non-empty name makes it
        /// true.
        /// </summary>
        public string Profile
        {
            get { return _wlanAvailableNetwork.profileName; }
        }

        public bool KnownNetwork
        {
            get
            {
                return !string.IsNullOrEmpty(Profile);
            }
        }

        private string _ssid;
        private WlanAvailableNetwork _wlanAvailableNetwork;
        private uint _signalQuality;
        private bool _isVerbunden;
        private bool _isAutoConnect;

        public WlanNetwork(WlanAvailableNetwork wlanAvailableNetwork)
        {
            WlanAvailableNetwork = wlanAvailableNetwork;
            try
            {
                // Only SSIDLength bytes are decoded; for example, with a length of 4 only the
                // first four bytes of the array are read. If this throws, Ssid stays null and
                // SignalQuality stays 0, because the quality is assigned afterwards.
                Ssid = Encoding.UTF8.GetString(wlanAvailableNetwork.dot11Ssid.SSID, 0, (int)wlanAvailableNetwork.dot11Ssid.SSIDLength);
                SignalQuality = (wlanAvailableNetwork.wlanSignalQuality);
            }
            catch (Exception)
            {

            }
        }
    }
}
