/*
 * Main shell view model of the WPF application: a Caliburn.Micro conductor that creates the shared
 * managers, owns the four tab screens HomeViewModel, ProjektViewModel, KanteViewModel and
 * UntersuchungLiveViewModel, and wires their events together. Tab changes pass through
 * TabSelectionChanged and ActivateItem, which can hold the user on the live tab with a question
 * until a running Untersuchung is finished; the answer comes back through
 * MeldungViewModel_Deactivated via the shared fields _meldungViewModel, _meldungDa, _zielIndex and
 * _untersuchungAbgeschlossen. Around that it tracks battery state, watches USB stick arrival and
 * removal through WMI, checks WLAN and internet reachability for software updates, and drives
 * application and Windows shutdown. Updates compare the running version with an installer on the
 * stick and a downloaded version text, then hand the installer to a hidden PowerShell script that
 * waits for this process to exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using Caliburn.Micro;
using CamEasy.Festwortspeicher;
using CamEasy.Hardware;
using CamEasy.Helpers;
using CamEasy.Kante;
using CamEasy.Projekt;
using CamEasy.Schadenskatalog;
using CamEasy.Untersuchung;
using CamEasy.ViewModels;
using DetectOtherCpuUsage;
using LeadToolsMultimedia;
using LiveVideoProviderManager;
using NativeWifi;
using static NativeWifi.Wlan;
using PeripherieBus;
using WindowsInstaller;
using CamEasy.WlanSettings;
using WUApiLib;
using PeripherieBus.Contract;
using PeripherieBus.Contract.HardwareUpdate;
using pelriRel;
using CamEasy.Views;

namespace CamEasy
{
    public class MainViewModel : Conductor<Screen>.Collection.OneActive, IDisposable
    {
        private bool _einstellungenGeschlossen = true;
        private AKKU_FÜLLSTAND _akkuFüllstand = AKKU_FÜLLSTAND.VOLL;
        /// <summary>
        /// Tab index to switch to once the user confirms finishing the Untersuchung: 0 Home, 1
        /// Projekt, 2 Kante, matching the order of Items. -1 means no target;
        /// MeldungViewModel_Deactivated resets it to -1 after every answer.
        /// </summary>
        private int _zielIndex = -1;
        private bool _menüOpen;
        private const double _maxWidthMenü = 300;
        private SystemInformation _systemInformation;
        /// <summary>
        /// One-shot WMI watchers: watcher waits for a volume arrival, watcherUSBRemoved for a
        /// removal. Each handler stops and nulls its own watcher and then arms the other one, so
        /// normally only one of them exists at a time.
        /// </summary>
        private ManagementEventWatcher watcher;
        private ManagementEventWatcher watcherUSBRemoved;
        /// <summary>
        /// Shared by both watchers; whichever Start method ran last holds it, and both event
        /// handlers set it back to null.
        /// </summary>
        private WqlEventQuery query;
        private LeadToolsMultimedia.LeadToolsMultimedia _leadToolsMultiMedia;
        private GridLength _columnWidth;
        private GridLength _columnWidthTablet;
        private Brush _akkuFarbe;
        private Brush _akkuFarbeTablet;
        private GridLength _columnWidhtEmpty;
        private GridLength _columnWidhtEmptyTablet;
        /// <summary>
        /// The screen that was active before the current tab change, set at the end of
        /// TabSelectionChanged. The checks for an unfinished Untersuchung compare it with
        /// UntersuchungLiveViewModel.
        /// </summary>
        private Screen _lastActiveItem;
        private TeamViewerDownloadHelper _teamviewerDownloadHelper;
        /// <summary>
        /// Counting window for OpenHiddenMenu; it exists only during the three seconds after the
        /// first click.
        /// </summary>
        private Timer _tmr;
        private int _hiddenClicked;
        /// <summary>
        /// Text file holding the time of the last successful WLAN plus internet check, written with
        /// DateTime.Now.ToString() and read back with DateTime.Parse in CheckLastWlanConnectFile.
        /// </summary>
        private string _lastWlanConnectFile;
        /// <summary>
        /// True while the WLAN overlay is shown; Update does nothing during that time.
        /// </summary>
        private bool _wlanConnectionWindowOpen;
        /// <summary>
        /// Shared by several dialogs (update news, disk space warnings, the finish-Untersuchung
        /// question). The Deactivated handlers read this field, not the sender, so it has to still
        /// point at the dialog that raised the event.
        /// </summary>
        private MeldungViewModel _meldungViewModel;
        private MeldungViewModel _wlanMeldungViewModel;
        private TabControl _tc;
        /// <summary>
        /// Set while a finish-Untersuchung question is open, so a second tab change or Home call
        /// cannot stack another one.
        /// </summary>
        private bool _meldungDa;
        /// <summary>
        /// Answer of the last finish-Untersuchung question, written by MeldungViewModel_Deactivated
        /// and returned by CheckUntersuchungAbgeschlossen and ForceUntersuchungAbschließen after
        /// their await.
        /// </summary>
        private bool _untersuchungAbgeschlossen;
        /// <summary>
        /// Free space on the USB stick in MB; 0 stands for no stick and suppresses the low-space
        /// warnings in the setter.
        /// </summary>
        private double _freeUSBSpace;
        private  bool _isUpdateVerfügbar;
        private readonly DetectOtherCpuUsage.DetectOtherCpuUsage _detectOtherCpuUsage;
        private bool _cpuUsageShown;
        private bool _canStarteZalvoDor;
        private string _pfadZalvoDorExe;
        private string _pfadZalvoDor;
        private Timer _cpuTmr;
        private Timer _timerTabletAkku;
        private double _rowDefinitionHeightAkkuTablet;
        private bool _isAkkuLoading;
        private bool _isTabletLoading;
        private int _anzahlZuExportierendeProjekte;
        private VideoTutorialViewModel _videoTutorialViewModel;
        private bool _enableTutorials;
        private HorizontalAlignment _tabletAlignment = HorizontalAlignment.Center;
        /// <summary>
        /// Set for the duration of Home so that its activation of UntersuchungLiveViewModel skips
        /// the disk space checks in ActivateItem.
        /// </summary>
        private bool _isHomePressed;
        /// <summary>
        /// Keeps the low-disk question in ActivateItem from being shown again while it is already
        /// open.
        /// </summary>
        private bool _meldungGezeigt;

        #region unmanaged

        /// <summary>
        /// Win32 call used by StarteTeamviewer to bring an already running helper process window to
        /// the front instead of starting it again.
        /// </summary>
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion
        #region Properties
        /// <summary>
        /// Der LiveVideoProviderManager der State-Instanz.
        /// </summary>
        public LiveVideoProviderManager.LiveVideoProviderManager LiveVideoProviderManager { get { return Global.State.LiveVideoProviderManager; } }

        public bool EnableTutorials
        {
            get { return _enableTutorials; }
            set
            {
                if (_enableTutorials != value)
                {
                    _enableTutorials = value;
                    NotifyOfPropertyChange(() => EnableTutorials);
                }
            }
        }

        /// <summary>
        /// True for the three language settings "DE", "AUT" and "CH-DE"; any other value of the
        /// Sprache setting gives false.
        /// </summary>
        public bool IsSpracheDE
        {
            get
            {
                if (CamEasy.Properties.Settings.Default.Sprache.Equals("DE") || CamEasy.Properties.Settings.Default.Sprache.Equals("AUT") || CamEasy.Properties.Settings.Default.Sprache.Equals("CH-DE"))
                {
                    return true;
                }

                return false;

            }
        }

        /// <summary>
        /// Margin string for the tablet battery indicator: "12,0,0,0" when the indicator is
        /// left-aligned, otherwise no margin. TabletAlignment's setter raises the change
        /// notification for this property too.
        /// </summary>
        public string TabletMarging
        {
            get {
                if (TabletAlignment == HorizontalAlignment.Left)
                {
                    return "12,0,0,0";
                }
                else
                    return "0,0,0,0"; 
            }
        }

        public HorizontalAlignment TabletAlignment
        {
            get { return _tabletAlignment; }
            set
            {
                _tabletAlignment = value;
                NotifyOfPropertyChange(() => TabletAlignment);
                NotifyOfPropertyChange(() => TabletMarging);
            }
        }

        public bool IsTabletLoading
        {
            get
            {
                return _isTabletLoading;
            }
            set
            {
                if (_isTabletLoading != value)
                {
                    _isTabletLoading = value;
                    NotifyOfPropertyChange(() => IsTabletLoading);
                }
            }
        }

        public bool IsAkkuLoading
        {
            get
            {
                return _isAkkuLoading;
            }
            set
            {
                if (_isAkkuLoading != value)
                {
                    _isAkkuLoading = value;
                    NotifyOfPropertyChange(() => IsAkkuLoading);
                }
            }
        }

        /// <summary>
        /// Reading this property has a side effect: on an EasyTab it sets TabletAlignment to Left,
        /// which also notifies TabletMarging. Without a HardwareManager it returns false.
        /// </summary>
        public bool IsEasyTab
        {
            get
            {
                if (HardwareManager != null)
                {
                    if (HardwareManager.IsEasyTab)
                    {
                        TabletAlignment = HorizontalAlignment.Left;
                    }
                    return HardwareManager.IsEasyTab;
                }

                return false;
            }
        }

        /// <summary>
        /// Height of the tablet battery row; the constructor sets it to 22 only on an EasyTab,
        /// otherwise it stays 0 and the row is hidden.
        /// </summary>
        public double RowDefinitionHeightAkkuTablet
        {
            get
            {
                return _rowDefinitionHeightAkkuTablet;
            }
            set
            {   
                 _rowDefinitionHeightAkkuTablet = value;
                 NotifyOfPropertyChange(() => RowDefinitionHeightAkkuTablet);
            }
        }

        public bool CanStarteZalvoDor
        {
            get
            {
                return _canStarteZalvoDor;
            }
            set
            {
                if (_canStarteZalvoDor != value)
                {
                    _canStarteZalvoDor = value;
                    NotifyOfPropertyChange(() => CanStarteZalvoDor);
                }
            }
        }

        public bool CpuUsageShown
        {
            get { return _cpuUsageShown; }
            set
            {
                if (_cpuUsageShown != value)
                {
                    _cpuUsageShown = value;
                    NotifyOfPropertyChange(() => CpuUsageShown);
                }
            }
        }

        public DetectOtherCpuUsage.DetectOtherCpuUsage DetectOtherCpuUsage
        {
            get { return _detectOtherCpuUsage; }
        }

        public int HiddenClicked
        {
            get { return _hiddenClicked; }
            set
            {
                if (_hiddenClicked != value)
                {
                    _hiddenClicked = value;
                    NotifyOfPropertyChange(() => HiddenClicked);
                }
            }
        }

        public WlanViewModel WlanViewModel { get; set; }

        public ProjektverwaltungViewModel ProjektverwaltungViewModel { get; set; }

        public Brush AkkuFarbe
        {
            get
            {
                return _akkuFarbe;
            }

            set
            {
                if (_akkuFarbe != value)
                {
                    _akkuFarbe = value;
                    NotifyOfPropertyChange(() => AkkuFarbe);
                }
            }
        }

        public Brush AkkuFarbeTablet
        {
            get
            {
                return _akkuFarbeTablet;
            }

            set
            {
                if (_akkuFarbeTablet != value)
                {
                    _akkuFarbeTablet = value;
                    NotifyOfPropertyChange(() => AkkuFarbeTablet);
                }
            }
        }

        public GridLength ColumnWidth
        {
            get
            {
                return _columnWidth;
            }

            set
            {
                if (_columnWidth != value)
                {
                    _columnWidth = value;
                    NotifyOfPropertyChange(() => ColumnWidth);
                }
            }
        }

        public GridLength ColumnWidhtEmpty
        {
            get
            {
                return _columnWidhtEmpty;
            }

            set
            {
                if (_columnWidhtEmpty != value)
                {
                    _columnWidhtEmpty = value;
                    NotifyOfPropertyChange(() => ColumnWidhtEmpty);
                }
            }
        }

        public GridLength ColumnWidthTablet
        {
            get
            {
                return _columnWidthTablet;
            }

            set
            {
                if (_columnWidthTablet != value)
                {
                    _columnWidthTablet = value;
                    NotifyOfPropertyChange(() => ColumnWidthTablet);
                }
            }
        }

        public GridLength ColumnWidhtEmptyTablet
        {
            get
            {
                return _columnWidhtEmptyTablet;
            }

            set
            {
                if (_columnWidhtEmptyTablet != value)
                {
                    _columnWidhtEmptyTablet = value;
                    NotifyOfPropertyChange(() => ColumnWidhtEmptyTablet);
                }
            }
        }

        public bool IsUpdateVerfügbar
        {
            get { return _isUpdateVerfügbar; }
            set
            {
                if (_isUpdateVerfügbar != value)
                {
                    _isUpdateVerfügbar = value;
                    NotifyOfPropertyChange(() => IsUpdateVerfügbar);
                }
            }
        }

        public string VersionNr
        {
            get
            {
                return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(3);
            }
        }

        /// <summary>
        /// FreeHarddiskSpace is in whole MB; dividing by 1024 gives GB, formatted without decimals,
        /// e.g. 51200 MB gives "50GB".
        /// </summary>
        public string FestplatteFreierSpeicher
        {
            get
            {
                return (FreeHarddiskSpace / 1024).ToString("F0") + "GB";
            }
        }

        /// <summary>
        /// Setting a value between 1 and 1000 MB shows the s2614 warning and 1001 to 1500 MB the
        /// s2611 warning; 0 shows nothing. The value is stored and notified in every case, so
        /// watcher_EventArrived may show its own message right after this one.
        /// </summary>
        public double FreeUSBSpace
        {
            get { return _freeUSBSpace; }
            private set
            {
                _freeUSBSpace = value;
                if (_freeUSBSpace != 0)
                {
                    if (_freeUSBSpace <= 1000)
                    {
                        // Fehlermeldung.
                        Global.MeldungViewModel.Show(MELDUNG_TYP.WARNUNG, App.GetResourceString("s2614"));
                    }
                    else if(_freeUSBSpace <= 1500)
                    {
                        // Fehlermeldung.
                        Global.MeldungViewModel.Show(MELDUNG_TYP.WARNUNG, App.GetResourceString("s2611"));
                    }

                }
                NotifyOfPropertyChange(() => FreeUSBSpace);
            }
        }

        /// <summary>
        /// Free space in MB on the first ready fixed drive. The long division truncates to whole MB
        /// before the value becomes a double.
        /// </summary>
        public double FreeHarddiskSpace
        {
            get
            {
                DriveInfo drive = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).FirstOrDefault();
                return drive.AvailableFreeSpace / 1024 / 1024;
            }
        }

        /// <summary>
        /// Used share of the first ready fixed drive in percent, computed on whole GB with integer
        /// arithmetic: total 237 GB and 59 GB free give (178 * 100) / 237 = 75.
        /// </summary>
        public int OccupiedHarddiskSpacePercentage
        {
            get
            {
                DriveInfo drive = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).FirstOrDefault();
                long freieGB = drive.AvailableFreeSpace / 1024 / 1024 / 1024;
                long gesamtGB = drive.TotalSize / 1024 / 1024 / 1024;

                return (int)((gesamtGB - freieGB) * 100 / gesamtGB);
            }
        }

        /// <summary>
        /// Das ProjektViewModel.
        /// </summary>
        public ProjektViewModel ProjektViewModel { get; internal set; }

        /// <summary>
        /// Der HardwareManager.
        /// </summary>
        public HardwareManager HardwareManager { get; }

        /// <summary>
        /// Der ProjektManager.
        /// </summary>
        public ProjektManager ProjektManager { get; internal set; }

        /// <summary>
        /// Das KanteViewModel.
        /// </summary>
        public KanteViewModel KanteViewModel { get; internal set; }

        /// <summary>
        /// Der KantenManager.
        /// </summary>
        public KantenManager KantenManager { get; internal set; }

        /// <summary>
        /// Das UntersuchungViewModel.
        /// </summary>
        public UntersuchungViewModel UntersuchungViewModel { get; internal set; }

        /// <summary>
        /// Das UntersuchungLiveViewModel.
        /// </summary>
        public UntersuchungLiveViewModel UntersuchungLiveViewModel { get; internal set; }

        /// <summary>
        /// Das UntersuchungPlayViewModel.
        /// </summary>
        public UntersuchungPlayViewModel UntersuchungPlayViewModel { get; internal set; }

        /// <summary>
        /// Das HomeViewModel
        /// </summary>
        public HomeViewModel HomeViewModel { get; internal set; }

        /// <summary>
        /// Der UntersuchungManager.
        /// </summary>
        public UntersuchungManager UntersuchungManager { get; internal set; }

        /// <summary>
        /// Der SchadenskatalogManager.
        /// </summary>
        public SchadenskatalogManager SchadenskatalogManager { get; internal set; }

        /// <summary>
        /// Der WlanManager.
        /// </summary>
        public WlanManager WlanManager { get; internal set; }
        #endregion

        #region Methoden
        /// <summary>
        /// Answers the client access question with yes: access is granted first, then the question
        /// flag is cleared so the prompt disappears.
        /// </summary>
        public void ZalvoDorClientZugriffGewähren()
        {
            Global.State.LiveVideoProviderManager.ZalvoDorClientZugriffGewähren();
            Global.State.LiveVideoProviderManager.ShowZalvoDorClientZugriffFrage = false;
        }

        /// <summary>
        /// Answers the same question with no; only the question flag is cleared and no access is
        /// granted.
        /// </summary>
        public void ZalvoDorClientZugriffVerwähren()
        {
           Global.State.LiveVideoProviderManager.ShowZalvoDorClientZugriffFrage = false;
        }

        /// <summary>
        /// Erzeuge alle Manager.
        /// </summary>
        private void ErzeugeManager()
        {
            // The managers are created before any view model because the view models receive them
            // in their constructors.
            this.ProjektManager = new ProjektManager();
            this.UntersuchungManager = new UntersuchungManager();
            this.KantenManager = new KantenManager();
            this.SchadenskatalogManager = new SchadenskatalogManager();
            this.WlanManager = new WlanManager();
        }

        public bool CanHerunterFahren
        {
            get
            {
               return false;
            }
        }

        public bool EinstellungenGeschlossen
        {
            get
            {
                return _einstellungenGeschlossen;
            }

            set
            {
                _einstellungenGeschlossen = value;
                NotifyOfPropertyChange(() => EinstellungenGeschlossen);
            }
        }

        public string ProjektName { get; set; }

        public string KanteName { get; set; }

        public string AnzeigeText
        {
            get { return ProjektName + " - " + KanteName; }
        }

        /// <summary>
        /// MenüClosed is kept as the inverse of MenüOpen, and both change notifications are raised
        /// together so bindings on either stay in sync.
        /// </summary>
        public bool MenüOpen
        {
            get
            {
                return _menüOpen;
            }

            set
            {
                if (_menüOpen != value)
                {
                    _menüOpen = value;
                    MenüClosed = !value;
                    NotifyOfPropertyChange(() => MenüOpen);
                    NotifyOfPropertyChange(() => MenüClosed);
                }
            }
        }

        /// <summary>
        /// Besides storing the count, the setter switches IsAnyNotification on for any value above
        /// 0 and raises its notification, because that auto-property does not notify by itself.
        /// </summary>
        public int AnzahlZuExportierendeProjekte
        {
            get { return _anzahlZuExportierendeProjekte; }
            set
            {
                if (_anzahlZuExportierendeProjekte != value)
                {
                    _anzahlZuExportierendeProjekte = value;
                    if (value > 0)
                    { IsAnyNotification = true; }
                    else
                        IsAnyNotification = false;

                    NotifyOfPropertyChange(() => IsAnyNotification);
                    NotifyOfPropertyChange(() => AnzahlZuExportierendeProjekte);
                }
            }
        }

        /// <summary>
        /// Plain auto-property; only AnzahlZuExportierendeProjekte raises its change notification.
        /// </summary>
        public bool IsAnyNotification { get; set; }

        public bool MenüClosed {  get; set; }
        #endregion
        #region Konstruktor
        /// <summary>
        /// Construction order matters: managers come before the view models that take them,
        /// UntersuchungPlayViewModel before KanteViewModel, and all four tab screens before they
        /// are added to Items. WLAN auto-connect and USB watching start last, and WLAN auto-connect
        /// only after a delay.
        /// </summary>
        public MainViewModel()
        {
            // The last-WLAN file lives under the common program data folder; UpdateNotification
            // and CheckLastWlanConnectFile write it.
            _lastWlanConnectFile = Path.Combine(Global.Paths.GetProgramDataFolder(), "Renveno GmbH", "Easy", "LastWlanConnected.txt"); 
            this.HardwareManager = new HardwareManager();

            this._pfadZalvoDorExe = @"C:\Program Files (x86)\Renveno GmbH\zalvoDor\zalvoDor.exe";
            this._pfadZalvoDor = @"C:\Program Files (x86)\Renveno GmbH\zalvoDor";
            // CanStarteZalvoDor is decided once here from whether the executable exists;
            // installing or removing it later is not picked up until restart.
            this.CheckZalvoDorInstalliert();

            // Prozessorlast anderer Programme als Easy für die Anzeige im Menü (ChangeMenu), beendet in Dispose
            this._detectOtherCpuUsage = new global::DetectOtherCpuUsage.DetectOtherCpuUsage(new[] { Process.GetCurrentProcess().ProcessName });
            // The detector is given the current process name; it is stopped again in Dispose.
            this._detectOtherCpuUsage.Start();

            // These two subscriptions are on a global object that outlives this view model, which
            // is why Dispose removes them again.
            Global.State.LiveVideoProviderManager.BildDaChanged += LiveVideoProviderManager_BildDaChanged;
            Global.State.LiveVideoProviderManager.RemoteKameraAnAus += LiveVideoProviderManager_RemoteKameraAnAus;
            this.ErzeugeManager();
            // Projects are loaded right away so the project list is filled before the first tab is
            // shown.
            this.ProjektViewModel = new ProjektViewModel(this.ProjektManager, this);
            this.ProjektViewModel.LoadProjekte();
            this.ProjektViewModel.SelectedProjektChanged += ProjektViewModel_SelectedProjektChanged;
            this.ProjektViewModel.KanteTabAktivieren += ProjektViewModel_KanteTabAktivieren;
            this.UntersuchungLiveViewModel = new UntersuchungLiveViewModel(UntersuchungManager, HardwareManager, SchadenskatalogManager, this);
            this.UntersuchungLiveViewModel.EinstellungenOpen += UntersuchungLiveViewModel_EinstellungenOpen;
            this.UntersuchungPlayViewModel = new UntersuchungPlayViewModel(UntersuchungManager);
            this.KanteViewModel = new KanteViewModel(this.KantenManager, this.UntersuchungPlayViewModel);
            this.KanteViewModel.SelectedKanteChanged += KanteViewModel_SelectedKanteChanged;
            this.KanteViewModel.KanteNameChanged += KanteViewModel_KanteNameChanged;
            this.KanteViewModel.LiveTabAktivieren += KanteViewModel_LiveTabAktivieren;

            this.HomeViewModel = new HomeViewModel();
            HardwareManager.ShowAkkuWarnung += HardwareManager_ShowAkkuWarnung;
            HardwareManager.AkkuSpannungChanged += HardwareManager_AkkuSpannungChanged;
            HardwareManager.AkkuProzentChanged += HardwareManager_AkkuProzentChanged;
            

            // Only on an EasyTab: the Windows battery status is polled every 10 seconds instead of
            // relying on the hardware voltage and percentage events.
            if (HardwareManager.IsEasyTab)
            {
                _timerTabletAkku = new Timer();
                _timerTabletAkku.Interval = 10000; // Alle 10 Sekunden.
                _timerTabletAkku.Elapsed += _timerTabletAkku_Elapsed;
                _timerTabletAkku.Start();
                // Called once directly with null event args so the indicator is filled immediately
                // instead of after the first 10 seconds.
                _timerTabletAkku_Elapsed(this, null);
                RowDefinitionHeightAkkuTablet = 22;
            }
            

            // The order of Items fixes the tab indices 0 Home, 1 Projekt, 2 Kante, 3 live;
            // _zielIndex and the SelectedIndex = 3 in CheckUntersuchungAbgeschlossen depend on it.
            this.Items.Add(HomeViewModel);
            this.Items.Add(ProjektViewModel);
            this.Items.Add(KanteViewModel);
            this.Items.Add(UntersuchungLiveViewModel);
            // The application starts on the live screen.
            this.ActiveItem = UntersuchungLiveViewModel;

            // COM object created from its class id; its RebootRequired flag later decides between
            // restart and plain shutdown in MeldungViewModel_ResultChanged.
            _systemInformation = (SystemInformation)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("C01B9BA0-BEA7-41BA-B604-D0A36F469133")));

            // When Windows ends the session, the app runs its own shutdown path without the
            // confirmation question.
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;

            // Five seconds after start, on a thread pool continuation, an auto-connect is tried
            // when the setting asks for it. The check with fromWlan true may then offer an update,
            // and tutorials are enabled only in this branch.
            Task.Delay(5000).ContinueWith((_) =>
            {
                if (CamEasy.Properties.Settings.Default.WlanAutoConnect)
                {
                    WlanViewModel = new WlanViewModel(new NetworkFunctions());
                    WlanViewModel.TryAutoConnectWlan();

                    Check_Wlan_Verbunden(true);
                    EnableTutorials = true;
                }

            }); 

            // The update news dialog appears until the user ticks its checkbox, which turns this
            // setting off in UpdateMeldungViewModel_Deactivated.
            if (CamEasy.Properties.Settings.Default.ZeigeUpdateMeldung)
            {
                ShowUpdateNews();
            }

            // If no USB root is configured or the folder is missing, the app waits for a stick to
            // arrive; otherwise it waits for the present stick to be removed.
            if ((String.IsNullOrEmpty(Global.Paths.USB_ROOT) || !System.IO.Directory.Exists(Global.Paths.USB_ROOT)))
            {
                StartCheckForUSBStick();
            }
            else
            {
                StartCheckForUSBStickRemoved();
            }

            // Every change of the project list recounts the projects still to be exported.
            this.ProjektManager.Projekte.CollectionChanged += Projekte_CollectionChanged;
        }

        /// <summary>
        /// Recount from scratch: the total is reset to 0 and increased by one for each project that
        /// is neither exported nor deleted. Example: three projects, one exported and none deleted,
        /// give 2, so IsAnyNotification becomes true.
        /// </summary>
        public void Projekte_CollectionChanged(object sender, object e)
        {
            AnzahlZuExportierendeProjekte = 0;
            foreach(ProjektInfoViewModel pivm in ProjektManager.Projekte)
            {
                if (!pivm.IsExportiert && !pivm.IsGeloescht)
                    AnzahlZuExportierendeProjekte += 1;
            }
        }

        /// <summary>
        /// Shows the update news only when the running version is at least 1.7.4, two seconds after
        /// the call, with a checkbox that can turn the news off for good.
        /// </summary>
        private void ShowUpdateNews()
        {
            string updateinfo= "";

            updateinfo = App.GetResourceString("s2712");

            // Version comparison is by components, so 1.10.0 counts as newer than 1.7.4.
            if (System.Reflection.Assembly.GetEntryAssembly().GetName().Version >= new Version("1.7.4"))
            {
                Task.Delay(2000).ContinueWith((_) =>
                    {
                        _meldungViewModel = new MeldungViewModel() { ShowWindow = true, Message = updateinfo, MeldungTyp = MELDUNG_TYP.INFO, ShowCheckbox = true };
                        _meldungViewModel.Deactivated += UpdateMeldungViewModel_Deactivated;
                        Global.Overlay.ShowGlobalOverlay(_meldungViewModel);
                    });
            }
        }

        private void LiveVideoProviderManager_RemoteKameraAnAus(bool stromAn)
        {
            if (stromAn)
            {
                UntersuchungLiveViewModel.buttonStromAnAus();
            }
            else
                UntersuchungLiveViewModel.buttonStromAnAus();
        }

        /// <summary>
        /// Tablet battery tick. BatteryLifePercent is a fraction, e.g. 0.15 gives a 0.15 star
        /// filled column, a 0.85 star empty column and red because it is below 0.2. A level above 1
        /// would give a negative empty part, which is clamped to 0.
        /// </summary>
        private void _timerTabletAkku_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped while the status is read and restarted at the end, so ticks
            // never overlap even when a read takes long.
            _timerTabletAkku.Stop();

            float level = System.Windows.Forms.SystemInformation.PowerStatus.BatteryLifePercent;
            float p_level = 1 - level;
            if (p_level < 0)
            {
                p_level = 0;
            }
            if (level < 0.2)
            {
                AkkuFarbeTablet = Brushes.Red;
            }
            else
            {
                AkkuFarbeTablet = Brushes.LightGreen;
            }

            ColumnWidthTablet = new GridLength(level, GridUnitType.Star);
            ColumnWidhtEmptyTablet = new GridLength(p_level, GridUnitType.Star);

            // The power line status enum as upper-case text; "ONLINE" means mains power is
            // connected and shows the charging state.
            if ((System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus.ToString().ToUpper().Equals("ONLINE")))
            {
                IsTabletLoading = true;
            }
            else
                IsTabletLoading = false;

            _timerTabletAkku.Start();
        }

        /// <summary>
        /// De-Registriert alle Events bei anderen Objekten.
        /// </summary>
        public void DeRegisterEvents()
        {
            this.HardwareManager.ShowAkkuWarnung -= HardwareManager_ShowAkkuWarnung;
            this.HardwareManager.AkkuSpannungChanged -= HardwareManager_AkkuSpannungChanged;
            this.HardwareManager.AkkuProzentChanged -= HardwareManager_AkkuProzentChanged;
            KanteViewModel.KanteNameChanged -= KanteViewModel_KanteNameChanged;
            KanteViewModel.LiveTabAktivieren -= KanteViewModel_LiveTabAktivieren;
        }

        /// <summary>
        /// Sets CanStarteZalvoDor from whether the executable exists at the fixed path.
        /// </summary>
        private void CheckZalvoDorInstalliert()
        {
           if (File.Exists(_pfadZalvoDorExe))
            {
                CanStarteZalvoDor = true;
            }
            else
                CanStarteZalvoDor = false;

        }

        /// <summary>
        /// Maps the voltage reported by the hardware to five levels; each "+ 1" makes the bound
        /// inclusive, e.g. 17500 is LEER, 18000 is VIERTEL, 18800 is HALB, 19400 is DREIVIERTEL and
        /// 19401 is VOLL.
        /// </summary>
        private void HardwareManager_AkkuSpannungChanged(int spannung)
        {
            if (spannung < 17500 + 1)
            {
                _akkuFüllstand = AKKU_FÜLLSTAND.LEER;
            }
            else if (spannung < 18200 + 1)
            {
                _akkuFüllstand = AKKU_FÜLLSTAND.VIERTEL;
            }
            else if (spannung < 18800 + 1)
            {
                _akkuFüllstand = AKKU_FÜLLSTAND.HALB;
            }
            else if (spannung < 19400 + 1)
            {
                _akkuFüllstand = AKKU_FÜLLSTAND.DREIVIERTEL;
            }
            else
            {
                _akkuFüllstand = AKKU_FÜLLSTAND.VOLL;
            }

            // Each level sets the filled and empty star columns so they add up to one, plus the
            // color. The extremes use a 0 pixel column so the empty or the filled part disappears
            // completely.
            switch(_akkuFüllstand)
            {
                case AKKU_FÜLLSTAND.LEER:
                    {
                        ColumnWidth = new GridLength(0, GridUnitType.Pixel);
                        ColumnWidhtEmpty = new GridLength(1, GridUnitType.Star);
                        AkkuFarbe = Brushes.Red;
                        break;
                    }
                case AKKU_FÜLLSTAND.VIERTEL:
                    {
                        ColumnWidth = new GridLength(0.25, GridUnitType.Star);
                        ColumnWidhtEmpty = new GridLength(0.75, GridUnitType.Star);
                        AkkuFarbe = Brushes.Red;
                        break;
                    }
                case AKKU_FÜLLSTAND.HALB:
                    {
                        ColumnWidth = new GridLength(0.5, GridUnitType.Star);
                        ColumnWidhtEmpty = new GridLength(0.5, GridUnitType.Star);
                        AkkuFarbe = Brushes.Yellow;
                        break;
                    }
                case AKKU_FÜLLSTAND.DREIVIERTEL:
                    {
                        ColumnWidth = new GridLength(0.75, GridUnitType.Star);
                        ColumnWidhtEmpty = new GridLength(0.25, GridUnitType.Star);
                        AkkuFarbe = Brushes.LightGreen;
                        break;
                    }
                case AKKU_FÜLLSTAND.VOLL:
                    {
                        ColumnWidth = new GridLength(1, GridUnitType.Star);
                        ColumnWidhtEmpty = new GridLength(0, GridUnitType.Pixel);
                        AkkuFarbe = Brushes.LightGreen;
                        break;
                    }
            }
        }

        /// <summary>
        /// Percentage path: any current consumption above 0 counts as charging. The columns are
        /// weighted by the raw numbers, e.g. 35 % gives 35 star filled and 65 star empty in green;
        /// below 20 % the bar turns red. Above 100 the empty part is clamped to 0.
        /// </summary>
        private void HardwareManager_AkkuProzentChanged(int prozent, int stromverbrauch)
        {
            if (stromverbrauch > 0)
            {
                IsAkkuLoading = true;
            }
            else
                IsAkkuLoading = false;

            int emptyPercentage = 100 - prozent;
            if (emptyPercentage < 0)
            {
                emptyPercentage = 0;
            }

            if(prozent < 20)
            {
                AkkuFarbe = Brushes.Red;
            }
            else
            {
                AkkuFarbe = Brushes.LightGreen;
            }

            ColumnWidth = new GridLength(prozent, GridUnitType.Star);
            ColumnWidhtEmpty = new GridLength(emptyPercentage, GridUnitType.Star);
        }

        /// <summary>
        /// The first call shows the CPU usage of other programs and starts a 5 second timer that
        /// hides it again. A call while it is shown hides it at once through the same handler.
        /// </summary>
        public void ChangeMenu()
        {
            if (CpuUsageShown == true)
            {
                cpuTmr_Elapsed(null, null);
            }
            else
            {
                CpuUsageShown = true;

                if (_cpuTmr == null)
                {
                    _cpuTmr = new Timer();
                    _cpuTmr.Interval = 5000; //!< Offen lassen für 5 Sekunden
                    _cpuTmr.Elapsed += cpuTmr_Elapsed;
                    _cpuTmr.Start();
                }
            }  
        }

        /// <summary>
        /// Used both as the timer handler and directly by ChangeMenu. The timer is stopped,
        /// unsubscribed and dropped so the next ChangeMenu creates a fresh one.
        /// </summary>
        void cpuTmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            CpuUsageShown = false; 

            if (_cpuTmr != null)
            {
                _cpuTmr.Stop();
                _cpuTmr.Elapsed -= cpuTmr_Elapsed;
                _cpuTmr = null;
            }
        }

        /// <summary>
        /// On an EasyTab the warning consists of one resource text, on other devices of two texts
        /// joined by a line break.
        /// </summary>
        private void HardwareManager_ShowAkkuWarnung()
        {
            if (this.HardwareManager?.IsEasyTab ?? false)
            {
                Global.Overlay.ShowGlobalOverlay(new MeldungViewModel() { ShowWindow = true, Message = App.GetResourceString("s1985"), MeldungTyp = MELDUNG_TYP.WARNUNG });
            }
            else
                Global.Overlay.ShowGlobalOverlay(new MeldungViewModel() { ShowWindow = true, Message = App.GetResourceString("s2489") + Environment.NewLine + App.GetResourceString("s2490"), MeldungTyp = MELDUNG_TYP.WARNUNG });
        }

        /// <summary>
        /// The live screen reports whether its settings are open; the flag here is the inverse.
        /// </summary>
        private void UntersuchungLiveViewModel_EinstellungenOpen(bool obj)
        {
            EinstellungenGeschlossen = !obj;
        }

        private void KanteViewModel_LiveTabAktivieren()
        {
            this.ActiveItem = UntersuchungLiveViewModel;
        }

        private void ProjektViewModel_KanteTabAktivieren()
        {
            this.ActiveItem = KanteViewModel;
        }

        /// <summary>
        /// When a picture arrives, the hardware is asked for type and version and the OSD is added.
        /// When the picture is gone, the known camera type is reset to unknown before the
        /// peripheral bus handles the loss.
        /// </summary>
        private void LiveVideoProviderManager_BildDaChanged(bool bildDa, bool startRecordAfterIgnoreNextBildWeg)
        {
            // Easy Bild da, sende Abfragen.

            if (bildDa)
            {
                HardwareManager.SendAbfrageTypVersion();
                this.AddOSD();
            }
            else
            {
                this.HardwareManager.PeripherieBus.LastKameraArtNr = CCanBus.RenvenoKameras.Unbekannt;
                this.HardwareManager.PeripherieBus.BearbeiteBildWeg();
            }
        }

        /// <summary>
        /// Returns the first removable drive that is ready, or null when there is none. An
        /// exception while listing drives is shown in a message box and also leads to null.
        /// </summary>
        public DriveInfo GetCurrentUSB()
        {
            DriveInfo usbLaufwerk = null;
            DriveInfo info;

            try
            {
                info = DriveInfo.GetDrives()
                          .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                          .FirstOrDefault();

            }
            catch(Exception e)
            {
                 MessageBox.Show("Fehler beim Auslesen des USB-Sticks: " + e.Message);
                 info = null;
            }

            if (info != null)
            {
                DirectoryInfo rootDir = new DirectoryInfo(info.Name);
                usbLaufwerk = info;
            }

            return usbLaufwerk;
        }

        private void AddOSD()
        {
            Global.OSD.AddOSD();
        }

        /// <summary>
        /// Saving comes first because Dispose sets the managers to null, after which SaveAll would
        /// skip. Then the push connection and hardware are closed, this object is disposed, the
        /// global state closed and the WPF application shut down.
        /// </summary>
        public void ShutdownApp()
        {
            this.SaveAll();

            // Die PushBuddyClient Verbindung beenden.
            this.UntersuchungLiveViewModel?.PushBuddyDisconnect();

            this.HardwareManager.CloseHardware();
            this.Dispose();
            Global.State.Close();
            App.Current.Shutdown();
        }

        /// <summary>
        /// Same question as CheckUntersuchungAbgeschlossen, with its own message text and target
        /// Kante tab, but it does not move the tab control. Returns true at once when no
        /// Untersuchung is open on the live screen; otherwise the stored answer after the dialog.
        /// </summary>
        public async Task<bool> ForceUntersuchungAbschließen()
        {
            if (this._lastActiveItem == this.UntersuchungLiveViewModel && this.UntersuchungLiveViewModel?.UntersuchungViewModel?.UntersuchungFertig == false && this.KanteViewModel.SelectedKante?.VideoAngelegt == true && !this._meldungDa)
            {
                this._zielIndex = 2;
                this._meldungViewModel = new MeldungViewModel() { MeldungTyp = MELDUNG_TYP.FRAGE, Message = App.GetResourceString("s2607"), ShowWindow = true, DisplayName = App.GetResourceString("s2541") };

                this._meldungViewModel.Deactivated += MeldungViewModel_Deactivated;
                this._meldungDa = true;
                await Global.Overlay.ShowGlobalOverlay(this._meldungViewModel);

                return this._untersuchungAbgeschlossen;
            }

            return true;
        }

        /// <summary>
        /// Handler for the tab control's selection change. Nothing happens unless the active item
        /// really changed. After the finish-Untersuchung check, leaving the Kante tab for the
        /// Projekt tab clears the selected Kante, and the new item is remembered as the last one.
        /// </summary>
        public async void TabSelectionChanged(TabControl tc, SelectionChangedEventArgs e)
        {
            if (_lastActiveItem == ActiveItem)
                return;

            await CheckUntersuchungAbgeschlossen(tc);

            if (_lastActiveItem == KanteViewModel && ActiveItem == ProjektViewModel)
            {
                KanteViewModel.SelectedKante = null;
            }

            _lastActiveItem = ActiveItem;

            // The tab control is kept from the first call on, so Home, Herunterfahren and
            // MeldungViewModel_Deactivated can change the selected tab later.
            if (_tc == null)
            {
                _tc = tc;
            }
        }

        /// <summary>
        /// Asks only when the user leaves the live tab while the Untersuchung there is unfinished,
        /// its Kante already has a video, and no such question is already open. The target tab is
        /// recorded in _zielIndex, the tab control is forced back to the live tab (index 3), and
        /// the answer is read after the overlay await. Returns true when no question was needed.
        /// </summary>
        private async Task<bool> CheckUntersuchungAbgeschlossen(TabControl tc)
        {
            if (this._lastActiveItem == this.UntersuchungLiveViewModel && this.UntersuchungLiveViewModel?.UntersuchungViewModel?.UntersuchungFertig == false && this.KanteViewModel.SelectedKante?.VideoAngelegt == true && !this._meldungDa)
            {
                if (this.ActiveItem == this.ProjektViewModel)
                {
                    // Wir gehen zur Projektanzeige
                    this._zielIndex = 1;
                }
                else if (this.ActiveItem == this.KanteViewModel)
                {
                    // Wir gehen zur Kantenanzeige
                    this._zielIndex = 2;
                }
                else if (this.ActiveItem == this.HomeViewModel)
                {
                    // Wir gehen zum Home
                    this._zielIndex = 0;
                }

                this._meldungViewModel = new MeldungViewModel() { MeldungTyp = MELDUNG_TYP.FRAGE, Message = App.GetResourceString("s2540"), ShowWindow = true, DisplayName = App.GetResourceString("s2541") };

                this._meldungViewModel.Deactivated += MeldungViewModel_Deactivated;
                this._meldungDa = true;
                // Puts the tab control back on the live tab while the question is open; a yes
                // answer moves it on to _zielIndex.
                tc.SelectedIndex = 3;
                await Global.Overlay.ShowGlobalOverlay(this._meldungViewModel, false, false);

                return this._untersuchungAbgeschlossen;
            }

            return true;
        }

        /// <summary>
        /// Closes hardware, disposes and shuts down the application, then starts the given program
        /// by name. An ArgumentException from the shutdown steps is only written to the console,
        /// and the start still happens.
        /// </summary>
        private void ForceRestartApp(string applicationName)
        {
            try
            {
                HardwareManager.CloseHardware();
                Dispose();
                App.Current.Shutdown();
            }
            catch(ArgumentException ae)
            {
                System.Console.WriteLine(ae.Message);
            }

            Process.Start(applicationName, "");
        }

        /// <summary>
        /// Answer to the reminder about a long-unused WLAN: yes opens the WLAN settings. The
        /// handler removes itself so it runs once per dialog.
        /// </summary>
        private void WlanMeldungViewModel_Deactivated(object sender, DeactivationEventArgs e)
        {
            var result = _wlanMeldungViewModel.DialogResult;
            if (result == true)
            {
                WlanEinstellungen(null, null);
            }
            _wlanMeldungViewModel.Deactivated -= WlanMeldungViewModel_Deactivated;
        }

        /// <summary>
        /// After the update news closes, a ticked checkbox switches the news off in the saved
        /// settings.
        /// </summary>
        private void UpdateMeldungViewModel_Deactivated(object sender, DeactivationEventArgs e)
        {;
            if (_meldungViewModel.IsChecked)
            {
                CamEasy.Properties.Settings.Default.ZeigeUpdateMeldung = false;
                CamEasy.Properties.Settings.Default.Save();
            }
            _meldungViewModel.Deactivated -= UpdateMeldungViewModel_Deactivated;
        }

        /// <summary>
        /// Answer to the finish-Untersuchung question. On yes a CamFlexHD is relieved first, then
        /// the Untersuchung is finished, the tab control moves to the recorded target and the
        /// selected Kante is refreshed. Either way the pending flag and target are reset and the
        /// handler is removed.
        /// </summary>
        private void MeldungViewModel_Deactivated(object sender, DeactivationEventArgs e)
        {
            var result = _meldungViewModel.DialogResult;
            if (result == true)
            {
                if (this.UntersuchungLiveViewModel.IsCamFlexHD)
                {
                    this.UntersuchungLiveViewModel.Entlasten();
                }

                this.UntersuchungLiveViewModel.UntersuchungAbschließen();
                // The tab change is done through the tab control stored in TabSelectionChanged, so
                // that control must have been seen at least once before a yes answer arrives.
                _tc.SelectedIndex = _zielIndex;
                KanteViewModel?.UpdateSelectedKante();
                _untersuchungAbgeschlossen = true;
            }
            else
            {
                _untersuchungAbgeschlossen = false;
            }
            _meldungDa = false;
            _zielIndex = -1;
            _meldungViewModel.Deactivated -= MeldungViewModel_Deactivated;
        }

        public void CloseMenü(Grid g, MouseButtonEventArgs mbea)
        {
            if (MenüOpen)
            {
                MenüOpen = false;
            }
        }

        /// <summary>
        /// A value in aktiviereTabs only enables or disables the live and play screens. Null means
        /// a new Kante was chosen: the Untersuchung for its path is loaded and handed to the Kante
        /// and both Untersuchung screens.
        /// </summary>
        private void KanteViewModel_SelectedKanteChanged(KanteInfoViewModel kivm, bool? aktiviereTabs)
        {
            if (aktiviereTabs.HasValue)
            {
                this.UntersuchungLiveViewModel.IsEnabled = aktiviereTabs.Value;
                this.UntersuchungPlayViewModel.IsEnabled = aktiviereTabs.Value;
            }
            else
            {
                UntersuchungManager.SetzeAktuellenKantePfad(kivm);
                UntersuchungManager.LoadUntersuchung();
                KanteViewModel.Untersuchung = UntersuchungManager.GetUntersuchung();
                this.UntersuchungLiveViewModel.SetAktuelleKante();
                this.UntersuchungPlayViewModel.SetAktuelleKante();
            }

            // Zeige im Projekt an welche Kante gerade ausgewählt ist.
            if(KanteViewModel.SelectedKante != null)
            {
                KanteName = KanteViewModel.SelectedKante.Name;
            }
            else
            {
                KanteName = String.Empty;
            }
            // Once a Kante is chosen the project name is locked against renaming, and the project
            // is marked changed so the lock is saved.
            if (ProjektViewModel.SelectedProject != null)
            {
                if (ProjektViewModel.SelectedProject.KannNameVeraendertWerden)
                {
                    ProjektViewModel.SelectedProject.KannNameVeraendertWerden = false;
                    ProjektViewModel.SelectedProject.HasChanges = true;
                }
            }
            NotifyOfPropertyChange(() => AnzeigeText);
        }

        private void KanteViewModel_KanteNameChanged(KanteInfoViewModel kivm, string neuerName)
        {
           KanteName = neuerName;
           NotifyOfPropertyChange(() => AnzeigeText);
        }

        /// <summary>
        /// A value in aktiviereTabItem switches the Kante tab and resets the Kante selection and
        /// the live screen. Null with a path points the KantenManager at that project and reloads
        /// its Kanten. The header text follows the selected project, and an active surface camera
        /// is switched off when no project is selected.
        /// </summary>
        private async void ProjektViewModel_SelectedProjektChanged(string projektPfad, bool? aktiviereTabItem)
        {
            // Aktiviere den KanteTab.
            if (aktiviereTabItem.HasValue)
            {
                this.KanteViewModel.IsEnabled = aktiviereTabItem.Value;
                this.KanteViewModel.ClearLastSelectedKante();
                this.UntersuchungLiveViewModel.IsEnabled = false;
            }

            // Prüfe, ob ein Änderung des Kante eintrittet.

            if (!aktiviereTabItem.HasValue && !string.IsNullOrEmpty(projektPfad))
            {
                KantenManager.SetzeAktuellenProjektPfad(projektPfad);
                await KanteViewModel.ReloadKanten();
            }

            // Zeige im Projekt an welches Projekt gerade ausgewählt ist.
            if(ProjektViewModel.SelectedProject != null)
            {
                ProjektName = ProjektViewModel.SelectedProject.Name;
            }
            else
            {
                ProjektName = String.Empty;
                
                if(Global.State.LiveVideoProviderManager.IsSurfaceCamera)
                {
                    UntersuchungLiveViewModel.DeaktiviereSurfaceKamera();
                }
            }
            KanteViewModel.ProjektArchivVisible = ProjektViewModel.IsArchivVisible;

            NotifyOfPropertyChange(() => AnzeigeText);
        }

        /// <summary>
        /// Update check on user demand. The project coordinate update runs first when online. Then
        /// stick and remote versions are compared with the running one: a newer remote version is
        /// downloaded and installed when online, else the user is asked to open WLAN. A stick
        /// version that is at least as new as the remote one and newer than the running one is
        /// installed from the stick. Otherwise the user sees either the WLAN question or the
        /// up-to-date info.
        /// </summary>
        public async Task Update(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (!_wlanConnectionWindowOpen)
            {
                var isConnected = Check_Wlan_Verbunden();

                if (isConnected)
                {
                    await this.ProjektViewModel.StartHauskoordinatenUpdate();
                }

                var lokaleVersion = new Version(Stick_Version_Auslesen());

                var remoteVersion = new Version(FTP_Version_Auslesen());

                if (remoteVersion > lokaleVersion && remoteVersion > System.Reflection.Assembly.GetEntryAssembly().GetName().Version)
                {
                    if (isConnected)
                    {
                        // An open WLAN dialog is confirmed and closed before the download, and the
                        // reference dropped so the next WLAN open builds a new one.
                        if (this.WlanViewModel != null)
                        {
                            this.WlanViewModel.Ok();
                            this.WlanViewModel.TryClose(null);
                            this.WlanViewModel = null;
                        }

                        LoadingAnimationViewModel viewModel = new LoadingAnimationViewModel() { DisplayName = App.GetResourceString("s2542"), ShowAlternativenText = true };
                        Global.Overlay.ShowGlobalOverlay(viewModel);

                        try
                        {
                            // The download runs on a worker thread so the loading animation stays
                            // alive; the finally closes it even when the download throws, and the
                            // outer catch turns the exception into an error message and ends the
                            // update.
                            await Task.Run(() =>
                            {
                                try
                                {
                                    Aktuelle_Version_Herunterladen();
                                }
                                finally
                                {
                                    viewModel.Close();
                                }
                            });
                        }
                        catch (Exception exception)
                        {
                            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, exception.Message);
                            return;
                        }

                        // Installation ends this process through ShutdownApp, so the flag reset
                        // after it only matters when no installer file was found.
                        Installiere_Version_Von_Programmdata();
                        IsUpdateVerfügbar = false;
                    }
                    else
                    {
                        Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, App.GetResourceString("s2581"));
                        Global.MeldungViewModel.ResultChanged += WlanMeldungViewModel_ResultChanged;
                    }
                }
                else if (lokaleVersion >= remoteVersion && lokaleVersion > System.Reflection.Assembly.GetEntryAssembly().GetName().Version)
                {
                    // The stick installer is used only when it is not older than the remote
                    // version and newer than the running version.
                    Installiere_Version_Von_Stick();
                    IsUpdateVerfügbar = false;
                }
                else if (!isConnected)
                {
                    // Reached when nothing newer is available and there is no connection: the user
                    // can open the WLAN settings to check online.
                    Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, App.GetResourceString("s2581"));
                    Global.MeldungViewModel.ResultChanged += WlanMeldungViewModel_ResultChanged;
                }
                else
                {
                    Global.MeldungViewModel.Show(MELDUNG_TYP.INFO, App.GetResourceString("s223"));
                    IsUpdateVerfügbar = false;
                }
            }
        }

        /// <summary>
        /// The tutorial view model is built once, with the connection state of the first call; when
        /// offline, local videos are loaded. Later offline calls show the WLAN question only if
        /// that list is empty.
        /// </summary>
        public void VideoTutorials()
        {
            var isConnected = Check_Wlan_Verbunden();
            if (_videoTutorialViewModel == null)
            {
                _videoTutorialViewModel = new VideoTutorialViewModel(isConnected);
                if(!isConnected)
                    _videoTutorialViewModel.LoadVideosOffline();
            }

            if (!isConnected)
            {
                if (_videoTutorialViewModel.Videos.Count == 0)
                {
                     Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, App.GetResourceString("s2581"));
                    Global.MeldungViewModel.ResultChanged += WlanMeldungViewModel_ResultChanged;
                }
                else
                    Global.Overlay.ShowGlobalOverlay(_videoTutorialViewModel);
            }
            else
                Global.Overlay.ShowGlobalOverlay(_videoTutorialViewModel);
        }

        /// <summary>
        /// Answer to the update-available question: yes runs Update, which is not awaited here. The
        /// handler removes itself.
        /// </summary>
        private void UpdateMeldungViewModel_ResultChanged(bool obj)
        {
            if (obj)
            {
                Update(null, null);
            }
            Global.MeldungViewModel.ResultChanged -= UpdateMeldungViewModel_ResultChanged;
        }

        /// <summary>
        /// Answer to the WLAN question: yes opens the WLAN settings; the handler always removes
        /// itself.
        /// </summary>
        private void WlanMeldungViewModel_ResultChanged(bool obj)
        {
            if (obj)
            {
                WlanEinstellungen(null, null);
            }
            Global.MeldungViewModel.ResultChanged -= WlanMeldungViewModel_ResultChanged;
        }

        /// <summary>
        /// Downloads the installer synchronously into the program data folder, overwriting an older
        /// download. Exceptions are not caught here; Update catches them around its Task.Run.
        /// </summary>
        public void Aktuelle_Version_Herunterladen()
        {
            string ftpUrl = "https://files.renveno.example/updates/easy/EasySetup.msi";
            string downloadPath = Path.Combine(Global.Paths.GetProgramDataFolder(), "Renveno GmbH", "EasySetup.msi");
         
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(ftpUrl, downloadPath);
            }

        }
     

        /// <summary>
        /// Connected means a current WLAN name exists and the internet is reachable. The scan sits
        /// between two info refreshes so the current network is read after it. With fromWlan true a
        /// successful check also runs UpdateNotification.
        /// </summary>
        public bool Check_Wlan_Verbunden(bool? fromWlan = false)
        {
            var connection = new NetworkFunctions();

            connection.UpdateWlanInfos();
            connection.GetAvailableNetworks();
            connection.UpdateWlanInfos();

            if ((!String.IsNullOrEmpty(connection.GetCurrentWlan())) && CheckForInternetConnection())
            {             
                if (fromWlan == true)
                {
                    UpdateNotification();
                }

                return true;        
            }
            else
                return false;
        }

        /// <summary>
        /// Opening a read stream to a public website is the reachability test; the stream is closed
        /// at once, and any exception counts as offline.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead("http://www.google.com"))
                    return true;
                
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Records now as the last successful connection, then compares the remote and stick
        /// versions with the running one and, if either is newer, sets IsUpdateVerfügbar and asks
        /// whether to update. The remote version is the one named in the message.
        /// </summary>
        public void UpdateNotification()
        {
            // Writing the time here is what CheckLastWlanConnectFile measures the 100 day interval
            // from.
            File.WriteAllText(this._lastWlanConnectFile, DateTime.Now.ToString());

            string remoteVersion = FTP_Version_Auslesen();

            Version remoteVersionValue = new Version();
            Version.TryParse(remoteVersion, out remoteVersionValue);

            string usbVersion = Stick_Version_Auslesen();

            Version usbVersionValue = new Version();
            Version.TryParse(usbVersion, out usbVersionValue);

            if (remoteVersionValue > System.Reflection.Assembly.GetEntryAssembly().GetName().Version || usbVersionValue > System.Reflection.Assembly.GetEntryAssembly().GetName().Version)
            {
                IsUpdateVerfügbar = true;
                Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, App.GetResourceString("s1413", remoteVersionValue));
                Global.MeldungViewModel.ResultChanged += UpdateMeldungViewModel_ResultChanged;
            }
            else
            {
                IsUpdateVerfügbar = false;
            }
        }

        public string FTP_Version_Auslesen()
        {
            string ftpUrl = "http://files.renveno.example/updates/easy/Version.txt";
            string version = "0.0.0.0";
             
            using (WebClient wc = new WebClient())
            {
                try
                {
                    version = wc.DownloadString(ftpUrl);
                }
                catch (Exception e)
                {
                     Console.WriteLine(e.Message);
                }
            }

            return version;
        }

        public string Stick_Version_Auslesen()
        {
            Global.State.Logger.Add("Stick_Version_Auslesen");
            string dbPath = Global.Paths.GetUpdatePfad();
            string version = "0.0.0.0";

            if (File.Exists(dbPath))
            {
                Installer installer = Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer")) as Installer;
                // Open mode 0 is the Windows Installer read-only mode, so the package is not
                // changed.
                Database db = installer.OpenDatabase(dbPath, 0);
                string sql = string.Format("SELECT Value FROM Property WHERE Property ='{0}'", "ProductVersion");
                WindowsInstaller.View viewProperty = db.OpenView(sql);
                viewProperty.Execute(null);
                Record recordProperty = viewProperty.Fetch();

                if (recordProperty != null)
                {
                   version = recordProperty[1];
                }

                if (viewProperty != null)
                {
                    Marshal.FinalReleaseComObject(viewProperty);
                    viewProperty = null;
                }

                if (db != null)
                {
                    Marshal.FinalReleaseComObject(db);
                    db = null;
                }

                // The view and database COM objects are released and a collection is forced so
                // those COM references are let go right after the read.
                GC.Collect();
            }
            
            return version;
        }

        /// <summary>
        /// Without an installer on the stick only an error is shown. Otherwise the Untersuchung is
        /// finished, the update script is started, and the app shuts down so the script can see the
        /// process exit.
        /// </summary>
        public void Installiere_Version_Von_Stick()
        {
            if (File.Exists(Global.Paths.GetUpdatePfad()))
            {
                this.UntersuchungLiveViewModel?.UntersuchungAbschließen();
                // The script must be started before ShutdownApp, because ShutdownApp ends this
                // process.
                StartUpdatePowershell(Global.Paths.GetUpdatePfad());

                ShutdownApp();
            }
            else
            {
                Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s388"));
            }
        }

        /// <summary>
        /// Same sequence as the stick install, using the downloaded installer; if the file is
        /// missing nothing happens.
        /// </summary>
        public void Installiere_Version_Von_Programmdata()
        {
            if (File.Exists(Path.Combine(Global.Paths.GetProgramDataFolder(), "Renveno GmbH", "EasySetup.msi")))
            {
                this.UntersuchungLiveViewModel?.UntersuchungAbschließen();
                StartUpdatePowershell(Path.Combine(Global.Paths.GetProgramDataFolder(), "Renveno GmbH", "EasySetup.msi"));
  
                ShutdownApp(); 
            }
        }

        /// <summary>
        /// Builds a PowerShell script that polls every 5 seconds for a process named Easy. When it
        /// has exited the variable is removed and the loop ends; while it runs, a counter grows and
        /// from the fifth poll on, about 25 seconds, the process is killed. Then the installer is
        /// run and waited for.
        /// </summary>
        private void StartUpdatePowershell(string updatePfad)
        {
            // The placeholder V1 is replaced by the installer path with each single quote doubled,
            // as PowerShell needs inside a single-quoted string.
            string powershellScript = @"
                [System.Reflection.Assembly]::LoadWithPartialName(\""System.Windows.Forms\"")

                $CamEasy = Get-Process Easy -ErrorAction SilentlyContinue
                while ($CamEasy) 
                {
                    Sleep 5
                    if ($CamEasy.HasExited) 
                    {
                        echo 'CamEasy ist geschlossen'
                        Remove-Variable CamEasy
                        $i = 0
                        
                        

                    }  
                    else
                    {
                        $i = $i + 1
                        echo $i
                    }

                    if($i -ge 5)
                    {
                        $CamEasy | Stop-Process -Force
                    }
                }

                Start-Process -Wait -FilePath 'V1'
                ".Replace("V1", updatePfad?.Replace("'", "''"));

            // Runs hidden and with an unrestricted execution policy; the script is passed inline
            // in double quotes after -Command.
            Process.Start("powershell.exe", " -ExecutionPolicy Unrestricted -windowstyle hidden -Command \"" + powershellScript + "\"");
        }

        /// <summary>
        /// The WLAN view model is created only once with its connection subscriptions; later opens
        /// reuse it. Deactivated is subscribed on each open and removed in its handler, so there is
        /// one subscription per open.
        /// </summary>
        public void WlanEinstellungen(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (WlanViewModel == null)
            {
                WlanViewModel = new WlanViewModel(new  NetworkFunctions());
                WlanViewModel.ConnectionChanged += WlanViewModel_ConnectionChanged;
                if (WlanViewModel.FirstWlanInterface != null)
                {
                    WlanViewModel.FirstWlanInterface.WlanConnectionNotification += FirstWlanInterface_WlanConnectionNotification;
                }
            }

            // While this flag is set Update returns immediately; WlanViewModel_Deactivated clears
            // it.
            WlanViewModel.Deactivated += WlanViewModel_Deactivated;
            _wlanConnectionWindowOpen = true;
            Global.Overlay.ShowGlobalOverlay(WlanViewModel);
        }

        /// <summary>
        /// One-shot: after the first connection change the handler removes itself and runs the
        /// check with fromWlan true, which may offer an update.
        /// </summary>
        private void WlanViewModel_ConnectionChanged()
        {
            WlanViewModel.ConnectionChanged -= WlanViewModel_ConnectionChanged;
            Check_Wlan_Verbunden(true);
        }

        /// <summary>
        /// Removes itself and marks the WLAN window closed so Update is allowed again.
        /// </summary>
        private void WlanViewModel_Deactivated(object sender, DeactivationEventArgs e)
        {
            WlanViewModel.Deactivated -= WlanViewModel_Deactivated;
            _wlanConnectionWindowOpen = false;
        }

        /// <summary>
        /// Raised by the WLAN interface; on the Connected state Update is started without awaiting
        /// it. While the WLAN overlay is still open Update returns at once because
        /// _wlanConnectionWindowOpen is set.
        /// </summary>
        private void FirstWlanInterface_WlanConnectionNotification(WlanNotificationData notifyData, WlanConnectionNotificationData connNotifyData)
        {
            if (WlanViewModel?.FirstWlanInterface?.InterfaceState == WlanInterfaceState.Connected)
            {
                Update(null, null);
            }
        }

        public void ServiceMenü(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (MenüOpen)
            {
                Global.Overlay.ShowGlobalOverlay(new ServiceMenüViewModel(HardwareManager, this));
            }
        }

        public void ImportSchadenskatalog(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (MenüOpen)
            {
                Global.Overlay.ShowGlobalOverlay(new LaufwerkAuswahlViewModel(SchadenskatalogManager));
            }
        }

        public void ÖffneSchadenskatalogEditor(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (MenüOpen)
            {
               var schadenskatalogEditor = new SchadenskatalogEditorViewModel(SchadenskatalogManager);
            }
        }
        public void SpracheAuswählen(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (MenüOpen)
            {
                Global.Overlay.ShowGlobalOverlay(new SprachAuswahlViewModel(this));
            }
        }

        public void Einstellungen(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (MenüOpen)
            {
                Global.Overlay.ShowGlobalOverlay(new EinstellungenViewModel(this));
            }
        }

        /// <summary>
        /// Works only with the menu open. The helper is created lazily and needs internet access.
        /// Its success and failure events are removed first so they are never subscribed twice,
        /// then re-added only when the ensure-download call returns true. An existing file is
        /// started, or a running instance is brought to the front.
        /// </summary>
        public void StarteTeamviewer(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (MenüOpen)
            {
                if (_teamviewerDownloadHelper == null)
                {
                    _teamviewerDownloadHelper = new TeamViewerDownloadHelper();
                }

                if (!_teamviewerDownloadHelper.CheckForInternetConnection())
                {
                    Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s2119"));
                    return;
                }

                // Removing before adding keeps repeated clicks from stacking handlers on the same
                // helper instance.
                _teamviewerDownloadHelper.TeamViewerDownloadSuccessful -= _teamviewerDownloadHelper_TeamViewerDownloadSuccessful;
                _teamviewerDownloadHelper.TeamViewerDownloadFailed -= _teamviewerDownloadHelper_TeamViewerDownloadFailed;
                if (_teamviewerDownloadHelper.EnsureTeamViewerDownloaded())
                {
                    _teamviewerDownloadHelper.TeamViewerDownloadSuccessful += this._teamviewerDownloadHelper_TeamViewerDownloadSuccessful;
                    _teamviewerDownloadHelper.TeamViewerDownloadFailed += this._teamviewerDownloadHelper_TeamViewerDownloadFailed;
                    Thread.Sleep(100);
                }
                // A non-zero process handle means an instance is already running, so its window is
                // brought forward and no second one is started.
                if (_teamviewerDownloadHelper.TeamViewerFileExists)
                {
                    if (_teamviewerDownloadHelper.TeamViewerProcessHandle != IntPtr.Zero)
                    {
                        SetForegroundWindow(_teamviewerDownloadHelper.TeamViewerProcessHandle);
                        return;
                    }
                    else
                    {
                        _teamviewerDownloadHelper.StartProcess();
                    }
                }
            }
        }

        /// <summary>
        /// The external program is started only after the Untersuchung is finished, cameras are off
        /// and the global state is closed. Application.Shutdown is called before Process.Start, and
        /// the program runs with its own folder as working directory.
        /// </summary>
        public void ÖffneZalvoDor(StackPanel sp, MouseButtonEventArgs mbea)
        {
            ProcessStartInfo procInfo = new ProcessStartInfo(_pfadZalvoDorExe)
            {
                WorkingDirectory = _pfadZalvoDor,
            };

            if (File.Exists(_pfadZalvoDorExe))
            {
                this.UntersuchungLiveViewModel?.UntersuchungAbschließen();
                this.UntersuchungLiveViewModel?.DeaktiviereKameras();
                Global.State.Close();

                App.Current.Shutdown();
                Process.Start(procInfo);

            }
            else
            {
                // Fehlermeldung.
                Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, "zalvoDor ist nicht installiert.");
            }
        }

        /// <summary>
        /// Blocked while an Untersuchung with video is still open on the live screen. Otherwise
        /// Home is started (not awaited), the project management overlay is shown and awaited, and
        /// the export count is recomputed because projects may have changed there.
        /// </summary>
        public async void StarteProjektverwaltung(StackPanel sp, MouseButtonEventArgs mbea)
        {
            if (this._lastActiveItem == this.UntersuchungLiveViewModel && this.UntersuchungLiveViewModel?.UntersuchungViewModel?.UntersuchungFertig == false && this.KanteViewModel.SelectedKante?.VideoAngelegt == true)
            {
                // Fehlermeldung Untersuchung nicht beendet.
                Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s2710"));
            }
            else
            {
                this.Home();

                this.ProjektverwaltungViewModel = new ProjektverwaltungViewModel(this.ProjektManager, this);
                await Global.Overlay.ShowGlobalOverlay(this.ProjektverwaltungViewModel, false, false);
                this.Projekte_CollectionChanged(null, null);
            }
        }


        /// <summary>
        /// If the last successful connection is 100 or more days ago, a dialog suggests opening the
        /// WLAN settings; e.g. a time 120 days back shows it, one 30 days back does not. A missing
        /// file is created with the current time, so the first run never triggers the reminder.
        /// </summary>
        public async Task CheckLastWlanConnectFile()
        {
            if (File.Exists(this._lastWlanConnectFile))
            {
                // The text is parsed with the current culture, the same one
                // DateTime.Now.ToString() used when writing it.
                DateTime lastConnectionTime = DateTime.Parse(File.ReadAllText(this._lastWlanConnectFile));

                if ((DateTime.Now - lastConnectionTime).TotalDays >= 100)
                {
                    _wlanMeldungViewModel = new MeldungViewModel() { MeldungTyp = MELDUNG_TYP.FRAGE, Message = App.GetResourceString("s2644") + " " + App.GetResourceString("s2645") + " " + App.GetResourceString("s2646"), ShowWindow = true };
                    _wlanMeldungViewModel.Deactivated += WlanMeldungViewModel_Deactivated;
                    await Global.Overlay.ShowGlobalOverlay(this._wlanMeldungViewModel);
                }
            }
            else
            {
                File.WriteAllText(this._lastWlanConnectFile, DateTime.Now.ToString());
            }
        }

        private void _teamviewerDownloadHelper_TeamViewerDownloadFailed()
        {
            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s2166"));
        }

        /// <summary>
        /// Starts the helper program after a finished download, but only if its file is really
        /// there.
        /// </summary>
        private void _teamviewerDownloadHelper_TeamViewerDownloadSuccessful()
        {
            if (_teamviewerDownloadHelper.TeamViewerFileExists)
            {
                _teamviewerDownloadHelper.StartProcess();
            }
        }

        /// <summary>
        /// User shutdown: the WLAN reminder comes first, then the finish-Untersuchung check; only
        /// if that passes is the user asked to confirm, with a different text while tutorial videos
        /// are downloading. The answer arrives in MeldungViewModel_ResultChanged.
        /// </summary>
        public async void Herunterfahren()
        {
            await this.CheckLastWlanConnectFile();

            if (await this.CheckUntersuchungAbgeschlossen(this._tc))
            {
                if (this._videoTutorialViewModel?.CurrentDownload != null)
                {
                    Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, "Videos werden gerade heruntergeladen, trotzdem herunterfahren?");
                }
                else
                {
                    Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, App.GetResourceString("s2486"));
                }
                Global.MeldungViewModel.ResultChanged += this.MeldungViewModel_ResultChanged;
            }
        }

        /// <summary>
        /// Resets the selection of project, Kante and Untersuchung and returns to the live screen,
        /// but only after the finish-Untersuchung check allows it. _isHomePressed is set around the
        /// whole call so ActivateItem skips the disk checks for this activation.
        /// </summary>
        public async void Home()
        {
            this._isHomePressed = true;

            if (await this.CheckUntersuchungAbgeschlossen(this._tc))
            {
                this.ProjektName = string.Empty;
                this.KanteName = string.Empty;
                this.ProjektViewModel.SelectedProject = null;
                this.KanteViewModel.SelectedKante = null;
                this.UntersuchungLiveViewModel.UntersuchungViewModel = null;
                this.UntersuchungLiveViewModel.RemoveViewModels();
                this.ActivateItem(this.UntersuchungLiveViewModel);
            }

            this._isHomePressed = false;
        }

        /// <summary>
        /// Every activation of a tab screen passes through here. HomeViewModel is redirected to
        /// Home. Entering the live screen is checked against free disk space: at 1000 MB or less
        /// the user gets an error and stays on the previous screen; at 1500 MB or less, coming from
        /// the Kante tab, the user may choose. Leaving Projekt for Kante locks the project name.
        /// </summary>
        public override async void ActivateItem(Screen item)
        {
            var lastItem = this._lastActiveItem;
            if (item == HomeViewModel)
            {
                this.Home();
            }
            else
            {
                if (item == ProjektViewModel)
                {
                    this.HomeViewModel.IsEnabled = true;
                }

                // The "> 0" keeps a reading of 0 MB from blocking; e.g. 900 MB free blocks entry,
                // 1200 MB asks only when coming from the Kante tab.
                if (item == this.UntersuchungLiveViewModel && this.FreeHarddiskSpace <= 1000 && this.FreeHarddiskSpace > 0 && !this._isHomePressed)
                {
                    this._meldungViewModel = new MeldungViewModel() { MeldungTyp = MELDUNG_TYP.ERROR, Message = App.GetResourceString("s1756", this.OccupiedHarddiskSpacePercentage), ShowWindow = true };
                    await Global.Overlay.ShowGlobalOverlay(this._meldungViewModel);

                    // Activating null first makes the following activation a change from an empty
                    // state, so the previous screen, and with it the tab selection, is restored.
                    base.ActivateItem((Screen)null);
                    base.ActivateItem(lastItem);
                }
                else if (item == this.UntersuchungLiveViewModel && this.FreeHarddiskSpace <= 1500 && this.FreeHarddiskSpace > 0 && this._lastActiveItem == this.KanteViewModel && !this._isHomePressed && !this._meldungGezeigt)
                {
                    this._meldungGezeigt = true;
                    this._meldungViewModel = new MeldungViewModel() { MeldungTyp = MELDUNG_TYP.FRAGE, Message = App.GetResourceString("s454", this.OccupiedHarddiskSpacePercentage.ToString() + " %") + Environment.NewLine + App.GetResourceString("s725"), ShowWindow = true };
                    await Global.Overlay.ShowGlobalOverlay(this._meldungViewModel);

                    // Yes enters the live screen despite low space, anything else goes back to the
                    // previous screen; both pass through null first for the same reason as above.
                    if (this._meldungViewModel.DialogResult == true)
                    {
                        base.ActivateItem((Screen)null);
                        base.ActivateItem(item);
                    }
                    else
                    {
                        base.ActivateItem((Screen)null);
                        base.ActivateItem(lastItem);
                    }
                    this._meldungGezeigt = false;
                }
                else
                {
                    // Wir wolllen von einem Projekt wieder zurück.
                    if (item == this.KanteViewModel && this._lastActiveItem == this.ProjektViewModel)
                    {
                        // Und wir müssen sicherstellen das der Name nicht mehr verändert werden kann.
                        ProjektViewModel vorherigesProjektViewModel = this._lastActiveItem as ProjektViewModel;

                        // Same name lock as in KanteViewModel_SelectedKanteChanged, applied when
                        // switching from Projekt to Kante; HasChanges makes sure it is saved.
                        if (vorherigesProjektViewModel.SelectedProject.KannNameVeraendertWerden)
                        {
                            vorherigesProjektViewModel.SelectedProject.KannNameVeraendertWerden = false;
                            vorherigesProjektViewModel.SelectedProject.HasChanges = true;
                        }
                    }

                    base.ActivateItem(item);
                }

                // Every activation of the live screen resets the arrow view model's init flag.
                if (item == this.UntersuchungLiveViewModel)
                {
                    this.UntersuchungLiveViewModel.PfeilViewModel.IsInit = false;
                }
            }
        }

        /// <summary>
        /// Shutdown or restart of Windows. Hardware is closed and the Untersuchung finished and
        /// closed right away. Saving and the shutdown command are queued on the dispatcher at
        /// background priority, so they run after pending UI work.
        /// </summary>
        private void Herunterfahren(bool needRestart)
        {
            this.HardwareManager.CloseHardware();

            this.UntersuchungLiveViewModel?.UntersuchungAbschließen();
            this.UntersuchungLiveViewModel?.PushBuddyDisconnect();
            this.UntersuchungLiveViewModel?.TryClose();

            Global.State.Logger.Dispose();

            // Without restart, the short sleeps around DoEvents give queued UI work a moment to
            // run before the shutdown command is issued.
            App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                this.SaveAll();

                if (!needRestart)
                {
                    Thread.Sleep(100);
                    App.DoEvents();
                    Thread.Sleep(100);
                }

                if (needRestart)
                {
                   this.StartRestart();
                }
                else
                {
                    this.StartShutdown();
                }
            }));
        }

        /// <summary>
        /// Answer to the shutdown question. On yes a running tutorial download is stopped, and a
        /// restart is chosen instead of a power-off when the system reports a pending reboot. The
        /// handler always removes itself.
        /// </summary>
        private void MeldungViewModel_ResultChanged(bool obj)
        {
            if (obj)
            {
                if (this._videoTutorialViewModel?.CurrentDownload != null)
                {
                    this._videoTutorialViewModel.StopDownload();
                }

                bool needRestart = false;

                if (this._systemInformation != null && this._systemInformation.RebootRequired)
                {
                    needRestart = true;
                }

                this.Herunterfahren(needRestart);
            }

            Global.MeldungViewModel.ResultChanged -= this.MeldungViewModel_ResultChanged;
        }

        /// <summary>
        /// Saves Kanten and projects in parallel and blocks until both tasks finish. After Dispose
        /// the managers are null and nothing is saved.
        /// </summary>
        private void SaveAll()
        {
            // Speichert alle Projekte und deren Kanten.
            if (KantenManager != null && ProjektManager != null)
            {
                Task.WaitAll(new Task[]
                             {
                                 KantenManager.SaveAll(),
                                 ProjektManager.SaveAll()
                             });
            }
        }

        /// <summary>
        /// A new project needs the local root folder; without it the user is told and the app
        /// starts waiting for a USB stick.
        /// </summary>
        public void ErzeugeProjekt()
        {
            if (String.IsNullOrEmpty(Global.Paths.LOCAL_ROOT) || !System.IO.Directory.Exists(Global.Paths.LOCAL_ROOT))
            {
                Global.MeldungViewModel.Show(MELDUNG_TYP.INFO, App.GetResourceString("s2491"));
                StartCheckForUSBStick();
                return;
            }
            this.ProjektViewModel.IsEnabled = true;
            this.ActiveItem = this.ProjektViewModel;
        }

        /// <summary>
        /// Arms the arrival watcher, event type 2 of Win32_VolumeChangeEvent; the null check keeps
        /// a second call from creating another watcher.
        /// </summary>
        public void StartCheckForUSBStick()
        {
            if (watcher == null)
            {
                watcher = new ManagementEventWatcher();
                query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2");
                watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
                watcher.Query = query;
                watcher.Start();
            }
        }

        /// <summary>
        /// Arms the removal watcher, event type 3 of the same WMI event.
        /// </summary>
        private void StartCheckForUSBStickRemoved()
        {
            if (watcherUSBRemoved == null)
            {
                watcherUSBRemoved = new ManagementEventWatcher();
                query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 3");
                watcherUSBRemoved.EventArrived += new EventArrivedEventHandler(watcherUSBRemoved_EventArrived);
                watcherUSBRemoved.Query = query;
                watcherUSBRemoved.Start();
            }
        }

        /// <summary>
        /// Runs on a WMI thread when a volume arrives. The arrival watcher is torn down, the free
        /// space of the stick is read in MB, the removal watcher is armed, and a message matching
        /// the space is shown on the UI thread.
        /// </summary>
        async void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Event wurde geworfen.

            watcher.Stop();
            // Removing the handler and nulling the watcher makes it one-shot and lets
            // StartCheckForUSBStick create a fresh one later.
            watcher.EventArrived -= watcher_EventArrived;
            watcher = null;
            query = null;

            // Ermittle wieviel Speicher ist auf dem USB-STick?
            var usbStick = GetCurrentUSB();
            // If no ready removable drive is found, FreeUSBSpace keeps its value, which is 0 after
            // a removal, so the 1000 MB branch below picks the warning text.
            if (usbStick != null)
            {
                FreeUSBSpace = usbStick.AvailableFreeSpace / 1024 / 1024;
            }


            // Bereite den USB-USB-Überwachung wieder vor.
            StartCheckForUSBStickRemoved();

            string meldungText = App.GetResourceString("s2492");
            MELDUNG_TYP meldungTyp = MELDUNG_TYP.INFO;

            // Same thresholds as the FreeUSBSpace setter: e.g. 1228 MB free gives the s2611
            // warning, 4000 MB the plain info text.
            if(FreeUSBSpace <= 1000)
            {
                meldungText = App.GetResourceString("s2614");
                meldungTyp = MELDUNG_TYP.WARNUNG;
            }
            else if(FreeUSBSpace <= 1500)
            {
                meldungText = App.GetResourceString("s2611");
                meldungTyp = MELDUNG_TYP.WARNUNG;
            }
            else
            {
                meldungText = App.GetResourceString("s2492");
                meldungTyp = MELDUNG_TYP.INFO;
            }

            // While the project management overlay is active, a message box is used instead of the
            // global message view model.
            if (this.ProjektverwaltungViewModel != null && this.ProjektverwaltungViewModel.IsActive)
            {
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(async () => { CamEasyMessageBox.Show(meldungText, App.GetResourceString("s259"), CMessageBoxButton.OK); }));
            }
            else
            {
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(async () => { Global.MeldungViewModel.Show(meldungTyp, meldungText); }));
            }
        }

        /// <summary>
        /// Runs on a WMI thread when a volume is removed: the removal watcher is torn down, the
        /// user is told on the UI thread, the USB space is reset to 0 and the arrival watcher is
        /// armed again.
        /// </summary>
        async void watcherUSBRemoved_EventArrived(object sender, EventArrivedEventArgs e)
        {
            watcherUSBRemoved.Stop();
            watcherUSBRemoved.EventArrived -= watcherUSBRemoved_EventArrived;
            watcherUSBRemoved = null;
            query = null;

            if (this.ProjektverwaltungViewModel != null && this.ProjektverwaltungViewModel.IsActive)
            {
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(async () => { CamEasyMessageBox.Show(App.GetResourceString("s2603"), App.GetResourceString("s259"), CMessageBoxButton.OK); }));
            }
            else
            {
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(async () => { Global.MeldungViewModel.Show(MELDUNG_TYP.INFO, App.GetResourceString("s2603")); }));
            }

            // Setting 0 here shows no warning, because the setter skips its checks for 0.
            FreeUSBSpace = 0;
            // Starte die Suche nach dem USB-Stick
            StartCheckForUSBStick();
        }

        /// <summary>
        /// Marks the selected project as changed, moves to the Kante tab and adds a Kante; without
        /// a selected project nothing happens.
        /// </summary>
        public void ErzeugeKante()
        {
            if (this.ProjektViewModel.SelectedProject != null)
            {
                ProjektViewModel.ProjektChanged(true);
                ActiveItem = KanteViewModel;
                this.KanteViewModel.AddKante();
            }
        }

        public void ErzeugeUntersuchung()
        {
            if (this.KanteViewModel.SelectedKante != null)
            { 
                this.ActiveItem = this.UntersuchungLiveViewModel;
            }
        }

        /// <summary>
        /// The multimedia modules are unlocked each time the shell is activated; an unlock failure
        /// with an exception is reported but activation goes on.
        /// </summary>
        protected override void OnActivate()
        {
            this._leadToolsMultiMedia = new LeadToolsMultimedia.LeadToolsMultimedia();
            if (!this._leadToolsMultiMedia.UnlockModules())
            {
                if (this._leadToolsMultiMedia.UnlockException != null)
                {
                    Global.MeldungViewModel.Show(MELDUNG_TYP.EXCEPTION, this._leadToolsMultiMedia.UnlockException.Message);
                }
            }

            base.OnActivate();
        }

        /// <summary>
        /// The modules are locked again on deactivation, and a deactivation that closes the shell
        /// also runs the full ShutdownApp.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (this._leadToolsMultiMedia != null)
            {
                this._leadToolsMultiMedia.LockModules();
            }

            if (close)
            {
                this.ShutdownApp();
            }

            base.OnDeactivate(close);
        }

        /// <summary>
        /// Stops the CPU detector, removes the subscriptions on the global video manager and on the
        /// project and Kante view models, takes the tab screens out of Items and drops the
        /// references to managers and view models.
        /// </summary>
        public void Dispose()
        {
            _detectOtherCpuUsage?.Stop();
            Global.State.LiveVideoProviderManager.BildDaChanged -= LiveVideoProviderManager_BildDaChanged;
            Global.State.LiveVideoProviderManager.RemoteKameraAnAus -= LiveVideoProviderManager_RemoteKameraAnAus;

            if (this.ProjektViewModel != null)
            {
                this.ProjektViewModel.SelectedProjektChanged -= ProjektViewModel_SelectedProjektChanged;
            }

            if (this.KanteViewModel != null)
            {
                this.KanteViewModel.SelectedKanteChanged -= KanteViewModel_SelectedKanteChanged;
            }

            this.Items.Remove(HomeViewModel);
            this.Items.Remove(ProjektViewModel);
            this.Items.Remove(KanteViewModel);
            this.Items.Remove(UntersuchungLiveViewModel);

            this.ProjektManager = null;
            this.ProjektViewModel = null;
            this.UntersuchungManager = null;
            this.UntersuchungLiveViewModel = null;
            this.UntersuchungPlayViewModel = null;
            this.KantenManager = null;
            this.KanteViewModel = null;
            this.HomeViewModel = null;
        }

        /// <summary>
        /// Immediate Windows shutdown (/s) with zero delay (/t 0).
        /// </summary>
        private void StartShutdown()
        {
            Process.Start("shutdown", "/s /t 0");
        }

        /// <summary>
        /// Immediate Windows restart (/r) with zero delay.
        /// </summary>
        private void StartRestart()
        {
            Process.Start("shutdown", "/r /t 0");
        }

        /// <summary>
        /// The fixed word store is loaded before the main window is sized to the primary screen and
        /// maximized.
        /// </summary>
        async protected override void OnInitialize()
        {
            base.OnInitialize();

            await this.LoadFestwortspeicher();

            System.Windows.Application.Current.MainWindow.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
            System.Windows.Application.Current.MainWindow.Height = System.Windows.SystemParameters.PrimaryScreenHeight;
            System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Maximized;
        }

        private async Task LoadFestwortspeicher()
        {
            await FestwortspeicherManager.LoadFestwortspeicher();
        }

        /// <summary>
        /// Hardware update for the peripheral boards. The first board whose software number has an
        /// update file wins. Boards with the four listed reel addresses, or a flashing already in
        /// progress, stop the process. Then it needs a suitable stationing or a digital/analog
        /// converter, no open Untersuchung, and on an EasyTab a charging battery. After the user
        /// agrees, the update runs, and a completed update restarts the application.
        /// </summary>
        async public void UpdateKamera()
        {
            PeripherieBus.PeripherieBus peripherie = Global.PeripherieManagement.GetPeripherieInstance();

            HardwareUpdateInfo updateInfo = MainViewModel.LoadHardwareUpdateFiles();

            UpdateFile aktuelleFile = null;
            if (peripherie.PlatinenSoftwareNummern != null)
            {
                // ToArray takes a snapshot so the loop works on a fixed copy of the list.
                foreach (PlatinenSoftwareNummer k in peripherie.PlatinenSoftwareNummern.ToArray())
                {
                    UpdateFile neuerUpdateFile = updateInfo.CheckUpdateVerfügbar(k);
                    if (neuerUpdateFile != null)
                    {
                        neuerUpdateFile.IpAdresse = k.IpAdresse;
                        aktuelleFile = neuerUpdateFile;
                        break;
                    }
                }
            }

            // No update found, one of the four reel problem or unprogrammed addresses, or a
            // running flash ends the method without a message.
            if (aktuelleFile == null || aktuelleFile.IpAdresse == IP_Devices.HASPEL_PROGRAMMIERPROBLEM ||
                aktuelleFile.IpAdresse == IP_Devices.HASPEL_UNPROGRAMMIERT ||
                    aktuelleFile.IpAdresse == IP_Devices.HASPELVORSCHUB_PROGRAMMIERPROBLEM ||
                        aktuelleFile.IpAdresse == IP_Devices.HASPELVORSCHUB_UNPROGRAMMIERT ||
                            peripherie.IsFlashing)
                { return; }

            // An update is only offered with the digital stationing when reel programming is not
            // active, or when the peripheral is a digital/analog converter.
            var stationierung = peripherie.Stationierung as StationierungRenvenoDigital;
            var neueFileAvailable = (stationierung != null && stationierung.IsHaspelProgrammierenAktiv == false) || peripherie.IsDigitalAnalogWandler;

            if (!neueFileAvailable)
            { return; }

            bool startUpdate = true;

            // Same open-Untersuchung condition as in StarteProjektverwaltung; the user must finish
            // it first.
            if (this._lastActiveItem == this.UntersuchungLiveViewModel && this.UntersuchungLiveViewModel?.UntersuchungViewModel?.UntersuchungFertig == false && this.KanteViewModel.SelectedKante?.VideoAngelegt == true)
            {
                // Fehlermeldung das eine Untersuchung läuft und erst geschlossen werde kann.
                Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s2710"));
                return;
            }
            else
            {
                this.Home();

                // On an EasyTab the battery must be charging; IsAkkuLoading comes from the current
                // consumption reported in HardwareManager_AkkuProzentChanged.
                if (this.IsEasyTab)
                {
                    // Fehlermeldung
                    if (this.IsAkkuLoading == false)
                    {
                        Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s2242", aktuelleFile.Text));
                        startUpdate = false;
                    }
                }

                if (startUpdate)
                {
                    // IsFlashing is set before the question so a second call returns early at the
                    // check above; it is cleared again at the end on every path of this block.
                    peripherie.IsFlashing = true;

                    if (Global.MeldungViewModel != null)
                        Global.MeldungViewModel.TryClose();

                    MeldungViewModel meldung = new MeldungViewModel();
                    meldung.MeldungTyp = MELDUNG_TYP.FRAGE;
                    meldung.Message = App.GetResourceString("s2243", aktuelleFile.Text);
                    meldung.ShowWindow = true;

                    await Global.Overlay.ShowGlobalOverlay(meldung, false, false);

                    if (meldung.DialogResult == true)
                    {
                        // Bei Analog/Digital-Wandler müssen die Voraussetzungen erfüllt sein.
                        if(peripherie.IsDigitalAnalogWandler && !GetAnalogDigitalWandlerVoraussetzungen())
                        {
                            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, App.GetResourceString("s1284") + Environment.NewLine + App.GetResourceString("s411"));
                        }
                        else
                        {
                            // The update view model is shown modally; WasClosed marks a completed
                            // update, after which the app shuts down and starts itself again by
                            // process name.
                            var viewModel = new HardwareUpdateViewModel(peripherie, Global.State.LiveVideoProviderManager, new UpdateFileProgress(aktuelleFile));
                            await Global.Overlay.ShowGlobalOverlay(viewModel, false, false);

                            // Hardware-Update abgeschlossen.
                            if (viewModel.WasClosed)
                            {
                                viewModel.Dispose();
                                viewModel = null;

                                peripherie.IsFlashing = false;

                                // Starte die Anwendung neu!
                                var currentProcess = Process.GetCurrentProcess().ProcessName;
                                // The process name is taken before shutdown, and the new instance
                                // is started after Shutdown has been requested.
                                MainViewModel.ShutDownApplication();
                                Process.Start(currentProcess);
                            }
                            else
                            {
                                viewModel.Dispose();
                            }

                            viewModel = null;
                        }
                    }

                    peripherie.IsFlashing = false;
                    meldung = null;
                }
            }
        }

        /// <summary>
        /// The converter update needs a live picture, a digital/analog converter and a
        /// StationierungRenveno stationing; a null manager or peripheral counts as not met.
        /// </summary>
        private bool GetAnalogDigitalWandlerVoraussetzungen()
        {
            PeripherieBus.PeripherieBus peripherie = Global.PeripherieManagement.GetPeripherieInstance();
            return (Global.State.LiveVideoProviderManager?.AnyLiveBild ?? false) && (peripherie?.IsDigitalAnalogWandler ?? false) && (peripherie?.Stationierung is StationierungRenveno);
                 
        }

        /// <summary>
        /// Shuts the WPF application down directly when the current thread's dispatcher runs on an
        /// STA thread, otherwise through the application dispatcher.
        /// </summary>
        public static void ShutDownApplication()
        {
            if (System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread.GetApartmentState() == ApartmentState.STA)
            {
                System.Windows.Application.Current.Shutdown();
            }
            else
                System.Windows.Application.Current.Dispatcher.Invoke(new ThreadStart(() => System.Windows.Application.Current.Shutdown()));
        }

        /// <summary>
        /// Loads the hardware update files from the Hardware Files folder under the common
        /// application data folder; the returned info is what CheckUpdateVerfügbar is asked per
        /// board.
        /// </summary>
        public static HardwareUpdateInfo LoadHardwareUpdateFiles()
        {
            HardwareUpdateInfo info = new HardwareUpdateInfo();

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Renveno GmbH", "Easy", "Hardware Files");
            info.LoadHardwareUpdateFiles(path);

            return info;
        }



        /// <summary>
        /// Keeps only the digit characters and parses them, e.g. "V1.2.3" gives 123. If parsing
        /// fails, for no digits or more digits than an int holds, TryParse writes 0 into retVal, so
        /// 0 is returned.
        /// </summary>
        static int GetIntFromString(string strVal)
        {
            string ziffern = "";
            foreach (char ch in strVal)
            {
                if (Char.IsNumber(ch))
                {
                    ziffern += ch.ToString();
                }
            }

            int retVal = -1;
            Int32.TryParse(ziffern, out retVal);

            return retVal;
        }

        #endregion

        /// <summary>
        /// Hidden entry: the first click opens a 3 second window, and once five clicks are counted
        /// within it the revision ID programming overlay opens; each further click in the same
        /// window opens another one.
        /// </summary>
        public void OpenHiddenMenu(object sender, MouseEventArgs e)
        {
            if (_tmr == null)
            {
                _tmr = new Timer();
                _tmr.Interval = 3000; //!< Offen lassen für 3 Sekunden
                _tmr.Elapsed += _tmr_Elapsed;
                _tmr.Start();
            }

            if(this._tmr != null)
            {
                this.HiddenClicked++;
                if (this.HiddenClicked >= 5)
                { 
                    Global.Overlay.ShowGlobalOverlay(new PlatinenRevisionIDProgrammierenViewModel(Global.PeripherieManagement.GetPeripherieInstance(), this));
                }
            }
        }

        /// <summary>
        /// End of the counting window: the click count goes back to 0 and the timer is released, so
        /// the next click starts a new window.
        /// </summary>
        private void _tmr_Elapsed(object sender, ElapsedEventArgs e)
        {
            HiddenClicked = 0; //!< Wert löschen

            _tmr?.Close();
            _tmr?.Dispose();
            _tmr = null;
        }

        /// <summary>
        /// Shuts down without restart and without the confirmation question, then removes the
        /// handler so it runs only once.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, EventArgs e)
        {
            Herunterfahren(false);

            Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
        }
    }
}
