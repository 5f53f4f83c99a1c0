/*
 * Scans the first wireless interface for networks in range, lets the user pick one and connects by
 * writing a WPA2-PSK profile that carries the typed passphrase. The window is its own DataContext,
 * so the list box binds to AvailableNetworks and SelectedAvailableNetwork, and both raise
 * PropertyChanged when set. Window_Loaded scans once and starts a ten-second timer. On each tick
 * the timer marshals the interface state, IPv4 addresses, current SSID and link quality onto the
 * UI thread. UpdateAvailableNetworks is what sets _firstWlanInterface, and the connect, disconnect
 * and timer paths all depend on it. Disconnecting deletes the profile named by the displayed SSID
 * before disconnecting.
 */
using NativeWifi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using Functions;
using System.ComponentModel;
using System.Timers;
using System.Threading;
using kshellLib.Helpers;
using kshellLib.VideoPlayer;

namespace kshellLib.Windows
{
    /// <summary>
    /// Interaktionslogik für WWlanTool.xaml
    /// </summary>
    public partial class WWlanTool : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged so the XAML bindings refresh the list and the
        /// selection.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Replaced with a new client on every scan, and _firstWlanInterface is taken from the
        /// latest one.
        /// </summary>
        private NativeWifi.WlanClient _client;

        private List<WlanAvailableNetworkWithSsid> _availableNetworks;

        /// <summary>
        /// Stays null until a scan finds at least one interface, and every handler checks it before
        /// use.
        /// </summary>
        private NativeWifi.WlanClient.WlanInterface _firstWlanInterface;

        private WlanAvailableNetworkWithSsid _selectedAvailableNetwork;

        /// <summary>
        /// Two-way bound to the list box selection; btnConnect_Click reads its Ssid to name and
        /// target the profile.
        /// </summary>
        public WlanAvailableNetworkWithSsid SelectedAvailableNetwork
        {
            get { return _selectedAvailableNetwork; }
            set
            {
                _selectedAvailableNetwork = value;
                OnPropertyChanged("SelectedAvailableNetwork");
            }
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the handler must go through the Dispatcher to
        /// touch controls.
        /// </summary>
        private System.Timers.Timer _timerUpdateValues;

        /// <summary>
        /// Each scan assigns a new list rather than changing the old one, and the setter's
        /// notification is what makes the bound list box show it.
        /// </summary>
        public List<WlanAvailableNetworkWithSsid> AvailableNetworks
        {
            get
            {
                return _availableNetworks;
            }

            set
            {
                _availableNetworks = value;
                OnPropertyChanged("AvailableNetworks");
            }
        }

        public WWlanTool()
        {
            InitializeComponent();
            // Binding paths in the XAML resolve against this window's own properties.
            DataContext = this;
        }

        /// <summary>
        /// Lists the first interface's visible networks and keeps one entry per decoded SSID, with
        /// the first one seen kept; two access points broadcasting the same name give a single list
        /// item. With no interface it shows a message and leaves AvailableNetworks and
        /// _firstWlanInterface unchanged.
        /// </summary>
        private void UpdateAvailableNetworks()
        {
            _client = new WlanClient();

            if (_client.Interfaces.Count() > 0)
            {
                _firstWlanInterface = _client.Interfaces.First();

                var networksAvailable = _firstWlanInterface.GetAvailableNetworkList(0);

                var networksWithSsid = new List<WlanAvailableNetworkWithSsid>();

                foreach (Wlan.WlanAvailableNetwork network in networksAvailable)
                {


                    string ssid = GetStringForSSID(network.dot11Ssid);

                    if (!networksWithSsid.Any(n => n.Ssid == ssid))
                    {
                        var availableNetworkWithSsid = new WlanAvailableNetworkWithSsid(network, ssid);

                        networksWithSsid.Add(availableNetworkWithSsid);
                    }
                }

                AvailableNetworks = networksWithSsid;
            }
            else
            {
                MessageBox.Show("Kein Wlan Gerät erkannt!");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Decodes only the first SSIDLength bytes of the fixed buffer, so any padding after them
        /// is ignored; for example, length 4 followed by the bytes of "Home" and zeros gives
        /// "Home".
        /// </summary>
        private static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            return Encoding.UTF8.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        /// <summary>
        /// Any exception from the native calls below is caught and shown in a message, so a failed
        /// connect is reported.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedAvailableNetwork == null)
                {
                    MessageBox.Show("Bitte erst verfügbares Wlan auswählen!");
                    return;
                }

                if (_firstWlanInterface == null)
                {
                    MessageBox.Show("Kein Wlan Gerät erkannt!");
                    return;
                }



                // Does nothing when the interface is already connected to a profile named like the
                // selected SSID; profile name and SSID can be compared because the profiles
                // written here are named after their SSID.
                if (!(_firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected &&
                    _firstWlanInterface.CurrentConnection.isState == Wlan.WlanInterfaceState.Connected
                   && _firstWlanInterface.CurrentConnection.profileName == SelectedAvailableNetwork.Ssid))
                {
                    // Removing the handler before adding it keeps it subscribed only once, however
                    // often the button is clicked.
                    _firstWlanInterface.WlanConnectionNotification -= FirstWlanInterface_WlanConnectionNotification;

                    _firstWlanInterface.WlanConnectionNotification += FirstWlanInterface_WlanConnectionNotification;

                    // Escaping turns characters such as & and < into entities, so an SSID or
                    // passphrase that contains them still yields well-formed profile XML.
                    string ssidXml = System.Security.SecurityElement.Escape(SelectedAvailableNetwork.Ssid);
                    string passwordXml = System.Security.SecurityElement.Escape(tbPassword.Text);

                    // Builds a profile named and keyed by the SSID with manual connection mode, no
                    // auto-switch, WPA2-PSK with AES, and the passphrase as key material marked
                    // not protected.
                    string wifiProfile = $@"<?xml version=""1.0""?><WLANProfile xmlns=""http://www.microsoft.com/networking/WLAN/profile/v1""><name>{ssidXml}</name><SSIDConfig><SSID><name>{ssidXml}</name></SSID></SSIDConfig><connectionType>ESS</connectionType><connectionMode>manual</connectionMode><autoSwitch>false</autoSwitch><MSM><security><authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>{passwordXml}</keyMaterial></sharedKey></security></MSM></WLANProfile>";

                    // The true argument overwrites an existing profile of the same name, so
                    // retrying with a corrected passphrase replaces the old one.
                    _firstWlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, wifiProfile, true);

                    // Connects by profile name, which equals the SSID used above; progress is
                    // reported afterwards through WlanConnectionNotification.
                    _firstWlanInterface.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, SelectedAvailableNetwork.Ssid);
                }



               
            }
            catch (Exception ex)
            {
                MessageBox.Show("Verbindung fehlgeschlagen: " + ex.Message);
            }
        }

        /// <summary>
        /// notificationCode is read according to notificationSource: the same number is cast to an
        /// ACM code or to an MSM code depending on the branch.
        /// </summary>
        private void FirstWlanInterface_WlanConnectionNotification(NativeWifi.Wlan.WlanNotificationData notifyData, NativeWifi.Wlan.WlanConnectionNotificationData connNotifyData)
        {
            try
            {


                switch (notifyData.notificationSource)
                {
                    case Wlan.WlanNotificationSource.ACM:

                        switch ((Wlan.WlanNotificationCodeAcm)notifyData.notificationCode)
                        {
                            case Wlan.WlanNotificationCodeAcm.ConnectionStart:

                                break;
                            case Wlan.WlanNotificationCodeAcm.Disconnecting:
                                break;
                            case Wlan.WlanNotificationCodeAcm.Disconnected:
                                break;
                            case Wlan.WlanNotificationCodeAcm.ConnectionComplete:
                                break;
                        }

                        break;
                    case Wlan.WlanNotificationSource.MSM:

                        switch ((Wlan.WlanNotificationCodeMsm)notifyData.notificationCode)
                        {

                        }

                        break;

                }
            }
            catch (Exception ex)
            {

            }
        }

        private string GetIpAdresses()
        {
            var addresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork).Select(x => x.ToString()).ToArray();

            string returnedAddresses = "";
            foreach (var addr in addresses)
            {
                returnedAddresses += $"{addr.ToString()} ";
            }
            return returnedAddresses;
        }

        /// <summary>
        /// Any failure here shows one message, and the timer stays unstarted if the failure came
        /// before Start.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _client = new WlanClient();

                UpdateAvailableNetworks();

                _timerUpdateValues = new System.Timers.Timer();
                // The interval is in milliseconds, so the status panel first fills in ten seconds
                // after loading.
                _timerUpdateValues.Interval = 10000;

                _timerUpdateValues.Elapsed += _timerUpdateValues_Elapsed;
                _timerUpdateValues.Start();


            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim initialisieren");
            }

        }

        /// <summary>
        /// Stops the timer while the update is queued and starts it again afterwards so that ticks
        /// do not overlap. BeginInvoke returns at once, so the restart happens before the queued UI
        /// work runs.
        /// </summary>
        private void _timerUpdateValues_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timerUpdateValues.Stop();

            // No update is queued until a scan has found an interface, but the timer keeps
            // running.
            if (_firstWlanInterface != null)
            {

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    

                    try
                    {
                        tbConnectionState.Text = _firstWlanInterface.InterfaceState.ToString();
                    }
                    catch (Exception)
                    {
                        tbConnectionState.Text = "Fehler beim auslesen";
                    }

                    try
                    {
                        tbIpAdress.Text = GetIpAdresses();
                    }
                    catch (Exception)
                    {
                        tbIpAdress.Text = "Fehler beim auslesen";
                    }


                    try
                    {
                        // The current connection is read only while Connected; otherwise the field
                        // is cleared.
                        if (_firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                        {
                            tbConnectedNetwork.Text = GetStringForSSID(_firstWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                        }
                        else
                        {
                            tbConnectedNetwork.Text = "";
                        }
                    }
                    catch (Exception)
                    {
                        tbConnectedNetwork.Text = "Fehler beim auslesen";
                    }




                    try
                    {
                        // The BSS list has one entry per access point, so the loop below can match
                        // several entries for one SSID.
                        var networkBssList = _firstWlanInterface.GetNetworkBssList();


                        if (_firstWlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                        {
                            foreach (var network in networkBssList)
                            {
                                // Compares the raw SSID buffers of the connected network and of
                                // each BSS entry.
                                if (AreByteArraysEqual(_firstWlanInterface.CurrentConnection.wlanAssociationAttributes.dot11Ssid.SSID, network.dot11Ssid.SSID))
                                {
                                    // When several entries match, the last one's quality remains;
                                    // when none match, the previous text stays.
                                    tbSignalStrength.Text = network.linkQuality.ToString();
                                }
                            }
                        }
                        else
                        {
                            tbSignalStrength.Text = "";
                        }
                    }
                    catch (Exception)
                    {
                        tbSignalStrength.Text = "Fehler beim auslesen";
                    }



                }));


            }


            _timerUpdateValues.Start();
        }

        /// <summary>
        /// Builds a 32-byte buffer from the low byte of each character, zero-padded, e.g. "AB"
        /// gives 0x41, 0x42 and then 30 zeros; more than 32 characters throws
        /// IndexOutOfRangeException.
        /// </summary>
        private byte[] GetSsidBytes(string ssid)
        {
            byte[] retSsid = new byte[32];
            var chars = ssid.ToArray();
            int count = 0;
            foreach (var c in chars)
            {
                var bytes = BitConverter.GetBytes(c);

                retSsid[count] = bytes[0];

                count++;
            }
            return retSsid;
        }

        /// <summary>
        /// Returns true only when both arrays have the same length and every byte matches, and
        /// stops at the first difference.
        /// </summary>
        private bool AreByteArraysEqual(byte[] array1, byte[] array2)
        {
            bool retVal = true;

            if (array1.Length == array2.Length)
            {
                for (int count = 0; count < array1.Length; count++)
                {
                    if (array1[count] != array2[count])
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Unhooks and disposes the timer so it raises no further ticks for the closed window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_timerUpdateValues != null)
            {
                _timerUpdateValues.Elapsed -= _timerUpdateValues_Elapsed;
                _timerUpdateValues.Stop();
                _timerUpdateValues.Dispose();
            }
        }

        /// <summary>
        /// Rescans with a fresh client, replacing both the bound list and _firstWlanInterface.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateAvailableNetworks();
        }

        /// <summary>
        /// Deletes the profile whose name equals the connected-network text from the last timer
        /// tick, ignoring any failure, and then disconnects; profiles made by this window are named
        /// after their SSID, so this removes them.
        /// </summary>
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            if (_firstWlanInterface == null)
            {
                MessageBox.Show("Kein Wlan Gerät erkannt!");
                return;
            }

            try
            {
                _firstWlanInterface.DeleteProfile(tbConnectedNetwork.Text);
            }
            catch (Exception ex)
            {

            }


            _firstWlanInterface.Disconnect();
        }

        private void btnTastatur_Click(object sender, RoutedEventArgs e)
        {
            // Starts the Windows on-screen keyboard, then focuses the password box so that the
            // keys go there.
            ProcessHelper.StartProcess("C:\\Windows\\System32\\osk.exe", "", false);

            tbPassword.Focus();
        }
    }
}
