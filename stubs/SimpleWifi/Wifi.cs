// Stand-in for the SimpleWifi library (not served by any registry), with only the members
// PushBodyManager calls; the networks come from WlanHost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SimpleWifi
{
    public enum WifiStatus
    {
        Disconnected,
        Connected
    }

    public class WifiStatusEventArgs : EventArgs
    {
        public WifiStatusEventArgs(WifiStatus newStatus)
        {
            NewStatus = newStatus;
        }

        public WifiStatus NewStatus { get; }
    }

    public class Wifi
    {
        public event EventHandler<WifiStatusEventArgs> ConnectionStatusChanged;

        public Wifi()
        {
            WlanHost.StatusChanged += status => ConnectionStatusChanged?.Invoke(this, new WifiStatusEventArgs(status));
        }

        /// <summary>The networks in reach; rescan = look again rather than take the last list.</summary>
        public IEnumerable<AccessPoint> GetAccessPoints(bool rescan)
        {
            if (rescan || _lastScan == null)
            {
                _lastScan = WlanHost.Networks.Select(n => new AccessPoint(n.Name, n.SignalStrength)).ToList();
            }

            return _lastScan;
        }

        private List<AccessPoint> _lastScan;

        /// <summary>Forgets the stored key of a network.</summary>
        public bool DeleteProfile(string name)
        {
            return WlanHost.DeleteProfile(name);
        }

        /// <summary>Leaves the network connected to; wait = return only after the status has changed.</summary>
        public void Disconnect(bool wait)
        {
            if (wait)
            {
                WlanHost.Disconnect();
            }
            else
            {
                Task.Run(() => WlanHost.Disconnect());
            }
        }
    }

    public class AccessPoint
    {
        internal AccessPoint(string name, uint signalStrength)
        {
            Name = name;
            SignalStrength = signalStrength;
        }

        public string Name { get; }

        public uint SignalStrength { get; }

        /// <summary>
        /// Connects in the background and reports the result: overwrite = store the request's key
        /// as the network's profile even when one exists.
        /// </summary>
        public void ConnectAsync(AuthRequest request, bool overwrite, Action<bool> onConnectComplete)
        {
            Task.Run(() =>
            {
                if (overwrite || !WlanHost.HasProfile(Name))
                {
                    WlanHost.SetProfile(Name, request?.Password);
                }

                onConnectComplete?.Invoke(WlanHost.Connect(Name));
            });
        }
    }

    public class AuthRequest
    {
        public AuthRequest(AccessPoint accessPoint)
        {
        }

        public string Password { get; set; }
    }
}
