/*
 * Backs the WLAN screen: it lists nearby networks, marks the one currently joined, and connects,
 * disconnects or auto-connects through the injected INetworkFunctions. Refreshes run through
 * Update, which scans at most every ten seconds on a worker thread. Update then removes duplicate
 * and empty SSIDs and fills Networks on the UI dispatcher, after which Check_WlanConnected sets
 * the IsVerbunden flags and IsConnectionEnabled. The auto-connect choice lives both in
 * _autoConnect and in the application settings, together with the chosen SSID. Connecting to an
 * unconnected network first tries its stored profile; if it is still unconnected, an on-screen
 * keyboard overlay opens and the entered text is used as the key.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CamEasy.Properties;
using CamEasy.UserControls;
using NativeWifi;

namespace CamEasy.ViewModels
{
    public class WlanViewModel : ScreenWithOverlay
    {
        ObservableCollection<WlanNetwork> _networks = new ObservableCollection<WlanNetwork>();
        /// <summary>
        /// Cached copy of the saved auto-connect flag, read once when the view model is built; the
        /// AutoConnect setter keeps the cache and the setting in step.
        /// </summary>
        private bool _autoConnect = Settings.Default.WlanAutoConnect;


        public string LetzteAktualisierung
        {
            get
            {
                return _letzteAktualisierung;
            }
            set
            {
                _letzteAktualisierung = value;
                NotifyOfPropertyChange();
            }
        }

        public WlanClient.WlanInterface FirstWlanInterface
        {
            get { return _firstWlanInterface; }
            set
            {
                _firstWlanInterface = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsConnectionEnabled
        {
            get
            {
                return _isConnectionEnabled;
            }
            set
            {
                _isConnectionEnabled = value;
                NotifyOfPropertyChange();
            }
        }

        public TextTastaturViewModel TextTastaturViewModel
        {
            get { return _textTastaturViewModel; }
            set
            {
                _textTastaturViewModel = value;
                NotifyOfPropertyChange();
            }
        }

        public string Title
        {
            get { return pelriRel.App.GetResourceString("s2467"); }
        }

        /// <summary>
        /// Returns true only when auto-connect is on and the selected network's Ssid equals the
        /// stored name. As a side effect it writes the same result into the selected network's
        /// IsAutoConnect, so reading this property also refreshes that flag.
        /// </summary>
        public bool AutoConnect
        {
            get
            {
                if (_autoConnect)
                {
                    if (SelectedNetwork?.Ssid == Settings.Default.WlanAutoConnectName)
                    {
                        SelectedNetwork.IsAutoConnect = true;
                        return true;
                    }
                }

                if (SelectedNetwork != null) SelectedNetwork.IsAutoConnect = false;
                return false;
            }
            set
            {
                // The choice is saved at once. Switching on stores the selected SSID, or an empty
                // name when nothing is selected; switching off clears the name. Save writes both
                // settings before the cached field and the binding are updated.
                CamEasy.Properties.Settings.Default.WlanAutoConnect = value;
                
                if (!value)
                {
                    CamEasy.Properties.Settings.Default.WlanAutoConnectName = string.Empty;
                }
                else
                {
                    CamEasy.Properties.Settings.Default.WlanAutoConnectName = (SelectedNetwork?.Ssid ?? string.Empty);
                }

                CamEasy.Properties.Settings.Default.Save();

                _autoConnect = value;
                NotifyOfPropertyChange();
            }
        }

        public WlanNetwork SelectedNetwork
        {
            get { return _selectedNetwork; }
            set
            {
                _selectedNetwork = value;
                NotifyOfPropertyChange();
                // The AutoConnect getter depends on the selection, so the binding re-reads it here
                // and the newly selected network's IsAutoConnect is set accordingly.
                NotifyOfPropertyChange(nameof(AutoConnect));
            }
        }

        public ObservableCollection<WlanNetwork> Networks
        {
            get { return _networks; }
            set
            {
                _networks = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Raised from Check_WlanConnected once for every listed network whose SSID matches the
        /// current connection.
        /// </summary>
        public event Action ConnectionChanged;

        private WlanNetwork _selectedNetwork;
        private TextTastaturViewModel _textTastaturViewModel;
        private bool _isConnectionEnabled;
        /// <summary>
        /// Time of the last radio scan; MinValue makes the first Update scan immediately.
        /// </summary>
        private DateTime _lastScan = DateTime.MinValue;
        private WlanClient.WlanInterface _firstWlanInterface;
        private string _letzteAktualisierung;
        private INetworkFunctions _networkFunctions;
        /// <summary>
        /// Set while an Update is running so that overlapping refresh requests return early instead
        /// of starting a second scan.
        /// </summary>
        private bool _updating = false;

        public WlanViewModel(INetworkFunctions networkFunctions)
        {
            _networkFunctions = networkFunctions;
        }

        protected override async void OnActivate()
        {
            base.OnActivate();

            // Auto-connect is tried only when the cached flag and the saved setting are both on
            // and no connection is marked. The auto-connect path runs its own Update, so only the
            // other branch refreshes here.
            if (_autoConnect && Settings.Default.WlanAutoConnect && !IsConnectionEnabled)
            {
                TryAutoConnectWlan();
            }
            else
            {
                await Update(true);
            }
        }



        /// <summary>
        /// Compares the SSID reported as current with every listed network, setting IsVerbunden on
        /// matches and clearing it on the rest. IsConnectionEnabled ends true only if at least one
        /// network matched, so an empty list or no current WLAN leaves it false.
        /// </summary>
        private void Check_WlanConnected()
        {
            string currWlan = _networkFunctions.GetCurrentWlan();

            bool gefunden = false;
            foreach (var network in Networks)
            {
                if (currWlan == network.Ssid)
                {
                    network.IsVerbunden = true;
                    IsConnectionEnabled = true;
                    gefunden = true;
                    ConnectionChanged?.Invoke();
                }
                else
                {
                    network.IsVerbunden = false;
                }
            }

            if (!gefunden)
                IsConnectionEnabled = false;
        }


        private void OnAutoConnect(bool connected)
        {
        }

        /// <summary>
        /// Starts the automatic connection, waits 100 ms on the calling thread, then refreshes the
        /// list so that the connected network gets marked.
        /// </summary>
        public async void TryAutoConnectWlan()
        {
            _networkFunctions.AutoConnect(OnAutoConnect);
            System.Threading.Thread.Sleep(100);
            await Update(true);
        }

        /// <summary>
        /// Asks for a connection with the selected network's stored profile; Connect calls this
        /// only after finding SelectedNetwork in Networks.
        /// </summary>
        public async void TryAutoConnectSpecificWlan()
        {
            _networkFunctions.AutoConnect(OnAutoConnect, SelectedNetwork.Profile);
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Refreshes Networks in three chained steps on the thread pool: an optional scan, the
        /// lookup of available networks, and the rebuild of the list. While another refresh is
        /// still running it returns a 1 ms delay instead, so awaiting callers finish without doing
        /// any work.
        /// </summary>
        private Task Update(bool? forceUpdate = false)
        {
            if (_updating)
                return Task.Delay(1);
            _updating = true;

            return Task.Run(() =>
            {
                _updating = true;
                // Scans only if more than ten seconds have passed since the last scan. For
                // example, a refresh four seconds after a scan just re-reads the networks that the
                // last scan found.
                if ((DateTime.UtcNow - _lastScan).TotalSeconds > 10)
                {
                    _networkFunctions.Scan();
                    _lastScan = DateTime.UtcNow;
                }
            }).ContinueWith((_) =>
            {
                return _networkFunctions.GetAvailableNetworks();
            }).ContinueWith(t =>
            {
              // t.Result rethrows a failure from the earlier steps; the finally block still clears
              // _updating so that later refreshes are not blocked.
              try
              {
                var res = t.Result;

                // A null result leaves the current list and connection flags as they were.
                if (res != null)
                {
                    LetzteAktualisierung = pelriRel.App.GetResourceString("s2608") + " " + DateTime.Now.ToLongTimeString();
                    // Networks is bound to the UI, so it is cleared and filled on the dispatcher
                    // thread, with one Invoke per added item.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Networks.Clear();
                    });
                    if (res != null)
                    {
                        List<WlanNetwork> tempNetworkList = new List<WlanNetwork>();
                        foreach (var network in res)
                        {
                            WlanNetwork wlanNetwork = new WlanNetwork(network);
                            tempNetworkList.Add(wlanNetwork);
                        }

                        // Duplicates are removed before empty SSIDs are skipped, so the first
                        // entry for each SSID is the one kept.
                        tempNetworkList = ohneDoppelte(tempNetworkList);


                        foreach (var zwischenItem in tempNetworkList)
                        {
                            if (!String.IsNullOrEmpty(zwischenItem.Ssid))
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    Networks.Add(zwischenItem);
                                });
                            }
                        }
                    }

                    // Runs after the list is filled, so the connected flags are set on the new
                    // WlanNetwork objects.
                    Check_WlanConnected();
                }

              }
              finally
              {
                _updating = false;
              }
            });
        }

        /// <summary>
        /// Keeps the first network seen for each SSID and drops later ones, preserving order. For
        /// SSIDs A, B, A, the counter for A is 0 at the first A (kept) and 1 at the second
        /// (removed), giving A, B. The input list itself is not modified.
        /// </summary>
        static List<WlanNetwork> ohneDoppelte(List<WlanNetwork> stringList)
        {
            var stringOccurence = new Dictionary<string, int>();
            foreach (WlanNetwork wlanNetwork in stringList)
            {
                stringOccurence[wlanNetwork.Ssid] = 0;
            }
            var result = new List<WlanNetwork>(stringList);
            result.RemoveAll(x => stringOccurence[x.Ssid]++ > 0);
            return result;
        }

        public void Ok()
        {
            TryClose();
        }

        /// <summary>
        /// Manual refresh; it is still limited by the ten-second scan interval and is skipped while
        /// another refresh runs.
        /// </summary>
        public async void Aktualisieren()
        {
            await Update(false);
        }

        /// <summary>
        /// Disconnects, then refreshes the IsVerbunden flags and IsConnectionEnabled.
        /// </summary>
        public void Disconnect()
        {
            _networkFunctions.DisconnectWlan();
            Check_WlanConnected();
        }

        /// <summary>
        /// Tries the selected network's stored profile if it is listed and not yet connected. If it
        /// is still unconnected afterwards, the keyboard overlay is shown to enter the key, and the
        /// connection is checked once more after the overlay closes.
        /// </summary>
        public async void Connect(ListView networkList, object dataContext)
        {
            foreach (var wlanNetwork in Networks)
            {
                if (wlanNetwork == SelectedNetwork && !SelectedNetwork.IsVerbunden)
                {
                    TryAutoConnectSpecificWlan();
                    break;
                }
            }

            Check_WlanConnected();
            if (SelectedNetwork?.IsVerbunden == false)
            {
                TextTastaturViewModel = new TextTastaturViewModel(pelriRel.App.GetResourceString("s1369"), "", "");
                TextTastaturViewModel.TextEingabeFertig += TextTastaturViewModel_TextEingabeFertig;
                TextTastaturViewModel.TextEingabeAbbruch += TextTastaturViewModel_TextEingabeAbbruch;

                await ShowOverlayWithoutBorder(TextTastaturViewModel);
            }

            Check_WlanConnected();
        }

        /// <summary>
        /// Unsubscribes both keyboard events before dropping the instance, so the closed overlay no
        /// longer calls back into this view model.
        /// </summary>
        private void DisposeTextTastaturViewModel()
        {
            TextTastaturViewModel.TextEingabeFertig -= TextTastaturViewModel_TextEingabeFertig;
            TextTastaturViewModel.TextEingabeAbbruch -= TextTastaturViewModel_TextEingabeAbbruch;

            TextTastaturViewModel = null;
        }

        /// <summary>
        /// Receives the text typed on the keyboard and uses it as the key for the selected SSID. A
        /// null result from TryConnectWlan counts as failure: it clears the connected flag and
        /// shows a message.
        /// </summary>
        private void TextTastaturViewModel_TextEingabeFertig(string obj)
        {
            if (SelectedNetwork != null)
            {
                bool connected = false;
                Action<bool> OnConnect = delegate (bool c) { connected = c; };
                if(_networkFunctions.TryConnectWlan(SelectedNetwork.Ssid, obj, OnConnect) == null)
                {
                    SelectedNetwork.IsVerbunden = false;
                    MessageBox.Show(pelriRel.App.GetResourceString("s365") + " WLAN");
                }
            }
        }

        /// <summary>
        /// Cancelling only detaches and releases the keyboard view model; the connection state is
        /// left unchanged.
        /// </summary>
        private void TextTastaturViewModel_TextEingabeAbbruch()
        {
            DisposeTextTastaturViewModel();
        }
    }
}
