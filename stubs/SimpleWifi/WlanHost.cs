// Stand-in for the SimpleWifi library (not served by any registry): the WLAN the machine sees.
// There is no WLAN adapter here, so the networks in reach are the ones added with AddNetwork; a
// connection succeeds when the key given matches the network's key.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleWifi
{
    public static class WlanHost
    {
        private static readonly object _sync = new object();
        private static readonly Dictionary<string, WlanNetwork> _networks = new Dictionary<string, WlanNetwork>();
        private static readonly Dictionary<string, string> _profiles = new Dictionary<string, string>();
        private static string _connectedNetwork;

        internal static event Action<WifiStatus> StatusChanged;

        /// <summary>A network comes into reach (a WPA2 network when key is given).</summary>
        public static void AddNetwork(string name, uint signalStrength, string key)
        {
            lock (_sync)
            {
                _networks[name] = new WlanNetwork { Name = name, SignalStrength = signalStrength, Key = key };
            }
        }

        /// <summary>Name of the network connected to, or null.</summary>
        public static string ConnectedNetwork
        {
            get { lock (_sync) { return _connectedNetwork; } }
        }

        /// <summary>Whether a profile (stored key) exists for the network.</summary>
        public static bool HasProfile(string name)
        {
            lock (_sync) { return _profiles.ContainsKey(name); }
        }

        internal static List<WlanNetwork> Networks
        {
            get { lock (_sync) { return _networks.Values.ToList(); } }
        }

        internal static void SetProfile(string name, string key)
        {
            lock (_sync) { _profiles[name] = key; }
        }

        internal static bool DeleteProfile(string name)
        {
            lock (_sync) { return _profiles.Remove(name); }
        }

        internal static bool Connect(string name)
        {
            bool connected;

            lock (_sync)
            {
                WlanNetwork network;
                string key;
                connected = _networks.TryGetValue(name, out network) &&
                            _profiles.TryGetValue(name, out key) &&
                            (string.IsNullOrEmpty(network.Key) || network.Key == key);

                if (connected)
                {
                    _connectedNetwork = name;
                }
            }

            if (connected)
            {
                StatusChanged?.Invoke(WifiStatus.Connected);
            }

            return connected;
        }

        internal static void Disconnect()
        {
            bool wasConnected;

            lock (_sync)
            {
                wasConnected = _connectedNetwork != null;
                _connectedNetwork = null;
            }

            if (wasConnected)
            {
                StatusChanged?.Invoke(WifiStatus.Disconnected);
            }
        }

        internal class WlanNetwork
        {
            public string Name;
            public uint SignalStrength;
            public string Key;
        }
    }
}
