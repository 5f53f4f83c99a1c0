/*
 * Keeps a Wi-Fi link to PushBuddy devices and exposes its state as bindable properties and events.
 * A 3-second timer scans for access points named PUSHBUDDY… and keeps PushBuddies in step.
 * ConnectPushBuddy joins one with a password built from its number; on success a UDP socket and a
 * send thread start. The thread sends one short comma-separated ASCII frame per pass, putting a
 * queued version query or one-shot setting ahead of the regular speed and spreader-direction
 * frame. Replies come through a self-rearming asynchronous receive and are decoded by length into
 * version data, acknowledgement flags and battery/position telemetry. No lock guards the state
 * shared by the UI thread, timer, send thread and receive callbacks.
 */
using IPushBodyManager;
using SimpleWifi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Utilities;

namespace PushBodyManager
{
   
    public class PushBuddyManager : IPushBuddyManager, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Voltage below which AkkuWarnung turns true, compared with AkkuVoltage in volts: 18.6 V
        /// warns, 18.7 V does not.
        /// </summary>
        private const double AKKUWARNUNGWERT = 18.7;

        /// <summary>
        /// Raised with the outcome of each connect attempt: false at once for an entry that is not
        /// a PushBuddyWlan, otherwise the value handed to OnConnectedComplete.
        /// </summary>
        public event Action<bool> ConnectionResult;
        /// <summary>
        /// Carries the raw position from each telemetry reply divided by 100, so raw 1234 becomes
        /// 12.34.
        /// </summary>
        public event Action<decimal> StationierungChanged;
        /// <summary>
        /// Fired on a thread-pool task about 100 ms after a scan added at least one entry.
        /// </summary>
        public event Action NewPushBuddyFound;
        /// <summary>
        /// Fired only when IsConnectConfirmed goes from false to true, not on every confirming
        /// reply.
        /// </summary>
        public event Action ConnectionConfirmed;
        /// <summary>
        /// Raised whenever the Wi-Fi library reports a Disconnected status, whatever the cause;
        /// nothing else in this class changes at that point.
        /// </summary>
        public event Action ConnectionLost;

        /// <summary>
        /// When false, entries whose access point no longer appears in a scan stay in PushBuddies.
        /// </summary>
        private bool _removePushBuddies = false;

        private bool _akkuWarnung = false;
        public bool AkkuWarnung
        {
            get
            {
                return _akkuWarnung;
            }
            private set
            {
                if (_akkuWarnung != value)
                {
                    _akkuWarnung = value;
                    OnPropertyChanged("AkkuWarnung");
                }
            }
        }

        /// <summary>
        /// One-shot setting slots. DoSend sends at most one queued setting per pass, in the order
        /// these properties are declared, and nulls the slot once the frame is built, so each
        /// assignment goes out once.
        /// </summary>
        public int? SendSchlupfFaktor { get; set; } = null;

        public int? SendStillstandsDetektionsZeit { get; set; } = null;

        public int? SendHubkraft { get; set; } = null;

        public int? SendMotorstrom { get; set; } = null;

        /// <summary>
        /// The three clamp values travel together in one frame and only once all three are
        /// non-null; until then normal frames keep going out.
        /// </summary>
        public int? SendKlemmzeit { get; set; } = null;

        public int? SendKlemmdauer { get; set; } = null;

        public int? SendKlemmzyklen { get; set; } = null;

        private string _versionsInfoText = null;
        public string VersionsInfoText
        {
            get
            {
                return _versionsInfoText;
            }
            private set
            {
                if (_versionsInfoText != value)
                {
                    _versionsInfoText = value;

                    OnPropertyChanged("VersionsInfoText");
                }
            }
        }

        /// <summary>
        /// These timestamps are set when a trace reply acknowledges the matching setting; unlike
        /// most setters here they raise PropertyChanged on every set, even with the same value.
        /// </summary>
        private DateTime? _lastSuccessSendSchlupfFaktor = null;
        public DateTime? LastSuccessSendSchlupfFaktor
        {
            get
            {
                return _lastSuccessSendSchlupfFaktor;
            }
            private set
            {
                _lastSuccessSendSchlupfFaktor = value;
                OnPropertyChanged("LastSuccessSendSchlupfFaktor");
            }
        }

        private DateTime? _lastSuccessSendStillstandsDetektionsZeit = null;
        public DateTime? LastSuccessSendStillstandsDetektionsZeit
        {
            get
            {
                return _lastSuccessSendStillstandsDetektionsZeit;
            }
            private set
            {
                _lastSuccessSendStillstandsDetektionsZeit = value;
                OnPropertyChanged("LastSuccessSendStillstandsDetektionsZeit");
            }
        }

        private DateTime? _lastSuccessSendHubkraft = null;
        public DateTime? LastSuccessSendHubkraft
        {
            get
            {
                return _lastSuccessSendHubkraft;
            }
            private set
            {
                _lastSuccessSendHubkraft = value;
                OnPropertyChanged("LastSuccessSendHubkraft");
            }
        }

        private DateTime? _lastSuccessSendMotorstrom = null;
        public DateTime? LastSuccessSendMotorstrom
        {
            get
            {
                return _lastSuccessSendMotorstrom;
            }
            private set
            {
                _lastSuccessSendMotorstrom = value;
                OnPropertyChanged("LastSuccessSendMotorstrom");
            }
        }

        private DateTime? _lastSuccessSendKlemmzeit = null;
        public DateTime? LastSuccessSendKlemmzeit
        {
            get
            {
                return _lastSuccessSendKlemmzeit;
            }
            private set
            {
                _lastSuccessSendKlemmzeit = value;
                OnPropertyChanged("LastSuccessSendKlemmzeit");
            }
        }

        private DateTime? _lastSuccessSendKlemmdauer = null;
        public DateTime? LastSuccessSendKlemmdauer
        {
            get
            {
                return _lastSuccessSendKlemmdauer;
            }
            private set
            {
                _lastSuccessSendKlemmdauer = value;
                OnPropertyChanged("LastSuccessSendKlemmdauer");
            }
        }

        private DateTime? _lastSuccessSendKlemmzyklen = null;
        public DateTime? LastSuccessSendKlemmzyklen
        {
            get
            {
                return _lastSuccessSendKlemmzyklen;
            }
            private set
            {
                _lastSuccessSendKlemmzyklen = value;
                OnPropertyChanged("LastSuccessSendKlemmzyklen");
            }
        }

        private bool _isConnectConfirmed = false;
        public bool IsConnectConfirmed
        {
            get
            {
                return _isConnectConfirmed;
            }
            // No PropertyChanged is raised for this property; listeners learn of the change only
            // through ConnectionConfirmed, and only on the rising edge.
            private set
            {
                if (_isConnectConfirmed != value)
                {
                    _isConnectConfirmed = value;

                    if (value)
                    {
                        ConnectionConfirmed?.Invoke();
                    }
                }
            }
        }

        private bool _allowInpsectedMeterToCloud = false;
        public bool AllowInpsectedMeterToCloud
        {
            get
            {
                return _allowInpsectedMeterToCloud;
            }
            set
            {
                if (_allowInpsectedMeterToCloud != value)
                {
                    _allowInpsectedMeterToCloud = value;
                    OnPropertyChanged("AllowInpsectedMeterToCloud");
                }
            }
        }

        /// <summary>
        /// DisconnectPushBuddy clears this at once and sets it back about four seconds later, about
        /// three seconds after the Wi-Fi disconnect has run.
        /// </summary>
        private bool _isConnectEnabled = true;
        public bool IsConnectEnabled
        {
            get
            {
                return _isConnectEnabled;
            }
            private set
            {
                if (_isConnectEnabled != value)
                {
                    _isConnectEnabled = value;
                    OnPropertyChanged("IsConnectEnabled");
                }
            }
        }

        private bool _canConfigured = false;
        /// <summary>
        /// Set true only by a version reply in debug mode and false by DisconnectPushBuddy; raises
        /// PropertyChanged on every set.
        /// </summary>
        public bool CanConfigured
        {
            get
            {
                return _canConfigured;
            }
            private set
            {
                _canConfigured = value;
                OnPropertyChanged("CanConfigured");
            }
        }

        /// <summary>
        /// Name of the most recent WLAN connect target; its saved Wi-Fi profile is deleted after a
        /// failed connect or a connect to a non-WLAN entry.
        /// </summary>
        private string _lastConnectPushBuddyName = "";

        /// <summary>
        /// UpdatePushBuddies changes this collection only through the application dispatcher.
        /// </summary>
        private ObservableCollection<PushBuddy> _pushBuddies = new ObservableCollection<PushBuddy>();

        private bool _isConnected = false;
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            private set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;

                    OnPropertyChanged("IsConnected");
                }
            }
        }

        private bool _showPushBuddyControls = false;
        public bool ShowPushBuddyControls
        {
            get
            {
                return _showPushBuddyControls;
            }
            set
            {
                if (_showPushBuddyControls != value)
                {
                    _showPushBuddyControls = value;
                    OnPropertyChanged("ShowPushBuddyControls");
                }
            }
        }

        // The battery colour is kept as "red or not" and the brush is made only when a view asks
        // for it, so the manager runs where WPF (PresentationCore) is not loaded.
        private bool? _akkuRot;
        /// <summary>
        /// Write-only; the name raised is AkkuColor, so bound views re-read the brush through the
        /// getter below.
        /// </summary>
        private bool AkkuRot
        {
            set
            {
                if (_akkuRot != value)
                {
                    _akkuRot = value;

                    OnPropertyChanged("AkkuColor");
                }
            }
        }

        /// <summary>
        /// Null until the first voltage arrives, then red for the two lowest bands and the custom
        /// brush otherwise.
        /// </summary>
        public Brush AkkuColor
        {
            get
            {
                return AkkuBrushes.Get(_akkuRot);
            }
        }

        private static class AkkuBrushes
        {
            private static readonly Brush _renvenoBrush = new SolidColorBrush(Color.FromArgb((byte)255, (byte)145, (byte)113, (byte)176));

            /// <summary>
            /// A null value means no reading yet and gives no brush; true gives the system red
            /// brush, false the single shared custom brush.
            /// </summary>
            public static Brush Get(bool? rot)
            {
                return rot == null ? null : rot.Value ? System.Windows.Media.Brushes.Red : _renvenoBrush;
            }
        }

        private bool _akku1Visibility = false;
        public bool Akku1Visibility
        {
            get
            {
                return _akku1Visibility;
            }
            private set
            {
                if (_akku1Visibility != value)
                {
                    _akku1Visibility = value;
                    OnPropertyChanged("Akku1Visibility");
                }
            }
        }

        private bool _akku2Visibility = false;
        public bool Akku2Visibility
        {
            get
            {
                return _akku2Visibility;
            }
            private set
            {
                if (_akku2Visibility != value)
                {
                    _akku2Visibility = value;
                    OnPropertyChanged("Akku2Visibility");
                }
            }
        }

        private bool _akku3Visibility = false;
        public bool Akku3Visibility
        {
            get
            {
                return _akku3Visibility;
            }
            private set
            {
                if (_akku3Visibility != value)
                {
                    _akku3Visibility = value;
                    OnPropertyChanged("Akku3Visibility");
                }
            }
        }

        private bool _akku4Visibility = false;
        public bool Akku4Visibility
        {
            get
            {
                return _akku4Visibility;
            }
            private set
            {
                if (_akku4Visibility != value)
                {
                    _akku4Visibility = value;
                    OnPropertyChanged("Akku4Visibility");
                }
            }
        }

        private double _akkuVoltage;
        public double AkkuVoltage
        {
            get
            {
                return _akkuVoltage;
            }
            private set
            {
                if (_akkuVoltage != value)
                {
                    _akkuVoltage = value;

                    // AkkuVoltage comes from byte 0 divided by 10, so readings move in steps of
                    // 0.1 V.
                    AkkuWarnung = _akkuVoltage < AKKUWARNUNGWERT;

                    // Each threshold gets +0.001 so a reading that lands exactly on it counts as
                    // below it despite floating-point error: 17.5 V shows no bars, 18.2 V one red
                    // bar, 18.5 V two normal bars, 19.4 V three, 19.5 V four.
                    if (_akkuVoltage < 17.5 + 0.001)
                    {
                        AkkuRot = true;

                        Akku1Visibility = false;
                        Akku2Visibility = false;
                        Akku3Visibility = false;
                        Akku4Visibility = false;
                    }
                    else
                    if (_akkuVoltage < 18.2 + 0.001)
                    {
                        AkkuRot = true;

                        Akku1Visibility = true;
                        Akku2Visibility = false;
                        Akku3Visibility = false;
                        Akku4Visibility = false;
                    }
                    else if (_akkuVoltage < 18.8 + 0.001)
                    {
                        AkkuRot = false;

                        Akku1Visibility = true;
                        Akku2Visibility = true;
                        Akku3Visibility = false;
                        Akku4Visibility = false;
                    }
                    else if (_akkuVoltage < 19.4 + 0.001)
                    {
                        AkkuRot = false;

                        Akku1Visibility = true;
                        Akku2Visibility = true;
                        Akku3Visibility = true;
                        Akku4Visibility = false;
                    }
                    else
                    {
                        AkkuRot = false;

                        Akku1Visibility = true;
                        Akku2Visibility = true;
                        Akku3Visibility = true;
                        Akku4Visibility = true;
                    }

                    // Raised after the bars and colour have been updated, so a listener to
                    // AkkuVoltage already sees the matching bars.
                    OnPropertyChanged("AkkuVoltage");
                }
            }
        }

        private int _motorGesamt;
        /// <summary>
        /// Sum of the absolute values of two current readings from each telemetry reply.
        /// </summary>
        public int MotorGesamt
        {
            get
            {
                return _motorGesamt;
            }
            private set
            {
                if (_motorGesamt != value)
                {
                    _motorGesamt = value;

                    OnPropertyChanged("MotorGesamt");
                }
            }
        }

        /// <summary>
        /// The Wifi object is created in the constructor; the UDP client and endpoint stay null
        /// until the first successful connect and are then kept for later connections.
        /// </summary>
        private Wifi _wifi = null;
        private UdpClient _udpClient = null;
        private IPEndPoint _ipEndPoint = null;

        /// <summary>
        /// Subscribes to Wi-Fi status changes at once; scanning starts only when
        /// StartUpdatePushBuddies is called.
        /// </summary>
        public PushBuddyManager(bool removePushBuddies, bool isDebug = false)
        {
            _isDebug = isDebug;
            _removePushBuddies = removePushBuddies;
            _wifi = new Wifi();
            _wifi.ConnectionStatusChanged += _wifi_ConnectionStatusChanged;
        }

        /// <summary>
        /// Each call creates and starts a new 3-second timer; only the latest is held in the field
        /// that the Elapsed handler and Dispose use.
        /// </summary>
        public void StartUpdatePushBuddies()
        {
            _timerUpdateAvailablePushBuddies = new System.Timers.Timer(3000);
            _timerUpdateAvailablePushBuddies.Elapsed += _timerUpdateAvailablePushBuddies_Elapsed;
            _timerUpdateAvailablePushBuddies.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Scanning is skipped while connected. The timer is stopped
        /// during a scan so slow scans cannot overlap, and the finally block restarts it even when
        /// the scan throws.
        /// </summary>
        private void _timerUpdateAvailablePushBuddies_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsConnected)
            {
                return;
            }

            try
            {
                _timerUpdateAvailablePushBuddies.Stop();
                UpdatePushBuddies();
            }
            catch (Exception)
            {
            }
            finally
            {
                _timerUpdateAvailablePushBuddies.Start();
            }
        }

        private void _wifi_ConnectionStatusChanged(object sender, WifiStatusEventArgs e)
        {
            if (e.NewStatus == WifiStatus.Disconnected)
            {
                ConnectionLost?.Invoke();
            }
        }

        /// <summary>
        /// Empty when nothing is connected or when parsing the name throws, for example on a null
        /// name.
        /// </summary>
        public string PushBuddyNummer
        {
            get
            {
                string pushBuddyNummer = string.Empty;

                try
                {
                    if (ConnectedPushBuddy != null)
                    {
                        pushBuddyNummer = GetPushBuddyNummer(ConnectedPushBuddy.Name);
                    }
                }
                catch (Exception)
                {
                }

                return pushBuddyNummer;
            }
        }

        private PushBuddy _connectedPushBuddy;
        /// <summary>
        /// Set from the remembered target when a connect succeeds, and cleared by
        /// InternalDisconnect.
        /// </summary>
        public PushBuddy ConnectedPushBuddy
        {
            get
            {
                return _connectedPushBuddy;
            }
            set
            {
                if (_connectedPushBuddy != value)
                {
                    _connectedPushBuddy = value;
                    OnPropertyChanged("ConnectedPushBuddy");
                }
            }
        }

        public ObservableCollection<PushBuddy> PushBuddies
        {
            get
            {
                return _pushBuddies;
            }
        }

        private short _pcbId1;
        /// <summary>
        /// The four ID properties come from the first eight bytes of a 32-byte version reply, read
        /// as big-endian 16-bit values; each set raises PropertyChanged.
        /// </summary>
        public short PcbId1
        {
            get
            {
                return _pcbId1;
            }
            private set
            {
                _pcbId1 = value;
                OnPropertyChanged("PcbId1");
            }
        }

        private short _pcbRev1;
        public short PcbRev1
        {
            get
            {
                return _pcbRev1;
            }
            private set
            {
                _pcbRev1 = value;
                OnPropertyChanged("PcbRev1");
            }
        }

        private short _softId1;
        public short SoftId1
        {
            get
            {
                return _softId1;
            }
            private set
            {
                _softId1 = value;
                OnPropertyChanged("SoftId1");
            }
        }

        private short _softRev1;
        public short SoftRev1
        {
            get
            {
                return _softRev1;
            }
            private set
            {
                _softRev1 = value;
                OnPropertyChanged("SoftRev1");
            }
        }

        /// <summary>
        /// Target of the pending asynchronous join; OnConnectedComplete copies it to
        /// ConnectedPushBuddy on success.
        /// </summary>
        private PushBuddy _lastPushBuddyConnect = null;

        /// <summary>
        /// Starts an asynchronous Wi-Fi join whose outcome arrives in OnConnectedComplete.
        /// Confirmation and the spreader warning are reset first, so each connection needs a new
        /// device acknowledgement and a new answer to the warning dialog.
        /// </summary>
        public void ConnectPushBuddy(PushBuddy pushBuddy)
        {
            IsConnectConfirmed = false;

            PushBuddyWlan pushBuddyWlan = pushBuddy as PushBuddyWlan;

            _wasSpreizerWarnungShown = false;

            if (pushBuddyWlan != null)
            {
                _lastPushBuddyConnect = pushBuddy;

                string pbName = pushBuddyWlan.Name;
                _lastConnectPushBuddyName = pbName;
                string pbNumber = "";

                // A name such as PushBuddy_1234 yields "1234", which parses to 1234.
                pbNumber = GetPushBuddyNummer(pbName);

                int pbNr = 0;

                if (int.TryParse(pbNumber, out pbNr))
                {
                    // The password is the digit sum in at least two digits followed by the number
                    // padded to six digits: 1234 has digit sum 10 and gives 10001234, and 5 gives
                    // 05000005.
                    int quersumme = Quersumme(pbNr);

                    AccessPoint accessPoint = pushBuddyWlan.AccessPoint;

                    AuthRequest authRequest = new AuthRequest(accessPoint);
                    bool isPersistent = true;

                    //zusammenkombinieren
                    authRequest.Password = quersumme.ToString("#00") + pbNumber.PadLeft(6, '0');

                    // Returns at once; OnConnectedComplete receives the result.
                    accessPoint.ConnectAsync(authRequest, isPersistent, OnConnectedComplete);
                }
                else
                {
                    // If the number does not parse, a message box is shown and no ConnectionResult
                    // is raised.
                    ShowPushBuddyNrFehler();
                }
            }
            else
            {
                // Only a PushBuddyWlan can be joined. Failure is reported and the profile of the
                // previous WLAN target is deleted; _lastConnectPushBuddyName is not updated on
                // this path.
                ConnectionResult?.Invoke(false);

                if (!string.IsNullOrEmpty(_lastConnectPushBuddyName))
                {
                    _wifi.DeleteProfile(_lastConnectPushBuddyName);
                }

                IsConnected = false;
            }
        }

        // Kept apart so that ConnectPushBuddy itself needs no WPF (PresentationFramework).
        private static void ShowPushBuddyNrFehler()
        {
            System.Windows.MessageBox.Show("Fehler beim Parsen der PushBuddy Nr");
        }

        /// <summary>
        /// Returns the text after a leading "PB", otherwise the text after the first '_' or, if
        /// there is none, the first '#'. With neither separator IndexOf returns -1 and the whole
        /// name comes back. PushBuddy_1234 gives "1234" and PB0042 gives "0042". The "PB" test is
        /// case-sensitive.
        /// </summary>
        public string GetPushBuddyNummer(string pbName)
        {
            string pushBuddyNummer;

            if (pbName.StartsWith("PB"))
            {
                pushBuddyNummer = pbName.Substring(2);
            }
            else
            {
                int separatorIndex = pbName.IndexOf("_");

                if (separatorIndex == -1)
                {
                    separatorIndex = pbName.IndexOf("#");
                }

                pushBuddyNummer = pbName.Substring(separatorIndex + 1, pbName.Length - separatorIndex - 1);
            }

            return pushBuddyNummer;
        }

        /// <summary>
        /// Digit sum. The do-while makes 0 return 0, and 1234 returns 1+2+3+4 = 10.
        /// </summary>
        private int Quersumme(int zahl)
        {
            int quersumme = 0;

            do
            {
                quersumme = quersumme + zahl % 10;
                zahl = zahl / 10;
            }
            while (zahl > 0);

            return quersumme;
        }

        /// <summary>
        /// Completion callback for ConnectAsync. On success the socket and send thread start before
        /// ConnectionResult is raised, so handlers already see ConnectedPushBuddy set; IsConnected
        /// changes last.
        /// </summary>
        private void OnConnectedComplete(bool result)
        {
            if (result)
            {
                ConnectedPushBuddy = _lastPushBuddyConnect;
                CreateUdpClientAndEndpoint();
                StartSendeThread();
            }

            ConnectionResult?.Invoke(result);

            if (!result && !string.IsNullOrEmpty(_lastConnectPushBuddyName))
            {
                _wifi?.DeleteProfile(_lastConnectPushBuddyName);
            }

            IsConnected = result;
        }

        private Thread _sendThread = null;
        private bool _doSendWork = false;
        private System.Timers.Timer _timerUpdateAvailablePushBuddies = null;
        /// <summary>
        /// Set by the first confirming trace reply; DoSend turns it into a single version query and
        /// clears it.
        /// </summary>
        private bool _hardUndSoftwareVersionenAbfragen = false;

        private bool _isDebug;

        /// <summary>
        /// Signed speed carried by every normal frame; DisconnectPushBuddy resets it to 0.
        /// </summary>
        private int _geschwindigkeit;
        /// <summary>
        /// Sent as decimal text in every normal frame; it changes only after the spreader warning
        /// has been accepted.
        /// </summary>
        private byte _spreizerRichtung;

        /// <summary>
        /// A new thread starts only when none exists or the previous loop has been told to stop, so
        /// a repeated connect on a live link reuses the running loop. The thread is a foreground
        /// thread and ends only when _doSendWork turns false.
        /// </summary>
        private void StartSendeThread()
        {
            if (_sendThread == null || !_doSendWork)
            {
                _doSendWork = true;
                _sendThread = new Thread(DoSend);
                _sendThread.Start();
            }
        }

        /// <summary>
        /// Each pass builds one frame. A pending version query comes first, then the one-shot
        /// settings in fixed order, otherwise the normal drive frame. The frame is sent and the
        /// thread sleeps 20 ms. Exceptions, including a send before the socket exists, are
        /// swallowed and the loop goes on.
        /// </summary>
        private void DoSend()
        {
            while (_doSendWork)
            {
                try
                {
                    string sendeString = "";

                    #region BytesZusammenbauen
                    if (_hardUndSoftwareVersionenAbfragen)
                    {
                        _hardUndSoftwareVersionenAbfragen = false;
                        sendeString = "2,00000,0,0";
                    }
                    else
                    {
                        if (SendSchlupfFaktor != null)
                        {
                            // Commands 3 and 4 each carry two four-digit fields, with zeros in the
                            // unused one: SendSchlupfFaktor 25 gives "3,0025,0000".
                            sendeString = "3," + SendSchlupfFaktor.Value.ToString("#0000") + ",0000";
                            SendSchlupfFaktor = null;
                        }
                        else if (SendStillstandsDetektionsZeit != null)
                        {
                            sendeString = "3,0000," + SendStillstandsDetektionsZeit.Value.ToString("#0000");
                            SendStillstandsDetektionsZeit = null;
                        }
                        else if (SendHubkraft != null)
                        {
                            sendeString = "4," + SendHubkraft.Value.ToString("#0000") + ",0000";
                            SendHubkraft = null;
                        }
                        else if (SendMotorstrom != null)
                        {
                            sendeString = "4,0000," + SendMotorstrom.Value.ToString("#0000");
                            SendMotorstrom = null;
                        }
                        else if (SendKlemmzeit != null && SendKlemmdauer != null && SendKlemmzyklen != null)
                        {
                            // Zeitt 5, Dauer 10 and Zyklen 3 give "5,05,10,03,", with a trailing
                            // comma.
                            sendeString =
                                "5," +
                                SendKlemmzeit.Value.ToString("#00") + "," +
                                SendKlemmdauer.Value.ToString("#00") + "," +
                                SendKlemmzyklen.Value.ToString("#00") + ",";
                            SendKlemmzeit = null;
                            SendKlemmdauer = null;
                            SendKlemmzyklen = null;
                        }
                        else // Normal send
                        {
                            // Normal frame: sign, magnitude in at least four digits, direction,
                            // then a fixed 0. Speed -150 with direction 1 gives "0,-0150,1,0".
                            sendeString += "0,";

                            if (_geschwindigkeit < 0)
                            {
                                sendeString += "-";
                            }
                            else
                            {
                                sendeString += "+";
                            }

                            sendeString += Math.Abs(_geschwindigkeit).ToString("#0000") + ",";
                            sendeString += _spreizerRichtung.ToString() + ",";

                            sendeString += "0";
                        }
                    }
                    #endregion

                    byte[] sendeBytes = GetSendeBytes(sendeString);

                    _udpClient.Send(sendeBytes, sendeBytes.Length, _ipEndPoint);

                    Thread.Sleep(20);
                }
                catch (Exception)
                {
                    // Timeout vertraeglich
                }
            }
        }

        /// <summary>
        /// Keeps the first byte BitConverter yields for each char, which on little-endian machines
        /// is the low byte. ASCII text therefore maps one byte per char, so "0,+0150,1,0" becomes
        /// 11 bytes.
        /// </summary>
        private byte[] GetSendeBytes(string sendeString)
        {
            char[] chars = sendeString.ToCharArray();

            byte[] bytes = new byte[chars.Length];

            int i = 0;

            foreach (char c in chars)
            {
                byte[] charBytes = BitConverter.GetBytes(c);

                bytes[i] = charBytes[0];

                i++;
            }

            return bytes;
        }

        /// <summary>
        /// Sends one frame straight from the caller's thread, beside the send loop; 1234 gives
        /// "1,+001234,0". The socket exists only after a successful connect.
        /// </summary>
        public void SendSeriennummer(int seriennummer)
        {
            string sendeString = "1,+" + seriennummer.ToString("#000000") + ",0";
            byte[] sendeBytes = GetSendeBytes(sendeString);

            _udpClient.Send(sendeBytes, sendeBytes.Length, _ipEndPoint);
        }

        /// <summary>
        /// Endpoint and client are each created once and kept across disconnects; their address and
        /// ports come from application settings. The first BeginReceive starts the receive chain
        /// that ReceiveCallback keeps alive.
        /// </summary>
        private void CreateUdpClientAndEndpoint()
        {
            if (_ipEndPoint == null)
            {
                // 10.123.45.1:9393 unless the settings point elsewhere (e.g. a peer on 127.0.0.1)
                _ipEndPoint = new IPEndPoint(IPAddress.Parse(Properties.Settings.Default.PushBuddyIpAdresse), Properties.Settings.Default.PushBuddyPort);
            }

            if (_udpClient == null)
            {
                _udpClient = new UdpClient(Properties.Settings.Default.PushBuddyLokalerPort);
                _udpClient.BeginReceive(ReceiveCallback, null);
            }
        }

        /// <summary>
        /// Re-arms the next receive before decoding, so ProcessReceived runs on this callback's
        /// thread and raises property changes off the UI thread. A SocketException leaves bytes
        /// null and only re-arms. Once _isDisposing is set the chain stops.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            if (_isDisposing)
            {
                return;
            }

            if (_udpClient == null)
            {
                return;
            }

            byte[] bytes = null;

            try
            {
                if (!_isDisposing)
                {
                    IPEndPoint remoteEndPoint = null;
                    bytes = _udpClient.EndReceive(ar, ref remoteEndPoint);
                }
            }
            catch (SocketException)
            {
            }
            finally
            {
                if (!_isDisposing)
                {
                    _udpClient.BeginReceive(ReceiveCallback, null);
                }

                if (!_isDisposing && bytes != null)
                {
                    ProcessReceived(bytes);
                }
            }
        }

        private bool _isDisposing = false;

        /// <summary>
        /// The reply type depends on length: exactly 32 bytes is version info, 18 or more a trace
        /// with flag bits in byte 17, and anything shorter counts as a confirmation. Every reply
        /// other than a 32-byte one that has at least 15 bytes also carries telemetry, so trace
        /// replies are read twice.
        /// </summary>
        private void ProcessReceived(byte[] bytes)
        {
            if (bytes.Length == 32) // Versions Info
            {
                // Big-endian pairs: bytes 0x01 and 0x02 give 258.
                short pcbId1 = (short)((bytes[0] << 8) | bytes[1]);
                short pcbRev1 = (short)((bytes[2] << 8) | bytes[3]);
                short softId1 = (short)((bytes[4] << 8) | bytes[5]);
                short softRev1 = (short)((bytes[6] << 8) | bytes[7]);
                // The remaining bytes are read into locals, but only the four IDs above reach
                // properties.
                short hallAnzTest = bytes[8];
                short enableCpu = bytes[9];
                short enableSpreizer = bytes[10];
                short uRxValue = bytes[11];
                short enableBackground = bytes[12];
                short sbSeriennummer = bytes[13];
                short uRxDebug = bytes[14];
                short softChannel = bytes[15];
                short gewichtA = bytes[16];
                short gewichtATyp = bytes[17];
                short gewichtAJahr = bytes[18];
                short zulaufGrenzkontakt = bytes[19];
                short ablaufGrenzkontakt = bytes[20];
                short hallSensorSignalPhasenverschiebung = bytes[21];
                short siebCheckDone = bytes[22];
                short seQuality = bytes[23];
                short seSize = bytes[24];
                short seBattery = bytes[25];
                short getSeBattery = bytes[26];
                short applyQuality = bytes[27];
                short applySize = bytes[28];
                short bootKey1 = bytes[29];
                short bootKey2 = bytes[30];
                short stopWerteStatus = bytes[31];

                PcbId1 = pcbId1;
                PcbRev1 = pcbRev1;
                SoftId1 = softId1;
                SoftRev1 = softRev1;

                VersionsInfoText = string.Format("PcbId1: {0}, PcbRev1: {1}, SoftId1: {2}, SoftRev1: {3}",
                    PcbId1, PcbRev1, SoftId1, SoftRev1);

                // Only in debug mode does a version reply make the device configurable.
                if (_isDebug)
                {
                    CanConfigured =  true;
                }
            }
            else if (bytes.Length >= 18)// Trace
            {
                // Bit 0 confirms the link; the first confirmation also queues the version query,
                // and a trace with bit 0 clear withdraws confirmation. Bits 1 to 7 acknowledge the
                // one-shot settings in the order DoSend sends them.
                if ((bytes[17] & 0x01) == 0x01)
                {
                    if (!IsConnectConfirmed)
                    {
                        IsConnectConfirmed = true;
                        _hardUndSoftwareVersionenAbfragen = true;
                    }
                }
                else
                {
                    IsConnectConfirmed = false;
                }

                if ((bytes[17] & 0x02) == 0x02)
                {
                    LastSuccessSendSchlupfFaktor = DateTime.Now;
                }

                if ((bytes[17] & 0x04) == 0x04)
                {
                    LastSuccessSendStillstandsDetektionsZeit = DateTime.Now;
                }

                if ((bytes[17] & 0x08) == 0x08)
                {
                    LastSuccessSendHubkraft = DateTime.Now;
                }

                if ((bytes[17] & 0x10) == 0x10)
                {
                    LastSuccessSendMotorstrom = DateTime.Now;
                }

                if ((bytes[17] & 0x20) == 0x20)
                {
                    LastSuccessSendKlemmzeit = DateTime.Now;
                }

                if ((bytes[17] & 0x40) == 0x40)
                {
                    LastSuccessSendKlemmdauer = DateTime.Now;
                }

                if ((bytes[17] & 0x80) == 0x80)
                {
                    LastSuccessSendKlemmzyklen = DateTime.Now;
                }
            }
            else
            {
                // Replies shorter than 18 bytes confirm the link but never queue the version
                // query.
                IsConnectConfirmed = true;
            }
            
            if (bytes.Length != 32 && bytes.Length >= 15)
            {
                // Byte 0 is volts times ten (187 gives 18.7 V), bytes 1-2 the signed position in
                // hundredths, and bytes 7-8 and 13-14 two signed currents. Their absolute values
                // are summed: 0xFF,0x38 (-200) and 0x00,0x64 (100) give MotorGesamt 300.
                byte akkuspannung = bytes[0];
                short stationierung = (short)((bytes[1] << 8) | bytes[2]);
                short motorstrom = (short)((bytes[7] << 8) | bytes[8]);
                short motorstromGesamt0 = (short)((bytes[13] << 8) | bytes[14]);

                AkkuVoltage = ((double)akkuspannung) / 10;
                MotorGesamt = Math.Abs(motorstrom) + Math.Abs(motorstromGesamt0);

                // Raised for every telemetry reply, even when the position is unchanged.
                StationierungChanged?.Invoke(((decimal)stationierung) / 100.0M);

                _lastStationierung = stationierung;
            }
        }

        private short _lastStationierung;
       
        /// <summary>
        /// Stops the send loop and clears the status flags at once; speed is zeroed first, so any
        /// frame the loop still sends carries zero. The Wi-Fi drop follows about one second later
        /// on a thread-pool task, and connecting is enabled again after about four seconds. The UDP
        /// socket stays open for the next connection.
        /// </summary>
        public void DisconnectPushBuddy()
        {
            _geschwindigkeit = 0;
            CanConfigured = false;

            IsConnectConfirmed = false;
            _doSendWork = false;
            IsConnectEnabled = false;
            IsConnected = false;

            Task.Delay(1000).ContinueWith((_) =>
            {
                InternalDisconnect();
            });

            Task.Delay(4000).ContinueWith((_) =>
            {
                IsConnectEnabled = true;
            });
        }

        /// <summary>
        /// Runs on a thread-pool task, so ConnectedPushBuddy raises PropertyChanged from that
        /// thread.
        /// </summary>
        private void InternalDisconnect()
        {
            _wifi.Disconnect(true);
            ConnectedPushBuddy = null;
        }

        /// <summary>
        /// Called by the timer and open to callers; the scan runs synchronously on the calling
        /// thread.
        /// </summary>
        public void UpdatePushBuddies()
        {
            if (_wifi != null)
            {
                try
                {
                    // Sorted by signal strength, so new entries are added strongest first.
                    IEnumerable<AccessPoint> accessPoints = from ap in _wifi.GetAccessPoints(true)
                                                            orderby ap.SignalStrength descending
                                                            select ap;

                    if (accessPoints != null)
                    {
                        // Entries whose exact name no longer appears among the scanned access
                        // points.
                        List<PushBuddy> removePushBuddies = (from pb in PushBuddies
                                                             where !(from ap in accessPoints select ap.Name).Contains(pb.Name)
                                                             select pb).ToList();

                        // Access points whose name starts with PUSHBUDDY in any letter case and
                        // that are not listed yet.
                        List<AccessPoint> addAccessPoints = (from ap in accessPoints
                                                             where ap.Name.ToUpper().StartsWith("PUSHBUDDY") &&
                                                             !(from pb in PushBuddies select pb.Name).Contains(ap.Name)
                                                             select ap).ToList();

                        foreach (AccessPoint add in addAccessPoints)
                        {
                            AccessPoint @add1 = add;
                            // Each change runs on the application's UI thread through its
                            // dispatcher, and Invoke waits until it is done.
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                PushBuddies.Add(new PushBuddyWlan(@add1.Name, @add1.Name, @add1));
                            });
                        }

                        if (_removePushBuddies)
                        {
                            foreach (PushBuddy remove in removePushBuddies)
                            {
                                PushBuddy @remove1 = remove;
                                Application.Current.Dispatcher.Invoke(delegate
                                {
                                    PushBuddies.Remove(@remove1);
                                });
                            }
                        }

                        if (addAccessPoints.Count() > 0)
                        {
                            Task.Delay(100).ContinueWith((_) =>
                            {
                                NewPushBuddyFound?.Invoke();
                            });
                        }
                    }

                    // The controls stay visible while connected, even when the list is empty.
                    if (PushBuddies.Count > 0 || IsConnected)
                    {
                        ShowPushBuddyControls = true;
                    }
                    else
                    {
                        ShowPushBuddyControls = false;
                    }
                }
                catch (Exception)
                { 
                    // Timeout vertraeglich
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// _isDisposing is set first so ReceiveCallback stops re-arming once the socket closes. The
        /// send thread ends on its next pass. The Wi-Fi connection and its profiles are left as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            _isDisposing = true;

            if (_timerUpdateAvailablePushBuddies != null)
            {
                _timerUpdateAvailablePushBuddies.Stop();
                _timerUpdateAvailablePushBuddies.Elapsed -= _timerUpdateAvailablePushBuddies_Elapsed;
                _timerUpdateAvailablePushBuddies.Dispose();
            }

            _doSendWork = false;

            _udpClient?.Close();
        }

        /// <summary>
        /// The send loop's next normal frame picks this up: the sign gives direction and the
        /// magnitude is padded to four digits.
        /// </summary>
        public void SetGeschwindigkeit(int geschwindigkeit)
        {
            _geschwindigkeit = geschwindigkeit;
        }

        /// <summary>
        /// ConnectPushBuddy resets the first flag on every call; the second keeps the dialog from
        /// opening twice.
        /// </summary>
        private bool _wasSpreizerWarnungShown = false;
        private bool _isSpreizerWarnungAktiv = false;

        /// <summary>
        /// Until the warning is accepted, direction values are dropped. The first call opens a
        /// Yes/No dialog on a background task, and further calls return while it is open. After
        /// Yes, later calls store the value for the send loop; after No, the next call asks again.
        /// The value passed with the call that opened the dialog is never stored.
        /// </summary>
        public void SetSpreizerRichtung(byte spreizerRichtung)
        {
            if (_wasSpreizerWarnungShown)
            {
                _spreizerRichtung = spreizerRichtung;
                return;
            }

            if (!_isSpreizerWarnungAktiv)
            {
                _isSpreizerWarnungAktiv = true;

                Task.Run(() =>
                {
                    if (RenvenoMessageBox.Show("Achtung! Push Buddy Befestigung wird über diesen Joystick eingestellt. Fortfahren?", "Push Buddy Befestigung", KMessageBoxButton.YesNo, KMessageBoxImage.Warning) == KMessageBoxResult.Yes)
                    {
                        _wasSpreizerWarnungShown = true;
                    }

                    _isSpreizerWarnungAktiv = false;
                });
            }
        }
     }
}
