/*
 * Runs the live inspection screen. It switches camera power and the tablet's surface camera,
 * follows which camera model the bus reports, records the inspection video and adds Feststellung
 * entries such as ANFANG, ENDE, ABBRUCH, ABZWEIG, KNICK, MARKIERUNG, catalogue findings, free text
 * and laser measurements, each stamped with the current video frame number and Stationierung.
 * Recording is a small state machine driven by RecordPauseToggle over UntersuchungViewModel.Mode
 * (Stop, Start, Pause, AutoPause). Each kind of entry opens one child view model at a time,
 * guarded by IsFunctionChosen; the child's confirm or cancel event stores the entry, restores the
 * camera mode and disposes the child. Position changes are queued and appended to a per-inspection
 * file by an endless background loop started in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using pelriRel;
using Caliburn.Micro;
using CamEasy.AbzweigBogenUhr;
using CamEasy.Hardware;
using CamEasy.Schadenskatalog;
using CamEasy.Untersuchung;
using CamEasy.ViewModels.BerichtVM;
using Easy.DTO;
using IPushBodyManager;
using PeripherieBus.Contract;
using Utilities;
using Video;
using VideoContract;

namespace CamEasy.ViewModels
{
    using VideoRecord = Video.VideoRecord;
    using FeststellungInfo = Easy.DTO.FeststellungInfo;

    /// <summary>
    /// Derives from the Caliburn Conductor&lt;Screen&gt; so LiveViewModel and PfeilViewModel can be
    /// activated and deactivated together with it. Dispose closes the recording but resets
    /// _isDisposing at the end, so the instance stays usable and RecordPauseToggle initialises the
    /// recorder again on its next call.
    /// </summary>
    public class UntersuchungLiveViewModel : Conductor<Screen>, IDisposable
    {
        /// <summary>
        /// Created once in the constructor and handed to LiveVideoProviderManager.Record and to
        /// Record, so the live provider, the feed manager and this class all act on the same
        /// recorder.
        /// </summary>
        private readonly VideoRecord _videoRecord;
        /// <summary>
        /// Becomes true when RecordPauseToggle first calls InitRecord and false again in Dispose.
        /// While false, frame-changed notifications are not forwarded and IsStromAnStromAusEnabled
        /// re-enables the surface camera button.
        /// </summary>
        private bool _videoRecordInitialized;
        private UntersuchungManager _untersuchungManager;
        private UntersuchungViewModel _untersuchungViewModel;
        private HardwareManager _hardwareManager;
        private MainViewModel _mainViewModel;
        private bool _abzweigAnlegen;
        private bool _bogenAnlegen;
        private WinkelUhrVM _winkelUhrAbzweig;
        private WinkelUhrVM _winkelUhrBogen;
        private FeststellungInfoViewModel _selectedFeststellung;
        private SchadenskatalogViewModel _schadensKatalogViewModel;
        private bool _isEnabled;
        private bool _isStartViewFertig;
        private bool _isAddFeststellung;
        /// <summary>
        /// The _isK..HD flags mark which camera model is the active picture source. The matching
        /// ..Verbunden flags below mark which model the bus reports as connected.
        /// _hardwareManager_KameraChanged sets both groups from the camera type on the bus.
        /// </summary>
        private bool _isK28HD;
        private bool _isK35HD;
        private bool _isK50HD;
        private bool _isK61HD;
        private bool _isK70HD;
        private bool _isCamFlexHD;
        private bool _isK61HDVerbunden;
        private bool _isK70HDVerbunden;
        private bool _isK28HDVerbunden;
        private bool _isK50HDVerbunden;
        private bool _isK35HDVerbunden;
        private bool _isCamFlexHDVerbunden;

        private readonly SchadenskatalogManager _schadenskatalogManager;
        private KameraEinstellungenViewModel _kameraEinstellungenViewModel;

        private FreierTextViewModel _freierTextViewModel;
        private string _freierTextFeststellung;

        private NumTastaturViewModel _numTastaturViewModel;
        private IRecord _record;

        /// <summary>
        /// Written by HardwareManager_StationierungChanged and read by DoWorkVideoPos on its own
        /// task, so writing positions to disk never runs on the caller's thread.
        /// </summary>
        private Utilities.SignalingConcurrentQueue<VideoPosEintrag> _videoPosListe = new Utilities.SignalingConcurrentQueue<VideoPosEintrag>(0);
        /// <summary>
        /// True only while Dispose runs. The cancel handlers check it so that closing open child
        /// view models during Dispose does not resume a paused recording.
        /// </summary>
        private bool _isDisposing;

        /// <summary>
        /// Starts with the same brush the other buttons use when inactive. AktiviereSurfaceKamera
        /// switches it to Brush_Selected and DeaktiviereSurfaceKamera switches it back.
        /// </summary>
        private SolidColorBrush _fotoFarbe = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
        /// <summary>
        /// Ten segment brushes of the level bar, each either transparent or filled. Only
        /// ChangeHelligkeitColor sets them.
        /// </summary>
        private Brush _farbe10;
        private Brush _farbe20;
        private Brush _farbe30;
        private Brush _farbe40;
        private Brush _farbe50;
        private Brush _farbe60;
        private Brush _farbe70;
        private Brush _farbe80;
        private Brush _farbe90;
        private Brush _farbe100;

        public SolidColorBrush FotoFarbe
        {
            get { return _fotoFarbe; }
            set
            {
                if (_fotoFarbe != value)
                {
                    _fotoFarbe = value;
                    NotifyOfPropertyChange(() => FotoFarbe);
                }
            }
        }

        /// <summary>
        /// Farbe10 to Farbe100 are bound one by one to the bar segments. ChangeHelligkeitColor
        /// fills segment n*10 when the percentage is at least n*10, so 35 fills Farbe10, Farbe20
        /// and Farbe30 and leaves the rest transparent.
        /// </summary>
        public Brush Farbe10
        {
            get { return _farbe10; }
            set
            {
                if (_farbe10 != value)
                {
                    _farbe10 = value;
                    NotifyOfPropertyChange(() => Farbe10);
                }
            }
        }

        public Brush Farbe20
        {
            get { return _farbe20; }
            set
            {
                if (_farbe20 != value)
                {
                    _farbe20 = value;
                    NotifyOfPropertyChange(() => Farbe20);
                }
            }
        }

        public Brush Farbe30
        {
            get { return _farbe30; }
            set
            {
                if (_farbe30 != value)
                {
                    _farbe30 = value;
                    NotifyOfPropertyChange(() => Farbe30);
                }
            }
        }

        public Brush Farbe40
        {
            get { return _farbe40; }
            set
            {
                if (_farbe40 != value)
                {
                    _farbe40 = value;
                    NotifyOfPropertyChange(() => Farbe40);
                }
            }
        }

        public Brush Farbe50
        {
            get { return _farbe50; }
            set
            {
                if (_farbe50 != value)
                {
                    _farbe50 = value;
                    NotifyOfPropertyChange(() => Farbe50);
                }
            }
        }

        public Brush Farbe60
        {
            get { return _farbe60; }
            set
            {
                if (_farbe60 != value)
                {
                    _farbe60 = value;
                    NotifyOfPropertyChange(() => Farbe60);
                }
            }
        }

        public Brush Farbe70
        {
            get { return _farbe70; }
            set
            {
                if (_farbe70 != value)
                {
                    _farbe70 = value;
                    NotifyOfPropertyChange(() => Farbe70);
                }
            }
        }

        public Brush Farbe80
        {
            get { return _farbe80; }
            set
            {
                if (_farbe80 != value)
                {
                    _farbe80 = value;
                    NotifyOfPropertyChange(() => Farbe80);
                }
            }
        }

        public Brush Farbe90
        {
            get { return _farbe90; }
            set
            {
                if (_farbe90 != value)
                {
                    _farbe90 = value;
                    NotifyOfPropertyChange(() => Farbe90);
                }
            }
        }

        public Brush Farbe100
        {
            get { return _farbe100; }
            set
            {
                if (_farbe100 != value)
                {
                    _farbe100 = value;
                    NotifyOfPropertyChange(() => Farbe100);
                }
            }
        }

        public HardwareManager HardwareManager => _hardwareManager;


        private bool _listIsScrollable;
        private IPeripherie _peripherie;
        /// <summary>
        /// Local toggle state for Ortung. It is not read back from the camera, so it can differ
        /// from the device if another component changes the locator.
        /// </summary>
        private bool _ortungAn;
        private SolidColorBrush _ortungColor;
        private SolidColorBrush _blitzColor;
        private SolidColorBrush _entlastenColor;
        private SolidColorBrush _haltebetriebColor;
        private SolidColorBrush _schwenkbetriebColor;
        private bool _helligkeitVisible;
        /// <summary>
        /// Replaced on every ChangeHelligkeitColor call, with the previous timer stopped, so the
        /// bar hides about two seconds after the last change.
        /// </summary>
        private System.Timers.Timer _helligkeitTimer;

        #region Pushbuddy Control only EasyTab

        /// <summary>
        /// Index into _pushBuddySpeedList. The up and down buttons keep it between 0 and 10.
        /// </summary>
        private int _pushBuddySpeedListIndex;
        /// <summary>
        /// Eleven speed steps from 0 down to -150 in steps of -15. Index 4 yields -60, index 10
        /// yields -150.
        /// </summary>
        private List<double> _pushBuddySpeedList = new List<double> { 0d, -15d, -30d, -45d, -60d, -75d, -90d, -105d, -120d, -135d, -150d };
        private DigitalVorschubManager _digitalVorschubManager;

        /// <summary>
        /// Each change also shows the index on the level bar as index * 10 percent, so index 3
        /// fills three segments and index 10 fills all ten.
        /// </summary>
        public int PushBuddySpeedListIndex
        {
            get
            {
                return _pushBuddySpeedListIndex;
            }
            set
            {
                if (_pushBuddySpeedListIndex != value)
                {
                    _pushBuddySpeedListIndex = value;
                    ChangeHelligkeitColor(_pushBuddySpeedListIndex * 10);
                    NotifyOfPropertyChange(() => PushBuddySpeedListIndex);
                }
            }
        }

        /// <summary>
        /// Does no bounds check itself. It relies on buttonPushBuddySpeedUp and
        /// buttonPushBuddySpeedDown keeping the index inside the list.
        /// </summary>
        public double MaxPushbuddyGeschwindigkeit => _pushBuddySpeedList[PushBuddySpeedListIndex];

        public DigitalVorschubManager DigitalVorschubManager => _digitalVorschubManager;

        /// <summary>
        /// Reads through _digitalVorschubManager, which the constructor creates as its last step;
        /// reading this before construction has finished would dereference null.
        /// </summary>
        public IPushBuddyManager PushBuddyManager => _digitalVorschubManager.PushBuddyManager;

        #endregion

        private bool _richtungVisible;
        private bool _canShowDirection;
        private int _listViewHeight;
        private bool _isNachträglichEinschreiben;

        /// <summary>
        /// Mirrors the selected project's flag, copied in ProjektViewModel_SelectedProjektChanged.
        /// StarteRecord reads the project directly instead of this property.
        /// </summary>
        public bool IsNachträglichEinschreiben
        {
            get
            {
                return _isNachträglichEinschreiben;
            }
            set
            {
                if (_isNachträglichEinschreiben != value)
                {
                    _isNachträglichEinschreiben = value;
                    NotifyOfPropertyChange(() => IsNachträglichEinschreiben);
                }
            }
        }

        private bool _showPushbuddySpeedButtons;

        /// <summary>
        /// Has no logic of its own. The IsSurfaceKameraEnabled setter recomputes it on every
        /// change.
        /// </summary>
        public bool ShowPushbuddySpeedButtons
        {
            get { return _showPushbuddySpeedButtons; }
            set
            {
                if (value != _showPushbuddySpeedButtons)
                {
                    _showPushbuddySpeedButtons = value;
                    NotifyOfPropertyChange(() => ShowPushbuddySpeedButtons);
                }
            }
        }

        private bool _isSurfaceKameraEnabled;

        /// <summary>
        /// Whenever this changes, the feed speed buttons are recalculated: they show only on the
        /// EasyTab when the surface camera is off, a recording has been initialised and the
        /// PushBuddy is connected. Every other combination hides them.
        /// </summary>
        public bool IsSurfaceKameraEnabled
        {
            get
            {
                return _isSurfaceKameraEnabled;
            }
            set
            {
                if (value != _isSurfaceKameraEnabled)
                {
                    _isSurfaceKameraEnabled = value;
                    if (!_isSurfaceKameraEnabled && IsEasyTab &&
                        _videoRecordInitialized && PushBuddyManager.IsConnected)
                        ShowPushbuddySpeedButtons = true;
                    else
                        ShowPushbuddySpeedButtons = false;

                    NotifyOfPropertyChange(() => IsSurfaceKameraEnabled);
                }
            }
        }

        private bool _isAnyFeststellungVorhanden;

        /// <summary>
        /// Drives UI that depends on the list holding at least one entry. OnActivate, the delete
        /// confirmation and AddFeststellung(string) keep it current.
        /// </summary>
        public bool IsAnyFeststellungVorhanden
        {
            get
            {
                return _isAnyFeststellungVorhanden;
            }
            set
            {
                if (value != _isAnyFeststellungVorhanden)
                {
                    _isAnyFeststellungVorhanden = value;
                    NotifyOfPropertyChange(() => IsAnyFeststellungVorhanden);
                }
            }
        }

        /// <summary>
        /// Starts true. It is false while a power switch is pending: during the polling in
        /// _timerStromAn_Elapsed and for ten seconds after DeaktiviereKameras.
        /// </summary>
        private bool _isStromAnStromAusEnabled = true;

        public bool IsStromAnStromAusEnabled
        {
            get
            {
                return _isStromAnStromAusEnabled;
            }
            private set
            {
                if (value != _isStromAnStromAusEnabled)
                {
                    _isStromAnStromAusEnabled = value;
                    // On re-enable the "camera busy" message, if one was shown, is closed. The
                    // surface camera button is enabled only while no recording has been
                    // initialised; while power switching is blocked it is always disabled.
                    if (_isStromAnStromAusEnabled)
                    {
                        if (_kameraBeschäftigtViewModel != null)
                            _kameraBeschäftigtViewModel.TryClose();

                        if (_videoRecordInitialized)
                            IsSurfaceKameraEnabled = false;
                        else
                            IsSurfaceKameraEnabled = true;
                    }
                    else
                        IsSurfaceKameraEnabled = false;


                    NotifyOfPropertyChange(() => IsStromAnStromAusEnabled);
                }
            }
        }

        /// <summary>
        /// Used as an opacity of 0 or 1 for the left power button. The camera setters set it to 0
        /// when their camera becomes active; DeaktiviereKameras and the right K28HD path set it
        /// back to 1.
        /// </summary>
        private int _buttonStromAnAusOpacity = 1;

        public int ButtonStromAnAusOpacity
        {
            get { return _buttonStromAnAusOpacity; }
            private set
            {
                if (_buttonStromAnAusOpacity != value)
                {
                    _buttonStromAnAusOpacity = value;
                    NotifyOfPropertyChange(() => ButtonStromAnAusOpacity);
                }
            }
        }

        /// <summary>
        /// Same as ButtonStromAnAusOpacity for the right button. On EasyHd only IsK28HD hides it,
        /// because the other setters skip it when IsEasyHd is true.
        /// </summary>
        private int _buttonStromAnAusOpacityRechts = 1;

        public int ButtonStromAnAusOpacityRechts
        {
            get { return _buttonStromAnAusOpacityRechts; }
            private set
            {
                if (_buttonStromAnAusOpacityRechts != value)
                {
                    _buttonStromAnAusOpacityRechts = value;
                    NotifyOfPropertyChange(() => ButtonStromAnAusOpacityRechts);
                }
            }
        }

        /// <summary>
        /// Defaults to Right. The constructor moves it to Left on the EasyTab.
        /// </summary>
        private HorizontalAlignment _k28HDAusrichtung = HorizontalAlignment.Right;

        public HorizontalAlignment K28HDAusrichtung
        {
            get { return _k28HDAusrichtung; }
            set
            {
                _k28HDAusrichtung = value;
                NotifyOfPropertyChange(() => K28HDAusrichtung);
            }
        }

        /// <summary>
        /// Records which power button was pressed last: buttonStromAnAus sets Left, the non-EasyHd
        /// path of buttonStromAnAusRechts sets Right.
        /// </summary>
        private HorizontalAlignment _k50HDAusrichtung;

        public HorizontalAlignment K50HDAusrichtung
        {
            get { return _k50HDAusrichtung; }
            set
            {
                _k50HDAusrichtung = value;
                NotifyOfPropertyChange(() => K50HDAusrichtung);
            }
        }

        /// <summary>
        /// Device-kind flags forwarded unchanged from HardwareManager; many branches below switch
        /// on them.
        /// </summary>
        public bool IsCompactHd => _hardwareManager.IsCompactHd;
        public bool IsEasyHd => _hardwareManager.IsEasyHd;
        public bool IsEasyTab => _hardwareManager.IsEasyTab;

        public bool HelligkeitVisible
        {
            get { return _helligkeitVisible; }
            set
            {
                _helligkeitVisible = value;
                NotifyOfPropertyChange(() => HelligkeitVisible);
            }
        }

        public IPeripherie Peripherie
        {
            get { return _peripherie; }
            set
            {
                _peripherie = value;
                NotifyOfPropertyChange(() => Peripherie);
            }
        }

        public NumTastaturViewModel NumTastaturViewModel { get; set; }

        public FreierTextViewModel FreierTextViewModel
        {
            get { return _freierTextViewModel; }
            set
            {
                if (_freierTextViewModel != value)
                {
                    _freierTextViewModel = value;
                    NotifyOfPropertyChange(() => FreierTextViewModel);
                }
            }
        }

        public SolidColorBrush OrtungColor
        {
            get { return _ortungColor; }
            set
            {
                if (_ortungColor != value)
                {
                    _ortungColor = value;
                    NotifyOfPropertyChange(() => OrtungColor);
                }
            }
        }

        public SolidColorBrush BlitzColor
        {
            get { return _blitzColor; }
            set
            {
                if (_blitzColor != value)
                {
                    _blitzColor = value;
                    NotifyOfPropertyChange(() => BlitzColor);
                }
            }
        }

        public SolidColorBrush EntlastenColor
        {
            get { return _entlastenColor; }
            set
            {
                if (_entlastenColor != value)
                {
                    _entlastenColor = value;
                    NotifyOfPropertyChange(() => EntlastenColor);
                }
            }
        }

        public SolidColorBrush HaltebetriebColor
        {
            get { return _haltebetriebColor; }
            set
            {
                if (_haltebetriebColor != value)
                {
                    _haltebetriebColor = value;
                    NotifyOfPropertyChange(() => HaltebetriebColor);
                }
            }
        }

        public SolidColorBrush SchwenkbetriebColor
        {
            get { return _schwenkbetriebColor; }
            set
            {
                if (_schwenkbetriebColor != value)
                {
                    _schwenkbetriebColor = value;
                    NotifyOfPropertyChange(() => SchwenkbetriebColor);
                }
            }
        }

        /// <summary>
        /// A default collection view over UntersuchungViewModel.Feststellungen, sorted by
        /// ErstellungsDatum ascending. SetAktuelleKante creates it, so it stays null until an
        /// Untersuchung has been loaded.
        /// </summary>
        public ICollectionView Feststellungen { get; internal set; }

        public bool ListIsScrollable
        {
            get
            {
                return _listIsScrollable;
            }
            set
            {
                _listIsScrollable = value;
                NotifyOfPropertyChange(() => ListIsScrollable);
            }
        }

        public IRecord Record
        {
            get { return _record; }
            set
            {
                _record = value;
                NotifyOfPropertyChange(() => Record);
            }
        }

        /// <summary>
        /// Constant icon index; nothing in this class changes it.
        /// </summary>
        public int IconNr => 3;

        public int ListViewHeight
        {
            get { return _listViewHeight; }
            set
            {
                _listViewHeight = value;
                NotifyOfPropertyChange(() => ListViewHeight);
            }
        }

        /// <summary>
        /// Setting this also resizes the list: 380 when the direction panel is visible and 595 when
        /// it is hidden. The setter notifies even when the value is unchanged.
        /// </summary>
        public bool RichtungVisible
        {
            get
            {
                return _richtungVisible;
            }
            set
            {
                _richtungVisible = value;
                if (_richtungVisible)
                    ListViewHeight = 380;
                else
                    ListViewHeight = 595;

                NotifyOfPropertyChange(() => RichtungVisible);
            }
        }


        /// <summary>
        /// The getter has a side effect: every read recomputes RichtungVisible, which is true only
        /// when an Untersuchung is loaded and _canShowDirection allows it. buttonStromAnAusRechts
        /// raises a change for this property to force that recomputation.
        /// </summary>
        public UntersuchungViewModel UntersuchungViewModel
        {
            get
            {
                if (_untersuchungViewModel != null && _canShowDirection)
                    RichtungVisible = true;
                else
                    RichtungVisible = false;
                return _untersuchungViewModel;
            }
            set
            {
                if (_untersuchungViewModel != value)
                {
                    _untersuchungViewModel = value;
                    NotifyOfPropertyChange(() => UntersuchungViewModel);
                }
            }
        }

        #region VideoRelatedViewModels

        private LiveViewModel _liveViewModel;
        private KameraRenvenoHD _hdKamera;

        /// <summary>
        /// Created lazily on first read. The constructor reads it through ConductWith, so
        /// _liveViewModel is non-null before any of the many methods that use the field directly
        /// run.
        /// </summary>
        public Screen LiveViewModel
        {
            get
            {
                if (_liveViewModel == null)
                    _liveViewModel = new LiveViewModel(this);
                return _liveViewModel;
            }
        }

        public BogenViewModel BogenViewModel { get; internal set; }

        public RohranfangViewModel RohranfangViewModel { get; internal set; }

        public RohrendeViewModel RohrendeViewModel { get; internal set; }

        public InspektionAbbruchViewModel InspektionAbbruchViewModel { get; internal set; }

        public AbzweigViewModel AbzweigViewModel { get; internal set; }

        public LasermessungFeststellungViewModel LasermessungFeststellungViewModel { get; internal set; }

        public BerichtEditorViewModel BerichtEditorViewModel { get; internal set; }

        #endregion

        /// <summary>
        /// Fixed tab title; the setter ignores assignments.
        /// </summary>
        public override string DisplayName
        {
            get { return "Live"; }
            set { }
        }

        /// <summary>
        /// Recording is offered only when the Untersuchung is not finished, a camera flag is set
        /// and IsEnabled is true. IsEnabled and the camera handler raise the change for it.
        /// </summary>
        public bool IsRecordButtonEnabled
        {
            get
            {
                return (CanStarteUntersuchung && GetIsAnyKameraAktiv && IsEnabled);
            }
        }

        #region Ui Requirements
        /// <summary>
        /// False with no Untersuchung loaded or once UntersuchungFertig is set. Every Add... method
        /// also uses it as its gate and shows ShowUntersuchungAbgeschlossenMeldung when it is
        /// false.
        /// </summary>
        public bool CanStarteUntersuchung
        {
            get
            {
                if (UntersuchungViewModel == null)
                    return false;
                if (UntersuchungViewModel.UntersuchungFertig)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// K28HD has no light control; every other active camera allows it. CanLichtMinus follows
        /// the same rule.
        /// </summary>
        public bool CanLichtPlus
        {
            get
            {
                if (IsK28HD)
                    return false;
                if (!GetIsAnyKameraAktiv)
                    return false;
                return true;
            }
        }

        public bool CanLichtMinus
        {
            get
            {
                if (IsK28HD)
                    return false;
                if (!GetIsAnyKameraAktiv)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Same rule as the light buttons. HdKamera_FocusChanged also uses it to decide whether the
        /// focus value goes to the level bar.
        /// </summary>
        public bool CanFocusChange => !IsK28HD && GetIsAnyKameraAktiv;

        /// <summary>
        /// The button to start a measurement shows only for laser-capable cameras while IsEnabled
        /// is false. AddLasermessungVisible ignores IsEnabled.
        /// </summary>
        public bool LasermessungVisible
        {
            get
            {
                if (CanLasermessung && !IsEnabled)
                    return true;
                return false;
            }
        }

        public bool AddLasermessungVisible
        {
            get
            {
                if (CanLasermessung)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True for K61HD and K70HD only, so these two models are the only ones offering laser
        /// buttons.
        /// </summary>
        public bool CanLasermessung
        {
            get
            {
                if (IsK61HD)
                    return true;
                if (IsK70HD)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Only a CamFlexHD can use Entlasten. Every other combination returns false, whether or
        /// not another camera is active.
        /// </summary>
        public bool CanEntlasten
        {
            get
            {
                if (IsCamFlexHD)
                    return true;
                if (GetIsAnyKameraAktiv)
                    return false;
                return false;
            }
        }

        public bool CanStationierungÄndern
        {
            get
            {
                if (GetIsAnyKameraAktiv)
                    return true;
                return false;
            }
        }

        public bool CanZoomPlus
        {
            get
            {
                if (GetIsAnyKameraAktiv)
                    return true;
                return false;
            }
        }

        public bool CanZoomMinus
        {
            get
            {
                if (GetIsAnyKameraAktiv)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// A property despite its name. True when any of the six model flags is set; it reads only
        /// flags, not the bus, unlike the method IsAnyKameraAktiv().
        /// </summary>
        public bool GetIsAnyKameraAktiv
        {
            get
            {
                if (IsK28HD || IsK50HD || IsK61HD || IsCamFlexHD || IsK70HD || IsK35HD)
                    return true;
                return false;
            }
        }

        public bool AbzweigAnlegen
        {
            get
            {
                return _abzweigAnlegen;
            }
            set
            {
                if (_abzweigAnlegen != value)
                {
                    _abzweigAnlegen = value;
                    NotifyOfPropertyChange(() => AbzweigAnlegen);
                }
            }
        }

        public WinkelUhrVM WinkelUhrAbzweig
        {
            get { return _winkelUhrAbzweig; }
            set
            {
                if (_winkelUhrAbzweig != value)
                {
                    _winkelUhrAbzweig = value;
                    NotifyOfPropertyChange(() => WinkelUhrAbzweig);
                }
            }
        }

        public WinkelUhrVM WinkelUhrBogen
        {
            get { return _winkelUhrBogen; }
            set
            {
                if (_winkelUhrBogen != value)
                {
                    _winkelUhrBogen = value;
                    NotifyOfPropertyChange(() => WinkelUhrBogen);
                }
            }
        }

        public bool BogenAnlegen
        {
            get
            {
                return _bogenAnlegen;
            }
            set
            {
                if (_bogenAnlegen != value)
                {
                    _bogenAnlegen = value;
                    NotifyOfPropertyChange(() => BogenAnlegen);
                }
            }
        }

        public FeststellungInfoViewModel SelectedFeststellung
        {
            get
            {
                return _selectedFeststellung;
            }
            set
            {
                if (_selectedFeststellung != value)
                {
                    _selectedFeststellung = value;
                    NotifyOfPropertyChange(() => SelectedFeststellung);
                }
            }
        }

        /// <summary>
        /// Besides its own change, raises the changes for the three properties computed from it.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyOfPropertyChange(() => IsEnabled);
                    NotifyOfPropertyChange(() => IsRecordButtonEnabled);
                    NotifyOfPropertyChange(() => LasermessungVisible);
                    NotifyOfPropertyChange(() => AddLasermessungVisible);
                }
            }
        }

        public bool IsStartViewFertig
        {
            get
            {
                return _isStartViewFertig;
            }
            set
            {
                if (_isStartViewFertig != value)
                {
                    _isStartViewFertig = value;
                    NotifyOfPropertyChange(() => IsStartViewFertig);
                }
            }
        }

        public bool IsAddFeststellung
        {
            get
            {
                return _isAddFeststellung;
            }
            set
            {
                if (_isAddFeststellung != value)
                {
                    _isAddFeststellung = value;
                    NotifyOfPropertyChange(() => IsAddFeststellung);
                }
            }
        }

        /// <summary>
        /// Constant false; nothing in this class makes it true.
        /// </summary>
        public bool KannNeuesElementHinzufuegen => false;

        private bool _isMarkierungPressed;

        /// <summary>
        /// True while the mark menu is open. OpenMarkierungMenu sets it and starts a five-second
        /// timer that resets it; choosing an entry clears it at once.
        /// </summary>
        public bool IsMarkierungPressed
        {
            get { return _isMarkierungPressed; }
            set
            {
                if (_isMarkierungPressed != value)
                {
                    _isMarkierungPressed = value;
                    NotifyOfPropertyChange(() => IsMarkierungPressed);
                }
            }
        }

        /// <summary>
        /// Unlike the other model setters, this one has no reset path when set to its current
        /// value, and it raises every change notification even when nothing changed.
        /// </summary>
        public bool IsK28HD
        {
            get
            {
                return _isK28HD;
            }
            set
            {
                if (_isK28HD != value)
                {
                    _isK28HD = value;

                    // On the EasyTab the left button is hidden while K28HD is active; the right
                    // button is always hidden while K28HD is active.
                    if (IsEasyTab && _isK28HD)
                        ButtonStromAnAusOpacity = 0;
                    if (_isK28HD)
                    {
                        ButtonStromAnAusOpacityRechts = 0;
                    }
                    else
                    {
                        // Clearing K28HD allows the direction panel again; buttonStromAnAusRechts
                        // may turn it off for HD cameras.
                        _canShowDirection = true;
                    }
                }
                // Raised outside the change check, so each assignment refreshes every dependent
                // button state.
                NotifyOfPropertyChange(() => IsK28HD);
                NotifyOfPropertyChange(() => CanLichtPlus);
                NotifyOfPropertyChange(() => CanLichtMinus);

                NotifyOfPropertyChange(() => CanLasermessung);
                NotifyOfPropertyChange(() => LasermessungVisible);
                NotifyOfPropertyChange(() => AddLasermessungVisible);

                NotifyOfPropertyChange(() => CanEntlasten);

                NotifyOfPropertyChange(() => CanZoomPlus);
                NotifyOfPropertyChange(() => CanZoomMinus);

                NotifyOfPropertyChange(() => CanStationierungÄndern);

                NotifyOfPropertyChange(() => GetIsAnyKameraAktiv);
            }
        }

        public bool IsK61HDVerbunden
        {
            get { return _isK61HDVerbunden; }
            set
            {
                if (_isK61HDVerbunden != value)
                {
                    _isK61HDVerbunden = value;
                    NotifyOfPropertyChange(() => IsK61HDVerbunden);
                }
            }
        }

        public bool IsK70HDVerbunden
        {
            get { return _isK70HDVerbunden; }
            set
            {
                if (_isK70HDVerbunden != value)
                {
                    _isK70HDVerbunden = value;
                    NotifyOfPropertyChange(() => IsK70HDVerbunden);
                }
            }
        }

        public bool IsK28HDVerbunden
        {
            get { return _isK28HDVerbunden; }
            set
            {
                if (_isK28HDVerbunden != value)
                {
                    _isK28HDVerbunden = value;
                    NotifyOfPropertyChange(() => IsK28HDVerbunden);
                }
            }
        }

        public bool IsK50HDVerbunden
        {
            get { return _isK50HDVerbunden; }
            set
            {
                if (_isK50HDVerbunden != value)
                {
                    _isK50HDVerbunden = value;
                    NotifyOfPropertyChange(() => IsK50HDVerbunden);
                }
            }
        }

        public bool IsK35HDVerbunden
        {
            get { return _isK35HDVerbunden; }
            set
            {
                if (_isK35HDVerbunden != value)
                {
                    _isK35HDVerbunden = value;
                    NotifyOfPropertyChange(() => IsK35HDVerbunden);
                }
            }
        }

        public bool IsCamFlexHDVerbunden
        {
            get { return _isCamFlexHDVerbunden; }
            set
            {
                if (_isCamFlexHDVerbunden != value)
                {
                    _isCamFlexHDVerbunden = value;
                    NotifyOfPropertyChange(() => IsCamFlexHDVerbunden);
                }
            }
        }

        /// <summary>
        /// Pattern shared by IsK35HD, IsK70HD, IsK61HD and IsCamFlexHD: a real change sets the flag
        /// and, when switching on, hides the left button and, unless IsEasyHd, the right one.
        /// Assigning the current value is handled by the branch below.
        /// </summary>
        public bool IsK50HD
        {
            get
            {
                return _isK50HD;
            }
            set
            {
                if (_isK50HD != value)
                {
                    _isK50HD = value;
                    if (_isK50HD)
                    {
                        ButtonStromAnAusOpacity = 0;
                        if (!IsEasyHd)
                            ButtonStromAnAusOpacityRechts = 0;
                    }
                }
                else if (_isK50HD)
                {
                    // Reached only when true is assigned while the flag is already true. Then all
                    // six model flags are cleared directly on the fields, without their setters,
                    // and DeaktiviereKameras switches the hardware off.
                    if (value)
                    {
                        _isK35HD = false;
                        _isK50HD = false;
                        _isK28HD = false;
                        _isK61HD = false;
                        _isK70HD = false;
                        _isCamFlexHD = false;


                        DeaktiviereKameras();
                    }
                }

                // The notifications run on every assignment, so after the direct field resets
                // above the bindings still read the cleared flags.
                NotifyOfPropertyChange(() => IsK50HD);
                NotifyOfPropertyChange(() => CanLichtPlus);
                NotifyOfPropertyChange(() => CanLichtMinus);

                NotifyOfPropertyChange(() => CanLasermessung);
                NotifyOfPropertyChange(() => LasermessungVisible);
                NotifyOfPropertyChange(() => AddLasermessungVisible);

                NotifyOfPropertyChange(() => CanEntlasten);

                NotifyOfPropertyChange(() => CanZoomPlus);
                NotifyOfPropertyChange(() => CanZoomMinus);

                NotifyOfPropertyChange(() => CanStationierungÄndern);

                NotifyOfPropertyChange(() => GetIsAnyKameraAktiv);
            }
        }

        /// <summary>
        /// Same behaviour as IsK50HD, including the reset of all model flags when true is assigned
        /// again.
        /// </summary>
        public bool IsK35HD
        {
            get
            {
                return _isK35HD;
            }
            set
            {
                if (_isK35HD != value)
                {
                    _isK35HD = value;
                    if (_isK35HD)
                    {
                        ButtonStromAnAusOpacity = 0;
                        if (!IsEasyHd)
                            ButtonStromAnAusOpacityRechts = 0;
                    }
                }
                else if (_isK35HD)
                {
                    if (value)
                    {
                        _isK35HD = false;
                        _isK50HD = false;
                        _isK28HD = false;
                        _isK61HD = false;
                        _isK70HD = false;
                        _isCamFlexHD = false;


                        DeaktiviereKameras();
                    }
                }

                NotifyOfPropertyChange(() => IsK35HD);
                NotifyOfPropertyChange(() => CanLichtPlus);
                NotifyOfPropertyChange(() => CanLichtMinus);

                NotifyOfPropertyChange(() => CanLasermessung);
                NotifyOfPropertyChange(() => LasermessungVisible);
                NotifyOfPropertyChange(() => AddLasermessungVisible);

                NotifyOfPropertyChange(() => CanEntlasten);

                NotifyOfPropertyChange(() => CanZoomPlus);
                NotifyOfPropertyChange(() => CanZoomMinus);

                NotifyOfPropertyChange(() => CanStationierungÄndern);

                NotifyOfPropertyChange(() => GetIsAnyKameraAktiv);
            }
        }

        private void _hardwareManager_ResetAutoPause()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (NoArgDelegate)(() =>
            {
                if (UntersuchungViewModel?.Mode == UntersuchungMode.AutoPause)
                    RecordPauseToggle();
                _videoRecord?.ResetAutoPause();
            }));
        }

        /// <summary>
        /// True for the two models that have a swivel head. The K70HD and K61HD setters raise its
        /// change.
        /// </summary>
        public bool IsSchwenkkopfHD
        {
            get
            {
                return (IsK70HD || IsK61HD);
            }
        }

        /// <summary>
        /// Same behaviour as IsK50HD; it also raises IsSchwenkkopfHD because that value depends on
        /// this flag.
        /// </summary>
        public bool IsK70HD
        {
            get
            {
                return _isK70HD;
            }
            set
            {
                if (_isK70HD != value)
                {
                    _isK70HD = value;
                    if (_isK70HD)
                    {
                        ButtonStromAnAusOpacity = 0;
                        if (!IsEasyHd)
                            ButtonStromAnAusOpacityRechts = 0;
                    }
                }
                else if (_isK70HD)
                {
                    if (value)
                    {
                        _isK35HD = false;
                        _isK50HD = false;
                        _isK28HD = false;
                        _isK61HD = false;
                        _isK70HD = false;
                        _isCamFlexHD = false;


                        DeaktiviereKameras();
                    }
                }

                NotifyOfPropertyChange(() => IsK70HD);
                NotifyOfPropertyChange(() => IsSchwenkkopfHD);
                NotifyOfPropertyChange(() => CanLichtPlus);
                NotifyOfPropertyChange(() => CanLichtMinus);

                NotifyOfPropertyChange(() => CanLasermessung);
                NotifyOfPropertyChange(() => LasermessungVisible);
                NotifyOfPropertyChange(() => AddLasermessungVisible);

                NotifyOfPropertyChange(() => CanEntlasten);

                NotifyOfPropertyChange(() => CanZoomPlus);
                NotifyOfPropertyChange(() => CanZoomMinus);

                NotifyOfPropertyChange(() => CanStationierungÄndern);

                NotifyOfPropertyChange(() => GetIsAnyKameraAktiv);
            }
        }

        /// <summary>
        /// Same behaviour as IsK70HD, including the IsSchwenkkopfHD notification.
        /// </summary>
        public bool IsK61HD
        {
            get
            {
                return _isK61HD;
            }
            set
            {
                if (_isK61HD != value)
                {
                    _isK61HD = value;
                    if (_isK61HD)
                    {
                        ButtonStromAnAusOpacity = 0;
                        if (!IsEasyHd)
                            ButtonStromAnAusOpacityRechts = 0;
                    }
                }
                else if (_isK61HD)
                {
                    if (value)
                    {
                        _isK35HD = false;
                        _isK50HD = false;
                        _isK28HD = false;
                        _isK61HD = false;
                        _isK70HD = false;
                        _isCamFlexHD = false;


                        DeaktiviereKameras();
                    }
                }

                NotifyOfPropertyChange(() => IsK61HD);
                NotifyOfPropertyChange(() => IsSchwenkkopfHD);
                NotifyOfPropertyChange(() => CanLichtPlus);
                NotifyOfPropertyChange(() => CanLichtMinus);

                NotifyOfPropertyChange(() => CanLasermessung);
                NotifyOfPropertyChange(() => LasermessungVisible);
                NotifyOfPropertyChange(() => AddLasermessungVisible);

                NotifyOfPropertyChange(() => CanEntlasten);

                NotifyOfPropertyChange(() => CanZoomPlus);
                NotifyOfPropertyChange(() => CanZoomMinus);

                NotifyOfPropertyChange(() => CanStationierungÄndern);

                NotifyOfPropertyChange(() => GetIsAnyKameraAktiv);
            }
        }

        /// <summary>
        /// Same pattern as IsK50HD, with one extra step: on switching on, the mode button colours
        /// are refreshed from the camera's current Entlasten, Halte or Schwenk state.
        /// </summary>
        public bool IsCamFlexHD
        {
            get
            {
                return _isCamFlexHD;
            }
            set
            {
                if (_isCamFlexHD != value)
                {
                    _isCamFlexHD = value;
                    if (_isCamFlexHD)
                    {
                        AktualisiereCamflexView();
                        ButtonStromAnAusOpacity = 0;
                        if (!IsEasyHd)
                            ButtonStromAnAusOpacityRechts = 0;
                    }
                }
                else if (_isCamFlexHD)
                {
                    if (value)
                    {
                        _isK35HD = false;
                        _isK50HD = false;
                        _isK28HD = false;
                        _isK61HD = false;
                        _isK70HD = false;
                        _isCamFlexHD = false;


                        DeaktiviereKameras();
                    }
                }

                NotifyOfPropertyChange(() => IsCamFlexHD);
                NotifyOfPropertyChange(() => CanLichtPlus);
                NotifyOfPropertyChange(() => CanLichtMinus);

                NotifyOfPropertyChange(() => CanLasermessung);
                NotifyOfPropertyChange(() => LasermessungVisible);
                NotifyOfPropertyChange(() => AddLasermessungVisible);

                NotifyOfPropertyChange(() => CanEntlasten);

                NotifyOfPropertyChange(() => CanZoomPlus);
                NotifyOfPropertyChange(() => CanZoomMinus);

                NotifyOfPropertyChange(() => CanStationierungÄndern);

                NotifyOfPropertyChange(() => GetIsAnyKameraAktiv);
            }
        }

        public SchadenskatalogViewModel SchadenskatalogViewModel
        {
            get
            {
                return _schadensKatalogViewModel;
            }
            set
            {
                _schadensKatalogViewModel = value;
                NotifyOfPropertyChange(() => SchadenskatalogViewModel);
            }
        }

        public KameraEinstellungenViewModel KameraEinstellungenViewModel
        {
            get
            {
                return _kameraEinstellungenViewModel;
            }
            set
            {
                _kameraEinstellungenViewModel = value;
                NotifyOfPropertyChange(() => KameraEinstellungenViewModel);
            }
        }

        /// <summary>
        /// Raised with true when KameraEinstellungen opens the settings view and with false when
        /// its window closes, so the owner can show or hide it.
        /// </summary>
        public event Action<bool> EinstellungenOpen;

        public TextTastaturViewModel TextTastaturViewModel { get; private set; }

        /// <summary>
        /// Guard that allows at most one child entry workflow at a time. The Add... methods set it
        /// after creating a child, and each Dispose... helper clears it.
        /// </summary>
        public bool IsFunctionChosen { get; set; }

        /// <summary>
        /// Created in the constructor with the EasyTab flag and activated together with this
        /// screen.
        /// </summary>
        public Kamera3DPfeilViewModel PfeilViewModel { get; }

        #endregion


        /// <summary>
        /// The order matters: brushes and flags first, then hardware subscriptions, then the
        /// recorder and its registration, then ConductWith, which creates LiveViewModel. The
        /// DigitalVorschubManager is created last.
        /// </summary>
        public UntersuchungLiveViewModel(UntersuchungManager untersuchungManager, HardwareManager hardwareManager, SchadenskatalogManager schadenskatalogManager, MainViewModel mainViewModel)
        {
            // Start colours: Ortung, Entlasten and Schwenkbetrieb show the inactive brush, Blitz
            // and Haltebetrieb the selected one.
            _ortungColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
            _blitzColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            _entlastenColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
            _haltebetriebColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            _schwenkbetriebColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];

            // Direction panel allowed and list height 380 until a camera decision changes them.
            _canShowDirection = true;
            _listViewHeight = 380;

            _untersuchungManager = untersuchungManager;

            _hardwareManager = hardwareManager;

            _mainViewModel = mainViewModel;
            // Keeps IsNachträglichEinschreiben in step with the project chosen in
            // ProjektViewModel.
            _mainViewModel.ProjektViewModel.SelectedProjektChanged += ProjektViewModel_SelectedProjektChanged;

            PfeilViewModel = new Kamera3DPfeilViewModel(hardwareManager.IsEasyTab);

            // Subscribes to KameraChanged, which sets all the camera flags.
            RegisterEvents();

            _fließrichtungAuswahlViewModel = new FließrichtungAuswahlViewModel();

            _videoRecord = new VideoRecord();
            Global.State.LiveVideoProviderManager.Record = _videoRecord;
            Record = _videoRecord; // DigitalVorschubManager liest Record.IsRecording
            // The three hardware events: position changes feed the position file and wake up
            // auto-pause, ResetAutoPause resumes an auto-paused recording, and KamerasAktivChanged
            // resets the live view flags.
            hardwareManager.StationierungChanged += HardwareManager_StationierungChanged;
            hardwareManager.ResetAutoPause += HardwareManager_ResetAutoPause;
            hardwareManager.KamerasAktivChanged += HardwareManager_KamerasAktivChanged;

            // Reading LiveViewModel here creates _liveViewModel, so the handlers that use the
            // field never see null after construction.
            LiveViewModel.ConductWith(this);

            // On the EasyTab the power-on wait is capped at 15 ticks from the start instead of 20,
            // and the K28HD button moves to the left.
            if (IsEasyTab)
            {
                _maxTimerCount = 15;
                K28HDAusrichtung = HorizontalAlignment.Left;
            }

            // About one second after construction the camera power button is pressed
            // automatically, on a thread-pool thread, so a connected camera is switched on without
            // user input.
            Task.Delay(1000)
                .ContinueWith(_ => buttonStromAnAus());

            _schadenskatalogManager = schadenskatalogManager;

            PfeilViewModel.ActivateWith(this);

            // Only the EasyTab reacts to the live picture disappearing, through
            // KeineKameraAngeschlossen.
            if (IsEasyTab)
                Global.State.LiveVideoProviderManager.PropertyChanged += LiveVideoProviderManager_PropertyChanged;

            // Starts the endless position writer. It runs for the rest of the process; nothing
            // here stops it.
            Task.Run(DoWorkVideoPos);

            var peripherieBus = Global.PeripherieManagement.GetPeripherieInstance();
            _digitalVorschubManager = new DigitalVorschubManager(this, peripherieBus);
        }

        /// <summary>
        /// When the hardware reports the cameras off, the live view is marked as neither
        /// initialised nor with a chosen camera. A non-empty message from the hardware is shown
        /// either way.
        /// </summary>
        private void HardwareManager_KamerasAktivChanged(bool kameraAktiv, string meldung)
        {
            if (!kameraAktiv)
            {
                _liveViewModel.Initialized = false;
                _liveViewModel.CameraChosen = false;
            }
            if (!string.IsNullOrEmpty(meldung))
                Global.Overlay.ShowGlobalOverlay(new MeldungViewModel { MeldungTyp = MELDUNG_TYP.INFO, Message = meldung, ShowWindow = true });
        }

        /// <summary>
        /// Ignores the event when no project is selected, so the flag keeps its previous value.
        /// </summary>
        private void ProjektViewModel_SelectedProjektChanged(string arg1, bool? arg2)
        {
            if (_mainViewModel.ProjektViewModel.SelectedProject != null)
                IsNachträglichEinschreiben = _mainViewModel.ProjektViewModel.SelectedProject.IsNachträglichEinschreiben;
        }

        /// <summary>
        /// Toggles the surface camera. Switching it on first turns off any pipe camera, because
        /// only one picture source is used at a time.
        /// </summary>
        public void buttonSurfacekameraEasyTab()
        {
            if (Global.State.LiveVideoProviderManager.IsSurfaceCamera)
            {
                DeaktiviereSurfaceKamera();
            }
            else
            {
                if (GetIsAnyKameraAktiv)
                    DeaktiviereKameras();

                AktiviereSurfaceKamera();

                // The surface camera still starts without a loaded Untersuchung, but the user is
                // told, because photos need one.
                if (UntersuchungViewModel == null)
                    Global.Overlay.ShowGlobalOverlay(new MeldungViewModel { MeldungTyp = MELDUNG_TYP.INFO, Message = pelriRel.App.GetResourceString("s2687"), ShowWindow = true });
            }
        }

        /// <summary>
        /// Kamerastrom-Knopf des EasyTab (neben dem Knopf der Oberflächenkamera); ohne Akkuprüfung,
        /// schaltet eine aktive Oberflächenkamera ab, wie buttonStromAnAus für das EasyTab.
        /// </summary>
        public void buttonStromAnAusEasyTab()
        {
            buttonStromAnAus();
        }

        /// <summary>
        /// Stops at the last list index (10), so repeated presses cannot step past -150.
        /// </summary>
        public void buttonPushBuddySpeedUp(RadioButton btn, MouseButtonEventArgs mbea)
        {
            if (PushBuddySpeedListIndex < _pushBuddySpeedList.Count - 1)
            {
                PushBuddySpeedListIndex += 1;
            }
        }

        /// <summary>
        /// Stops at index 0, the speed 0 entry.
        /// </summary>
        public void buttonPushBuddySpeedDown(RadioButton btn, MouseButtonEventArgs mbea)
        {

            if (PushBuddySpeedListIndex > 0)
            {
                PushBuddySpeedListIndex -= 1;
            }
        }

        /// <summary>
        /// Ticks counted since the current power-on attempt began. buttonStromAnAus and
        /// buttonStromAnAusRechts reset it, and _timerStromAn_Elapsed increments it once per
        /// second.
        /// </summary>
        private int _timerCount;
        /// <summary>
        /// Maximum number of one-second ticks to wait for a picture. It starts at 20 (15 on the
        /// EasyTab) and is set to 15 after any attempt ends.
        /// </summary>
        private int _maxTimerCount = 20;

        /// <summary>
        /// Runs on the dispatcher. An auto-paused recording is resumed through RecordPauseToggle,
        /// and the recorder's idle count is reset in every case.
        /// </summary>
        private void HardwareManager_ResetAutoPause()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (NoArgDelegate)(() =>
            {
                if (UntersuchungViewModel?.Mode == UntersuchungMode.AutoPause)
                    RecordPauseToggle();

                _videoRecord?.ResetAutoPause();
            }));
        }

        /// <summary>
        /// Endless consumer of _videoPosListe. It blocks until items arrive, then keeps draining
        /// until a take returns nothing, and goes back to blocking.
        /// </summary>
        private void DoWorkVideoPos()
        {
            while (true)
            {
                // Blocks this background task until at least one entry is queued.
                var eintraege = _videoPosListe.WaitForNextItems();
                do
                {
                    // Grouping by file means one append per file per batch, even if the inspection
                    // changed while entries were queued.
                    foreach (var gruppe in eintraege.GroupBy(vpe => vpe.DateiPfad))
                    {
                        var gruppenEintraege = gruppe.ToArray();
                        var inhalt = new StringBuilder();
                        string dateiPfad = "";
                        foreach (var eintrag in gruppenEintraege)
                        {
                            dateiPfad = eintrag.DateiPfad;
                            // One line per entry, "frame;position", with the position in German
                            // format: frame 1234 at 12.5 becomes "1234;12,5".
                            inhalt.AppendLine(eintrag.FrameNr + ";" + eintrag.Stationierung.ToString(new CultureInfo("de-DE")));
                        }

                        // Entries without a path produce no write.
                        if (!string.IsNullOrEmpty(dateiPfad))
                            File.AppendAllText(dateiPfad, inhalt.ToString());
                    }
                    // Non-blocking take of anything queued in the meantime; an empty result ends
                    // the inner loop.
                    eintraege = _videoPosListe.GetNextItems();
                } while (eintraege.Length != 0);
            }
        }

        /// <summary>
        /// Shared by both power buttons and by the retry paths in AddRohrAnfang and
        /// RecordPauseToggle. Those add extra Elapsed handlers that run after _timerStromAn_Elapsed
        /// and remove themselves.
        /// </summary>
        private System.Timers.Timer _timerStromAn;
        /// <summary>
        /// Restarted on each K28HD camera event and stopped after one second. While it runs,
        /// repeated K28HD events do not mark the camera connected again.
        /// </summary>
        private System.Timers.Timer _timerK28HDDeaktiviert;
        private MeldungViewModel _meldungViewModel;
        /// <summary>
        /// Kept and reused so that re-enabling the power button can close the same message
        /// instance.
        /// </summary>
        private MeldungViewModel _kameraBeschäftigtViewModel;
        /// <summary>
        /// One-shot five-second timer that closes the mark menu; OpenMarkierungMenu replaces it on
        /// each press.
        /// </summary>
        private System.Timers.Timer _markierungTimer;

        /// <summary>
        /// Left power button. Depending on state it refuses (low battery), switches a K28HD setup
        /// to K50HD, switches the active camera off, or switches the camera on and starts polling
        /// once per second for a live picture.
        /// </summary>
        public void buttonStromAnAus()
        {
            K50HDAusrichtung = HorizontalAlignment.Left;

            // Refuses to switch on when the battery reports Spannung below 17501, except on the
            // EasyTab or when a camera is already active, so a switch-off is never blocked. With
            // no battery on the bus the comparison is false and the check passes.
            if (HardwareManager.PeripherieBus.AkkuRenveno?.Spannung < 17501 && !IsEasyTab && !GetIsAnyKameraAktiv)
            {
                if (Global.Overlay.ViewModel != null)
                    Global.Overlay.ShowGlobalOverlay(new MeldungViewModel
                    {
                        ShowWindow = true,
                        Message = pelriRel.App.GetResourceString("s2489") + Environment.NewLine +
                                    pelriRel.App.GetResourceString("s2490"),
                        MeldungTyp = MELDUNG_TYP.WARNUNG
                    });
                return;
            }

            // On EasyHd, when the bus holds a K28HD, this button selects the K50HD and frees the
            // right button.
            if (HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK28HD && IsEasyHd)
            {
                _hardwareManager.AktiviereK50HD();
                IsK28HDVerbunden = false;
                ButtonStromAnAusOpacityRechts = 1;
                _liveViewModel.CameraChosen = true;
            }

            else if (Global.State.LiveVideoProviderManager.AnyLiveBild && !Global.State.LiveVideoProviderManager.IsSurfaceCamera)
            {
                // A non-surface live picture exists, so the press means switch off.
                DeaktiviereKameras();
                _liveViewModel.CameraChosen = false;
            }
            else
            {
                // Coming from the surface camera: the ignore flag suppresses the AnyLiveBild=false
                // change that switching it off raises, so KeineKameraAngeschlossen does not cancel
                // the switch-on in progress.
                if (Global.State.LiveVideoProviderManager != null &&
                    _liveViewModel.Initialized &&
                    Global.State.LiveVideoProviderManager.IsSurfaceCamera)
                {
                    _ignoreNextAnyLiveBildFalse = true;
                    _liveViewModel.CameraChosen = true;
                    _liveViewModel.Initialized = false;
                    DeaktiviereSurfaceKamera();
                    // Short pause for the surface camera to stop. The ignore flag is then set
                    // again because the change may have consumed the first one.
                    Thread.Sleep(100);
                    _ignoreNextAnyLiveBildFalse = true;
                    _liveViewModel.Initialized = false;
                }

                // Blocks the power buttons and starts the polling. _timerStromAn_Elapsed
                // re-enables them when a picture arrives or the wait runs out.
                _liveViewModel.Initialized = false;
                IsStromAnStromAusEnabled = false;
                // Created once and reused; it is never disposed here.
                if (_timerStromAn == null)
                {
                    _timerStromAn = new System.Timers.Timer(1000);
                    _timerStromAn.Elapsed += _timerStromAn_Elapsed;
                }
                _timerCount = 0;
                _timerStromAn.Start();
                _liveViewModel.CameraChosen = true;
                // The hardware request comes after the timer starts, so the first check happens
                // one second later at the earliest.
                _hardwareManager.AktiviereKamera();
            }
        }

        /// <summary>
        /// One-shot flag consumed by the next AnyLiveBild change, whether true or false.
        /// </summary>
        private bool _ignoreNextAnyLiveBildFalse;


        /// <summary>
        /// Subscribed only on the EasyTab. Losing the live picture switches the cameras off and
        /// resets the power button, unless buttonStromAnAus asked to ignore this one change.
        /// </summary>
        private void LiveVideoProviderManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Global.State.LiveVideoProviderManager.AnyLiveBild))
            {
                var lvm = sender as LiveVideoProviderManager.LiveVideoProviderManager;
                // The flag is cleared on the first AnyLiveBild change, even a true one.
                if (_ignoreNextAnyLiveBildFalse)
                {
                    _ignoreNextAnyLiveBildFalse = false;
                    return;
                }
                if (lvm?.AnyLiveBild == false)
                {
                    KeineKameraAngeschlossen();
                }
            }
        }

        /// <summary>
        /// Unlike GetIsAnyKameraAktiv, also requires a camera object on the bus and shows a message
        /// when either check fails. The Add... methods use it as their gate.
        /// </summary>
        public bool IsAnyKameraAktiv()
        {
            var kameraVorhanden = false;
            if (_mainViewModel.HardwareManager?.PeripherieBus?.KameraRenveno != null)
                kameraVorhanden = true;

            if (!GetIsAnyKameraAktiv || !kameraVorhanden)
            {
                // The message carries both states, e.g. "...False True" for no active flag but a
                // camera on the bus.
                ShowKameraMeldung();
                return false;
            }
            return GetIsAnyKameraAktiv;
        }

        private void RegisterEvents()
        {
            _hardwareManager.KameraChanged += _hardwareManager_KameraChanged;
        }

        /// <summary>
        /// Right power button. On EasyHd it toggles the K28HD; otherwise it works like the left
        /// button, apart from the alignment.
        /// </summary>
        public void buttonStromAnAusRechts()
        {
            if (IsEasyHd)
            {
                // Same battery rule as buttonStromAnAus. The K28HD flag is also cleared directly,
                // without notification.
                if (HardwareManager.PeripherieBus.AkkuRenveno?.Spannung < 17501 && !IsEasyTab && !GetIsAnyKameraAktiv)
                {
                    Global.Overlay.ShowGlobalOverlay(new MeldungViewModel
                    {
                        ShowWindow = true,
                        Message = pelriRel.App.GetResourceString("s2489") + Environment.NewLine +
                                    pelriRel.App.GetResourceString("s2490"),
                        MeldungTyp = MELDUNG_TYP.WARNUNG
                    });
                    _isK28HD = false;
                    return;
                }
                {
                    // Pressing while K28HD is active switches it off.
                    if (IsK28HD)
                    {
                        DeaktiviereKameras();
                        _liveViewModel.CameraChosen = false;
                    }
                    else
                    {
                        // Switching to K28HD clears every other connected flag and shows the left
                        // button again.
                        _hardwareManager.AktiviereK28HD();
                        IsK35HDVerbunden = false;
                        IsK50HDVerbunden = false;
                        IsK61HDVerbunden = false;
                        IsK70HDVerbunden = false;
                        IsCamFlexHDVerbunden = false;
                        ButtonStromAnAusOpacity = 1;
                        // With an HD camera on the bus, the direction panel is allowed only if a
                        // board reports SoftwareID 32 with SoftwareRevision of at least 1920; no
                        // board list keeps it off.
                        if (HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoHD)
                        {
                            _canShowDirection = false;

                            if (HardwareManager.PeripherieBus.PlatinenSoftwareNummernHaspel != null)
                            {
                                foreach (var platinenSoftwareNummer in HardwareManager.PeripherieBus.PlatinenSoftwareNummernHaspel)
                                {
                                    if (platinenSoftwareNummer.SoftwareID == 32 && platinenSoftwareNummer.SoftwareRevision >= 1920)
                                        _canShowDirection = true;
                                }
                            }

                            // Raising this change makes the UntersuchungViewModel getter run
                            // again, which recomputes RichtungVisible from the new
                            // _canShowDirection.
                            this.NotifyOfPropertyChange(() => UntersuchungViewModel);
                        }

                        _liveViewModel.CameraChosen = true;
                    }
                }
                return;
            }

            // Non-EasyHd path: same flow as the switch-on and switch-off branches of
            // buttonStromAnAus, without the battery check, the K28HD redirect and the ignore flag.
            K50HDAusrichtung = HorizontalAlignment.Right;
            if (Global.State.LiveVideoProviderManager.AnyLiveBild && !Global.State.LiveVideoProviderManager.IsSurfaceCamera)
            {
                DeaktiviereKameras();
                _liveViewModel.CameraChosen = false;
            }
            else
            {
                if (Global.State.LiveVideoProviderManager != null &&
                    Global.State.LiveVideoProviderManager.IsSurfaceCamera)
                    DeaktiviereSurfaceKamera();

                _liveViewModel.Initialized = false;
                IsStromAnStromAusEnabled = false;
                if (_timerStromAn == null)
                {
                    _timerStromAn = new System.Timers.Timer(1000);
                    _timerStromAn.Elapsed += _timerStromAn_Elapsed;
                }
                _timerCount = 0;
                _timerStromAn.Start();
                _liveViewModel.CameraChosen = true;
                _hardwareManager.AktiviereKamera();
            }
        }

        /// <summary>
        /// Each press restarts the five-second window: the old timer is stopped, unsubscribed and
        /// disposed before a new one-shot timer starts.
        /// </summary>
        public void OpenMarkierungMenu()
        {
            IsMarkierungPressed = true;
            if (_markierungTimer != null)
            {
                _markierungTimer.Stop();
                _markierungTimer.Close();
                _markierungTimer.Elapsed -= MarkierungTimer_Elapsed;
                _markierungTimer.Dispose();
                _markierungTimer = null;
            }
            _markierungTimer = new System.Timers.Timer(5000);
            _markierungTimer.AutoReset = false;
            _markierungTimer.Elapsed += MarkierungTimer_Elapsed;
            _markierungTimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread. It closes the menu only if it is still open and detaches itself;
        /// OpenMarkierungMenu disposes the timer.
        /// </summary>
        private void MarkierungTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsMarkierungPressed)
                IsMarkierungPressed = false;

            _markierungTimer.Elapsed -= MarkierungTimer_Elapsed;
        }

        /// <summary>
        /// Adds a MARKIERUNG entry directly, without a child view model, at the current frame and
        /// Stationierung, with empty text.
        /// </summary>
        public void AddMarkierung()
        {
            IsMarkierungPressed = false;
            if (IsAnyKameraAktiv() && !IsFunctionChosen)
            {
                // Needs an unfinished Untersuchung and FreeHarddiskSpace of at least 1000. With no
                // MainViewModel the lifted comparison is false and the else branch runs.
                if (CanStarteUntersuchung && _mainViewModel?.FreeHarddiskSpace >= 1000)
                {
                    var feststellungInfo = new FeststellungInfo
                    {
                        FeststellungTyp = FESTSTELLUNG_TYP.MARKIERUNG,
                        FrameNr = _videoRecord.GetFrameNr(),
                        FeststellungText = "",
                        Stationierung = _hardwareManager.GetStationierung(),
                        ErstellungsDatum = DateTime.Now
                    };

                    var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
                    UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
                    UntersuchungViewModel.SetHasChanges();
                    SelectedFeststellung = feststellungInfoViewModel;
                    // The returned task is not awaited, so the next steps run while saving is
                    // still in progress.
                    Save();

                    AddFeststellung(feststellungInfo.FeststellungText);
                }

                else
                {
                    // Tells the user why nothing was added: low disk space, with the used
                    // percentage, or a finished Untersuchung.
                    if (CanStarteUntersuchung)
                        Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR,
                            pelriRel.App.GetResourceString("s1756", _mainViewModel.OccupiedHarddiskSpacePercentage));
                    else
                        ShowUntersuchungAbgeschlossenMeldung();
                }
            }
        }

        /// <summary>
        /// Highest Stationierung seen since SetAktuelleKante. The check for a forgotten ENDE
        /// compares against it.
        /// </summary>
        private decimal _groessteStationierung = new decimal();
        private decimal _letzteVideoPosStationierung = new decimal();
        /// <summary>
        /// Makes the forgotten-ENDE prompt appear at most once per loaded Untersuchung.
        /// </summary>
        private bool _rohrendeMeldungGezeigt;
        private MeldungViewModel _rohrendeVergessenVM;

        /// <summary>
        /// Polling tick of a power-on attempt. The timer is stopped first and restarted only while
        /// waiting continues, so ticks never overlap.
        /// </summary>
        private void _timerStromAn_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timerStromAn.Stop();
            _timerCount++;
            // A picture arrived: the attempt succeeds, unless the bus reports a digital/analog
            // converter, in which case the cameras are switched off again and a message is shown.
            // Either way the buttons are re-enabled.
            if (Global.State.LiveVideoProviderManager.AnyLiveBild)
            {
                if (_hardwareManager?.PeripherieBus?.IsDigitalAnalogWandler == true)
                {
                    _hardwareManager.DeaktviereKameras();
                    var m = new MeldungViewModel() { MeldungTyp = MELDUNG_TYP.INFO };
                    m.DisplayName = "Digital/Analog Adapter nicht unterstützt";
                    m.Message = pelriRel.App.GetResourceString("s2682");
                    m.ShowWindow = true;
                    Global.Overlay.ShowGlobalOverlay(m);
                }

                IsStromAnStromAusEnabled = true;
                _liveViewModel.CameraChosen = true;
                // Later attempts wait at most 15 ticks.
                _maxTimerCount = 15;
                return;
            }
            // After _maxTimerCount ticks without a picture, e.g. 20 seconds on the first attempt,
            // the user is told and the cameras are switched off.
            if (_timerCount >= _maxTimerCount)
            {
                var m = new MeldungViewModel() { MeldungTyp = MELDUNG_TYP.INFO };
                m.DisplayName = "Kamera anmelden";
                m.Message = pelriRel.App.GetResourceString("s2626");
                m.ShowWindow = true;

                // Marked initialised so the live view leaves its waiting state before the message
                // appears.
                _liveViewModel.Initialized = true;
                Global.Overlay.ShowGlobalOverlay(m);
                KeineKameraAngeschlossen();
                _maxTimerCount = 15;
            }

            else
                _timerStromAn.Start();
        }

        /// <summary>
        /// Resets the state after a failed or lost camera: buttons enabled, hardware off, no camera
        /// chosen, and on the EasyTab the left button visible again.
        /// </summary>
        private void KeineKameraAngeschlossen()
        {
            IsStromAnStromAusEnabled = true;
            _hardwareManager.DeaktviereKameras();
            _liveViewModel.CameraChosen = false;
            if (IsEasyTab)
                ButtonStromAnAusOpacity = 1;
        }

        /// <summary>
        /// Central camera handler. isHDKamera is null when no camera is present, true or false for
        /// the model's mode; isDeaktiviereKameras marks events caused by switching off. It maps the
        /// bus camera type to the Verbunden flags, then the active flags, and pauses a running
        /// recording when the connected camera is not active.
        /// </summary>
        private void _hardwareManager_KameraChanged(bool? isHDKamera, bool isDeaktiviereKameras)
        {
            // Detaches focus updates from the previous HD camera so only the current one drives
            // the level bar.
            if (_hdKamera != null)
            {
                _hdKamera.FocusChanged -= HdKamera_FocusChanged;
            }

            var renvenoHD = _hardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
            if (renvenoHD != null)
            {
                renvenoHD.FocusChanged += HdKamera_FocusChanged;
                _hdKamera = renvenoHD;
                // Half a second later, the stored brightness and focus are sent to the camera
                // again.
                Task.Delay(500).ContinueWith(_ =>
                {
                    renvenoHD.Licht = renvenoHD.Helligkeit;
                    renvenoHD.SetFocusAbsolut(renvenoHD.Focus, true);
                });
            }

            // K28HD: the connected flag is set only when no debounce timer is running and the
            // internal camera is not in use; the timer restarts each time.
            if (HardwareManager.PeripherieBus.KameraRenveno is PeripherieBus.Contract.KameraRenvenoK28HD)
            {
                if (_timerK28HDDeaktiviert == null)
                {
                    _timerK28HDDeaktiviert = new System.Timers.Timer(1000);
                    _timerK28HDDeaktiviert.Elapsed += _timerK28HDDeaktiviert_Elapsed;
                }
                if (!_timerK28HDDeaktiviert.Enabled && !Global.State.LiveVideoProviderManager.InterneKameraVerwenden)
                {
                    IsK28HDVerbunden = true;
                    _liveViewModel.CameraChosen = true;
                }
                _timerK28HDDeaktiviert.Start();
            }
            else if (HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK61HD)
            {
                // Each other model marks itself connected and clears the other four HD flags.
                // K28HDVerbunden is left unchanged.
                IsK61HDVerbunden = true;
                IsK70HDVerbunden = false;
                IsK50HDVerbunden = false;
                IsCamFlexHDVerbunden = false;
                IsK35HDVerbunden = false;
                _liveViewModel.CameraChosen = true;
            }
            else if (HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD)
            {
                IsK61HDVerbunden = false;
                IsK70HDVerbunden = true;
                IsK50HDVerbunden = false;
                IsCamFlexHDVerbunden = false;
                IsK35HDVerbunden = false;
                _liveViewModel.CameraChosen = true;
            }
            else if (HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoCamFlexHD)
            {
                IsK61HDVerbunden = false;
                IsK70HDVerbunden = false;
                IsCamFlexHDVerbunden = true;
                IsK50HDVerbunden = false;
                IsK35HDVerbunden = false;
                _liveViewModel.CameraChosen = true;
            }
            else if (HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK50HD)
            {
                IsK61HDVerbunden = false;
                IsK70HDVerbunden = false;
                IsCamFlexHDVerbunden = false;
                IsK35HDVerbunden = false;
                IsK50HDVerbunden = true;
                _liveViewModel.CameraChosen = true;
            }
            else if (HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK35HD)
            {
                IsK61HDVerbunden = false;
                IsK70HDVerbunden = false;
                IsCamFlexHDVerbunden = false;
                IsK50HDVerbunden = false;
                IsK35HDVerbunden = true;
                _liveViewModel.CameraChosen = true;
            }

            // Off EasyHd, K28HD becomes active only for isHDKamera false and with the internal
            // camera off; otherwise a running recording is paused if K28HD is not active.
            if (!IsEasyHd)
            {
                if (IsK28HDVerbunden)
                {
                    if (isHDKamera == false && !Global.State.LiveVideoProviderManager.InterneKameraVerwenden)
                        IsK28HD = true;

                    else if (!IsK28HD)
                    {
                        PausiereRecord();
                    }
                }
            }
            else
            {
                // On EasyHd the internal camera check is skipped.
                if (IsK28HDVerbunden)
                {
                    if (isHDKamera == false)
                        IsK28HD = true;
                    else
                    {
                        if (!IsK28HD)
                        {
                            PausiereRecord();
                        }
                    }
                }
            }

            // Connected model: when the reported mode differs from the active flag, the flag
            // follows it. Otherwise, if neither this model nor K28HD is active, a running
            // recording is paused.
            if (IsK61HDVerbunden)
            {
                if (isHDKamera.HasValue && IsK61HD != isHDKamera) IsK61HD = isHDKamera.Value;
                else if (!IsK61HD && !IsK28HD)
                {
                    PausiereRecord();
                }
            }
            else if (IsK35HDVerbunden)
            {
                if (isHDKamera.HasValue && IsK35HD != isHDKamera) IsK35HD = isHDKamera.Value;
                else if (!IsK35HD && !IsK28HD)
                {
                    PausiereRecord();
                }
            }
            else if (IsK70HDVerbunden)
            {
                if (isHDKamera.HasValue && IsK70HD != isHDKamera) IsK70HD = isHDKamera.Value;
                else if (!IsK70HD && !IsK28HD)
                {
                    PausiereRecord();
                }
            }
            else if (IsCamFlexHDVerbunden)
            {
                if (isHDKamera.HasValue && IsCamFlexHD != isHDKamera) IsCamFlexHD = isHDKamera.Value;
                else if (!IsCamFlexHD && !IsK28HD)
                {
                    PausiereRecord();
                }

                // On EasyHd a CamFlexHD is switched off again two seconds after any mode report,
                // with an error message.
                if (IsEasyHd && isHDKamera.HasValue)
                {
                    Task.Delay(2000).ContinueWith(_ =>
                    {
                        CamFlexAbschalten();
                    });
                }
            }
            else
            {
                // Fallback when none of the four models above is connected; it treats the camera
                // as K50HD, so an unknown type drives the K50HD flag.
                if (isHDKamera.HasValue && IsK50HD != isHDKamera) IsK50HD = isHDKamera.Value;
                else if (!IsK50HD && !IsK28HD)
                {
                    PausiereRecord();
                }
            }

            // No camera at all: every active and connected flag goes back to false through its
            // setter.
            if (!isHDKamera.HasValue)
            {
                IsK35HD = false;
                IsK28HD = false;
                IsK50HD = false;
                IsK61HD = false;
                IsK70HD = false;
                IsCamFlexHD = false;

                IsK61HDVerbunden = false;
                IsK70HDVerbunden = false;
                IsCamFlexHDVerbunden = false;
                IsK50HDVerbunden = false;
                IsK35HDVerbunden = false;
                IsK28HDVerbunden = false;
            }

            // Raised again here so the bindings update even for flags changed directly on the
            // fields.
            NotifyOfPropertyChange(() => IsK35HD);
            NotifyOfPropertyChange(() => IsK50HD);
            NotifyOfPropertyChange(() => IsK61HD);
            NotifyOfPropertyChange(() => IsK28HD);
            NotifyOfPropertyChange(() => IsK70HD);
            NotifyOfPropertyChange(() => IsSchwenkkopfHD);
            NotifyOfPropertyChange(() => IsCamFlexHD);
            NotifyOfPropertyChange(() => IsRecordButtonEnabled);

            // After a real connect, the type and version query is sent, and the HD camera's return
            // mode follows the KameraPositionHalten setting.
            if (!isDeaktiviereKameras)
            {
                _hardwareManager.SendAbfrageTypVersion();

                if (_hdKamera != null)
                {
                    if (CamEasy.Properties.Settings.Default.KameraPositionHalten)
                        _hdKamera.ZurückAufSchiebenModus = ZURÜCK_AUF_SCHIEBEN_MODUS.ZURÜCK_AUF_SCHIEBEN_KURZ_WARTEN;
                    else
                        _hdKamera.ZurückAufSchiebenModus = ZURÜCK_AUF_SCHIEBEN_MODUS.NICHT_ZURÜCK_AUF_SCHIEBEN;
                }
            }

            // A new active camera forces the direction arrow to initialise again.
            if (GetIsAnyKameraAktiv)
                PfeilViewModel.IsInit = false;

            // The surface camera keeps the arrow camera and the Blitz colour unchanged.
            if (HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoSurface)
                return;

            var kameraRenvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
            PfeilViewModel.KameraRenvenoHD = kameraRenvenoHD;
            // The Blitz button shows selected for isHDKamera true and inactive otherwise,
            // including null.
            if (isHDKamera == true)
                BlitzColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            else
                BlitzColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];

            // Two seconds after activation, MainViewModel refreshes its camera information.
            if (GetIsAnyKameraAktiv)
            {
                Task.Delay(2000).ContinueWith(_ =>
                {
                    _mainViewModel.UpdateKamera();
                });
            }
        }

        /// <summary>
        /// Ends the one-second debounce window.
        /// </summary>
        private void _timerK28HDDeaktiviert_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timerK28HDDeaktiviert.Stop();
        }

        /// <summary>
        /// Switches the cameras off now and again three seconds later, then shows an error.
        /// Exceptions from showing the message are swallowed.
        /// </summary>
        private void CamFlexAbschalten()
        {
            DeaktiviereKameras();

            // The delayed call runs on a thread pool thread and also blocks the power buttons for
            // a further ten seconds.
            Task.Delay(3000)
           .ContinueWith(_ =>
           {
               DeaktiviereKameras();
           });

            try
            {
                // The field is set back to null right after the overlay is shown, so each call
                // builds a new message.
                if (_meldungViewModel == null)
                {
                    _meldungViewModel = new MeldungViewModel
                    {
                        MeldungTyp = MELDUNG_TYP.ERROR,
                        Message = pelriRel.App.GetResourceString("s2624"),
                        ShowWindow = true,
                    };
                    Global.Overlay.ShowGlobalOverlay(_meldungViewModel);
                    _meldungViewModel = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Blocks the power buttons and re-enables them after the delay on a thread pool thread. A
        /// second call inside the window does not extend the first one.
        /// </summary>
        private void DisableStromAnStromAus(int milliseconds)
        {
            IsStromAnStromAusEnabled = false;
            Task.Delay(milliseconds).ContinueWith(_ => IsStromAnStromAusEnabled = true);
        }

        /// <summary>
        /// Shows both power buttons, blocks them for ten seconds and switches the hardware off. The
        /// model flags follow through the resulting KameraChanged event.
        /// </summary>
        public void DeaktiviereKameras()
        {
            ButtonStromAnAusOpacityRechts = 1;
            ButtonStromAnAusOpacity = 1;
            DisableStromAnStromAus(10000);
            _hardwareManager.DeaktviereKameras();
        }

        /// <summary>
        /// The focus value 100 is skipped. Others are scaled by 0.909 and rounded: 44 gives 39.996,
        /// then 40, so four segments.
        /// </summary>
        private void HdKamera_FocusChanged(double focus)
        {
            if (CanFocusChange && focus != 100)
                ChangeHelligkeitColor((int)Math.Round(focus * 0.909));
        }

        /// <summary>
        /// Only a running recording (Start) is paused, and on the dispatcher, because camera events
        /// may arrive from another thread.
        /// </summary>
        private void PausiereRecord()
        {
            if (UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Start)
            {
                Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, (NoArgDelegate)(() =>
                {
                    PauseRecord();
                }));
            }
        }

        /// <summary>
        /// Opens the number keypad prefilled with the current Stationierung. The value is read when
        /// the keypad closes.
        /// </summary>
        public void ÄndereStationierung()
        {
            NumTastaturViewModel = new NumTastaturViewModel(pelriRel.App.GetResourceString("s288"), 1, _hardwareManager.GetStationierung());
            NumTastaturViewModel.Deactivated += NumTastaturViewModel_Deactivated;
            Global.Overlay.ShowGlobalOverlay(NumTastaturViewModel);
        }

        /// <summary>
        /// Text that decimal.TryParse rejects in the current culture leaves the Stationierung
        /// unchanged. The handler detaches itself and drops the keypad.
        /// </summary>
        private void NumTastaturViewModel_Deactivated(object sender, DeactivationEventArgs e)
        {
            if (decimal.TryParse(NumTastaturViewModel.Text, out decimal x))
                _hardwareManager.SetStationierung(x);

            NumTastaturViewModel.Deactivated -= NumTastaturViewModel_Deactivated;
            NumTastaturViewModel = null;
        }

        private InspektionsEndeAuswahlViewModel _inspektionsEndeAuswahlViewModel;

        public InspektionsEndeAuswahlViewModel InspektionsEndeAuswahlViewModel
        {
            get { return _inspektionsEndeAuswahlViewModel; }
        }

        private FließrichtungAuswahlViewModel _fließrichtungAuswahlViewModel;

        public FließrichtungAuswahlViewModel FließrichtungAuswahlViewModel
        {
            get { return _fließrichtungAuswahlViewModel; }
        }

        /// <summary>
        /// On each activation with a loaded Untersuchung, asks for the flow direction while it is
        /// unset and refreshes IsAnyFeststellungVorhanden.
        /// </summary>
        protected override void OnActivate()
        {
            if (UntersuchungViewModel != null)
            {
                if (!UntersuchungViewModel.IsInFließrichtung.HasValue)
                {
                    FließrichtungAuswahlViewModel.Show(pelriRel.App.GetResourceString("s2545"));
                    // Subscribed after Show; the handler removes itself after the first result.
                    FließrichtungAuswahlViewModel.ResultChanged += FließrichtungAuswahlViewModel_ResultChanged;
                }

                if (UntersuchungViewModel.Feststellungen.FirstOrDefault() == null)
                    IsAnyFeststellungVorhanden = false;
                else
                    IsAnyFeststellungVorhanden = true;
            }
            base.OnActivate();
        }

        /// <summary>
        /// Stores the chosen direction on the Untersuchung and detaches, so a later prompt needs a
        /// new subscription.
        /// </summary>
        private void FließrichtungAuswahlViewModel_ResultChanged(bool obj)
        {
            UntersuchungViewModel.IsInFließrichtung = obj;
            FließrichtungAuswahlViewModel.ResultChanged -= FließrichtungAuswahlViewModel_ResultChanged;
        }

        /// <summary>
        /// Saves on every deactivation, e.g. switching tabs; the save task is not awaited.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            Save();
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Loads the current Untersuchung from the manager and rewires the per-Untersuchung
        /// handlers. The forgotten-ENDE tracking starts over.
        /// </summary>
        internal void SetAktuelleKante()
        {
            _groessteStationierung = new decimal();
            _rohrendeMeldungGezeigt = false;
            // Detaching before attaching keeps exactly one subscription across repeated calls;
            // removing a handler that is not attached does nothing.
            Global.State.LiveVideoProviderManager.FrameChanged -= LiveVideoProviderManager_FrameChanged;
            _hardwareManager.PeripherieBus.FotoErzeugen -= PeripherieBus_FotoErzeugen;
            UntersuchungViewModel = _untersuchungManager.GetUntersuchung();
            if (UntersuchungViewModel != null)
            {
                // The shared default view is used, so other views bound to the same collection see
                // the same sorting.
                Feststellungen = CollectionViewSource.GetDefaultView(UntersuchungViewModel.Feststellungen);
                Feststellungen.SortDescriptions.Add(new SortDescription("ErstellungsDatum", ListSortDirection.Ascending));
                NotifyOfPropertyChange(() => Feststellungen);
            }

            Global.State.LiveVideoProviderManager.FrameChanged += LiveVideoProviderManager_FrameChanged;
            _hardwareManager.PeripherieBus.FotoErzeugen += PeripherieBus_FotoErzeugen;
            NotifyOfPropertyChange(() => CanStarteUntersuchung);
            NotifyOfPropertyChange(() => IsRecordButtonEnabled);
        }

        /// <summary>
        /// Opens the Rohranfang child, allowed once per Untersuchung. Without an active camera on
        /// the EasyTab it powers the camera and retries automatically when a picture arrives.
        /// </summary>
        public void AddRohrAnfang()
        {
            if (GetIsAnyKameraAktiv)
            {
                // Only the first ANFANG entry matters; with no Untersuchung the result is null.
                var vorhanden =
                    UntersuchungViewModel?.Feststellungen.Where(f => f.FeststellungTyp == FESTSTELLUNG_TYP.ANFANG)
                        .FirstOrDefault();

                if (!IsFunctionChosen && vorhanden == null)
                {
                    if (CanStarteUntersuchung)
                    {
                        if (_mainViewModel?.FreeHarddiskSpace >= 1000)
                        {
                            // HD cameras switch to their finding mode before the child opens.
                            var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                            renvenoHD?.SetzeFeststellungModus();
                            // Closes any open Abzweig child first, which also clears
                            // IsFunctionChosen.
                            DisposeAbzweigViewModel();
                            // A leftover Rohranfang child is detached and disposed before the new
                            // one is created.
                            if (RohranfangViewModel != null)
                            {
                                RohranfangViewModel.RohranfangStationierungChanged -=
                                    RohranfangViewModel_RohranfangStationierungChanged;
                                RohranfangViewModel.AbbruchRohranfang -= RohranfangViewModel_AbbruchRohranfang;
                                RohranfangViewModel.Dispose();
                                RohranfangViewModel = null;
                            }

                            IsAddFeststellung = true;
                            // The child gets the storage path and the current direction, which may
                            // still be unset.
                            RohranfangViewModel = new RohranfangViewModel(UntersuchungViewModel.SpeicherPfad, UntersuchungViewModel.IsInFließrichtung);
                            RohranfangViewModel.RohranfangStationierungChanged +=
                                RohranfangViewModel_RohranfangStationierungChanged;
                            RohranfangViewModel.AbbruchRohranfang += RohranfangViewModel_AbbruchRohranfang;

                            NotifyOfPropertyChange(() => RohranfangViewModel);
                            IsFunctionChosen = true;
                        }
                        else
                            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s1756", _mainViewModel.OccupiedHarddiskSpacePercentage));
                    }
                    else
                        ShowUntersuchungAbgeschlossenMeldung();
                }
                else if (vorhanden != null)
                    Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s2601"));
            }
            else
            {
                // EasyTab without a camera: the surface camera is turned off and a second tick
                // handler is added that calls this method again once a picture exists.
                if (IsEasyTab)
                {
                    if (Global.State.LiveVideoProviderManager.IsSurfaceCamera)
                        DeaktiviereSurfaceKamera();

                    if (_timerStromAn == null)
                    {
                        _timerStromAn = new System.Timers.Timer(1000);
                        _timerStromAn.Elapsed += _timerStromAn_Elapsed;
                    }
                    // Added on each such call; the handler removes itself on success or timeout.
                    _timerStromAn.Elapsed += _timerStromAn_AddRohranfang_Elapsed;
                    buttonStromAnAus();
                }
                else
                    IsAnyKameraAktiv();
            }
        }

        /// <summary>
        /// Runs after _timerStromAn_Elapsed on the same tick, so _timerCount already counts this
        /// tick. It gives up once the limit is reached.
        /// </summary>
        private void _timerStromAn_AddRohranfang_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Global.State.LiveVideoProviderManager.AnyLiveBild)
            {
                AddRohrAnfang();
                _timerStromAn.Elapsed -= _timerStromAn_AddRohranfang_Elapsed;
            }
            else
            {
                if (_timerCount >= _maxTimerCount)
                {
                    _timerStromAn.Elapsed -= _timerStromAn_AddRohranfang_Elapsed;
                }
            }
        }

        /// <summary>
        /// Allows at most one end entry: an existing ENDE or ABBRUCH blocks it. There is no disk
        /// space check here.
        /// </summary>
        public void AddRohrEnde()
        {
            if (IsAnyKameraAktiv())
            {
                var vorhanden =
                    UntersuchungViewModel.Feststellungen.Where(f => f.FeststellungTyp == FESTSTELLUNG_TYP.ENDE)
                        .FirstOrDefault();

                var inspektionEnde =
                    UntersuchungViewModel.Feststellungen.Where(f => f.FeststellungTyp == FESTSTELLUNG_TYP.ABBRUCH)
                        .FirstOrDefault();

                if (!IsFunctionChosen && vorhanden == null && inspektionEnde == null)
                {
                    if (CanStarteUntersuchung)
                    {
                        // A CamFlexHD must be in Schwenkbetrieb; other HD cameras switch to
                        // finding mode.
                        var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
                        if (k != null)
                        {
                            if (!k.IsSchwenkbetrieb)
                                Schwenkbetrieb(); //muss auf Schwenkbetrieb stehen um Messkreise durchzuführen und in die große Rückwärtsposition zu kommen
                        }
                        else
                        {
                            var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                            renvenoHD?.SetzeFeststellungModus();
                        }

                        // The dialog's result decides between Rohrende (true) and
                        // InspektionAbbruch (false).
                        _inspektionsEndeAuswahlViewModel = new InspektionsEndeAuswahlViewModel();
                        InspektionsEndeAuswahlViewModel.Show(pelriRel.App.GetResourceString("s2696"));
                        InspektionsEndeAuswahlViewModel.ResultChanged += InspektionsEndeAuswahlViewModel_ResultChanged;

                    }
                    else
                        ShowUntersuchungAbgeschlossenMeldung();
                }
                else if (vorhanden != null || inspektionEnde != null)
                    Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s2609"));
            }
        }

        /// <summary>
        /// Creates the chosen child, ensuring a single instance, and then detaches from the dialog.
        /// </summary>
        private void InspektionsEndeAuswahlViewModel_ResultChanged(bool obj)
        {

            if (obj)
            {
                if (RohrendeViewModel != null)
                {
                    RohrendeViewModel.Dispose();
                    RohrendeViewModel = null;
                }
                IsAddFeststellung = true;
                RohrendeViewModel = new RohrendeViewModel(UntersuchungViewModel.SpeicherPfad);
                RohrendeViewModel.RohrendeChanged += RohrendeViewModel_RohrendeChanged;
                RohrendeViewModel.AbbruchRohrende += RohrendeViewModel_AbbruchRohrende;
                NotifyOfPropertyChange(() => RohrendeViewModel);
                IsFunctionChosen = true;
            }
            else
            {
                if (InspektionAbbruchViewModel != null)
                {
                    InspektionAbbruchViewModel.Dispose();
                    InspektionAbbruchViewModel = null;
                }
                IsAddFeststellung = true;
                InspektionAbbruchViewModel = new InspektionAbbruchViewModel(UntersuchungViewModel.SpeicherPfad);
                InspektionAbbruchViewModel.InspektionAbbruchChanged += InspektionAbbruchViewModel_InspektionAbbruchChanged;
                InspektionAbbruchViewModel.AbbruchInspektionAbbruch += InspektionAbbruchViewModel_AbbruchInspektionAbbruch;
                NotifyOfPropertyChange(() => InspektionAbbruchViewModel);
                IsFunctionChosen = true;

            }
            InspektionsEndeAuswahlViewModel.ResultChanged -= InspektionsEndeAuswahlViewModel_ResultChanged;
        }

        /// <summary>
        /// Opens the Abzweig child after the usual checks: active camera, no other workflow,
        /// unfinished Untersuchung and enough disk space.
        /// </summary>
        public void AddAbzweig()
        {
            if (IsAnyKameraAktiv())
            {
                if (!IsFunctionChosen)
                {
                    if (CanStarteUntersuchung)
                    {
                        if (_mainViewModel?.FreeHarddiskSpace >= 1000)
                        {
                            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
                            if (k != null)
                            {
                                if (!k.IsSchwenkbetrieb)
                                    Schwenkbetrieb(); //muss auf Schwenkbetrieb stehen um Messkreise durchzuführen und in die große Rückwärtsposition zu kommen
                            }
                            else
                            {
                                var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                                renvenoHD?.SetzeFeststellungModus();
                            }
                            // Closes any open Bogen child first.
                            DisposeBogenViewModel();
                            if (AbzweigViewModel != null)
                            {
                                AbzweigViewModel.Dispose();
                                AbzweigViewModel = null;
                            }
                            IsAddFeststellung = true;
                            AbzweigViewModel = new AbzweigViewModel(UntersuchungViewModel.SpeicherPfad);
                            AbzweigViewModel.AbzweigDurchmesserChanged += AbzweigViewModel_AbzweigDurchmesserChanged;
                            AbzweigViewModel.AbbruchAbzweig += AbzweigViewModel_AbbruchAbzweig;

                            NotifyOfPropertyChange(() => AbzweigViewModel);
                            IsFunctionChosen = true;

                        }
                        else
                            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s1756", _mainViewModel.OccupiedHarddiskSpacePercentage));

                    }
                    else
                        ShowUntersuchungAbgeschlossenMeldung();
                }
            }
        }

        /// <summary>
        /// Runs the laser measurement dialog and, if it returns a usable result, opens
        /// LasermessungFeststellungViewModel to store it. Recording is paused during the dialog and
        /// resumed after it only if it was running before.
        /// </summary>
        public async void AddLasermessung()
        {
            if (IsAnyKameraAktiv())
            {
                if (!IsFunctionChosen)
                {
                    if (CanStarteUntersuchung)
                    {
                        if (_mainViewModel?.FreeHarddiskSpace >= 1000)
                        {
                            // K70HD uses the circle measurement dialog with the live laser data
                            // and the joystick; other laser cameras use HDLasermessungViewModel.
                            var hdLasermessungKameraHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoK70HD;
                            if (hdLasermessungKameraHD != null)
                            {
                                // Remembers whether recording was running, so only that case is
                                // resumed after the dialog.
                                bool wasRecording = false;
                                if (UntersuchungViewModel != null)
                                {
                                    if (UntersuchungViewModel.Mode == UntersuchungMode.Start)
                                        wasRecording = true;

                                    PauseRecord();
                                }

                                var hdLasermessung = new HDLasermessungKreisViewModel(hdLasermessungKameraHD, Global.State.LiveVideoProviderManager.Lasermessung, _hardwareManager.JoystickManager, false);
                                await Global.Overlay.ShowGlobalOverlay(hdLasermessung);
                                // A result counts when a diameter was selected or the pipe is not
                                // round.
                                if (hdLasermessung.RohrInnenDurchmesserMmSelected != null || !hdLasermessung.IsRund)
                                {
                                    IsAddFeststellung = true;
                                    IsFunctionChosen = true;

                                    if (LasermessungFeststellungViewModel != null)
                                    {
                                        LasermessungFeststellungViewModel.Dispose();
                                        LasermessungFeststellungViewModel = null;
                                    }
                                    LasermessungFeststellungViewModel = new LasermessungFeststellungViewModel(UntersuchungViewModel.SpeicherPfad, hdLasermessung);
                                    LasermessungFeststellungViewModel.OkChanged += LasermessungFeststellungViewModel_OkChanged;
                                    LasermessungFeststellungViewModel.AbbruchLasermessung += LasermessungFeststellungViewModel_AbbruchLasermessung;
                                    NotifyOfPropertyChange(() => LasermessungFeststellungViewModel);
                                }
                                // Resumed even when the dialog was cancelled.
                                if (wasRecording)
                                    FortsetzenRecord();
                            }

                            else
                            {
                                // Non-K70 cameras enter finding mode first.
                                var k = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                                k?.SetzeFeststellungModus();
                                var hdLasermessungKamera = HardwareManager.PeripherieBus.KameraRenveno as IKameraHDLasermessung;

                                if (hdLasermessungKamera != null)
                                {
                                    bool wasRecording = false;
                                    if (UntersuchungViewModel != null)
                                    {
                                        if (UntersuchungViewModel.Mode == UntersuchungMode.Start)
                                            wasRecording = true;

                                        PauseRecord();
                                    }

                                    var hdLasermessung = new HDLasermessungViewModel(hdLasermessungKamera, false);
                                    await Global.Overlay.ShowGlobalOverlay(hdLasermessung);
                                    // Only a selected diameter counts for these cameras.
                                    if (hdLasermessung.RohrInnenDurchmesserMmSelected != null)
                                    {
                                        IsAddFeststellung = true;
                                        IsFunctionChosen = true;

                                        if (LasermessungFeststellungViewModel != null)
                                        {
                                            LasermessungFeststellungViewModel.Dispose();
                                            LasermessungFeststellungViewModel = null;
                                        }
                                        LasermessungFeststellungViewModel = new LasermessungFeststellungViewModel(UntersuchungViewModel.SpeicherPfad, hdLasermessung);
                                        LasermessungFeststellungViewModel.OkChanged += LasermessungFeststellungViewModel_OkChanged;
                                        LasermessungFeststellungViewModel.AbbruchLasermessung += LasermessungFeststellungViewModel_AbbruchLasermessung;
                                        NotifyOfPropertyChange(() => LasermessungFeststellungViewModel);
                                    }
                                    if (wasRecording)
                                        FortsetzenRecord();
                                }
                            }
                        }
                        else
                            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s1756", _mainViewModel.OccupiedHarddiskSpacePercentage));
                    }
                    else
                        ShowUntersuchungAbgeschlossenMeldung();
                }
            }
        }

        /// <summary>
        /// Cancel: resumes a manual pause, but not an AutoPause, unless disposing, then closes the
        /// child.
        /// </summary>
        private void LasermessungFeststellungViewModel_AbbruchLasermessung()
        {
            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();
            DisposeLasermessungViewModel();
        }

        /// <summary>
        /// Needs a selected project; otherwise BerichtEditorViewModel keeps its old value.
        /// </summary>
        public void BerichtAnlegen()
        {
            if (_mainViewModel.ProjektViewModel.SelectedProject != null)
                BerichtEditorViewModel = new BerichtEditorViewModel(_mainViewModel, UntersuchungViewModel, null, null, null);
        }

        private void ShowUntersuchungAbgeschlossenMeldung()
        {
            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s2496"));
        }

        /// <summary>
        /// Asks for confirmation and subscribes to the shared message result. The handler removes
        /// itself after one answer.
        /// </summary>
        public void EntferneAktuellesElement()
        {
            Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, pelriRel.App.GetResourceString("s2497") + Environment.NewLine + pelriRel.App.GetResourceString("s2498"));
            Global.MeldungViewModel.ResultChanged += MeldungViewModel_ResultChanged;
        }

        /// <summary>
        /// On yes, deletes the selected entry and clears IsAnyFeststellungVorhanden when the list
        /// becomes empty.
        /// </summary>
        private void MeldungViewModel_ResultChanged(bool obj)
        {
            if (obj)
            {
                UntersuchungViewModel.DeleteFeststellung(SelectedFeststellung);
                if (UntersuchungViewModel.Feststellungen.FirstOrDefault() == null)
                    IsAnyFeststellungVorhanden = false;
            }
            Global.MeldungViewModel.ResultChanged -= MeldungViewModel_ResultChanged;
        }

        /// <summary>
        /// Opens the Schadenskatalog child. Recording is paused, and a catalogue is chosen first
        /// when none is current: automatically if exactly one exists, otherwise through a dialog.
        /// </summary>
        public async void AddFeststellung()
        {
            IsMarkierungPressed = false;
            if (IsAnyKameraAktiv() && !IsFunctionChosen)
            {
                if (CanStarteUntersuchung)
                {
                    if (_mainViewModel?.FreeHarddiskSpace >= 1000)
                    {
                        var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
                        if (k != null)
                        {
                            if (!k.IsSchwenkbetrieb)
                                Schwenkbetrieb(); //muss auf Schwenkbetrieb stehen um Messkreise durchzuführen und in die große Rückwärtsposition zu kommen
                        }
                        else
                        {
                            var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                            renvenoHD?.SetzeFeststellungModus();

                        }
                        // A running recording pauses; the matching cancel or confirm handler
                        // resumes it.
                        if (UntersuchungViewModel.Mode == UntersuchungMode.Start)
                            RecordPauseToggle();

                        // With exactly one catalogue it becomes the current one without asking.
                        if (_schadenskatalogManager.StorageList.Count == 1)
                            _schadenskatalogManager.currentStorage = _schadenskatalogManager.StorageList.FirstOrDefault();

                        // A current catalogue without a Bezeichnung counts as unselected.
                        if (_schadenskatalogManager.currentStorage.Bezeichnung == null)
                        {
                            if (_schadenskatalogManager.StorageList.Count == 0)
                                Global.Overlay.ShowGlobalOverlay(new MeldungViewModel
                                {
                                    MeldungTyp = MELDUNG_TYP.ERROR,
                                    Message = pelriRel.App.GetResourceString("s2500") + Environment.NewLine + pelriRel.App.GetResourceString("s2501"),
                                    ShowWindow = true
                                });
                            else
                            {
                                // Waits for the user's choice. A cancelled dialog opens nothing
                                // and leaves IsFunctionChosen unchanged.
                                NormAuswahlViewModel normAuswahlViewModel = new NormAuswahlViewModel(_schadenskatalogManager);
                                await Global.Overlay.ShowGlobalOverlay(normAuswahlViewModel);
                                if (!normAuswahlViewModel.IstAbgebrochen)
                                {
                                    // A catalogue without groups cannot be used; the same error as
                                    // for no catalogue is shown.
                                    if (_schadenskatalogManager.currentStorage == null || _schadenskatalogManager.currentStorage.Gruppen == null || _schadenskatalogManager.currentStorage.Gruppen.Count < 1)
                                    {
                                        Global.Overlay.ShowGlobalOverlay(new MeldungViewModel
                                        {
                                            MeldungTyp = MELDUNG_TYP.ERROR,
                                            Message = pelriRel.App.GetResourceString("s2500") + Environment.NewLine + pelriRel.App.GetResourceString("s2501"),
                                            ShowWindow = true
                                        });
                                    }

                                    else
                                    {
                                        // The camera mode is set again after the awaited dialog,
                                        // because it may have changed meanwhile.
                                        var kameraCamFlexHD = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
                                        if (kameraCamFlexHD != null)
                                        {
                                            if (!kameraCamFlexHD.IsSchwenkbetrieb)
                                                Schwenkbetrieb(); //muss auf Schwenkbetrieb stehen um Messkreise durchzuführen und in die große Rückwärtsposition zu kommen
                                        }
                                        else
                                        {
                                            var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                                            renvenoHD?.SetzeFeststellungModus();
                                        }

                                        if (UntersuchungViewModel.Mode == UntersuchungMode.Start)
                                            RecordPauseToggle();

                                        IsAddFeststellung = true;
                                        SchadenskatalogViewModel = new SchadenskatalogViewModel(_schadenskatalogManager.currentStorage, UntersuchungViewModel.SpeicherPfad);
                                        SchadenskatalogViewModel.FeststellungChanged += SchadenskatalogViewModel_FeststellungChanged;
                                        SchadenskatalogViewModel.AbbruchFeststellung += SchadenskatalogViewModel_AbbruchFeststellung;
                                        IsFunctionChosen = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Catalogue already chosen: same group check and child creation as
                            // after the dialog.
                            if (_schadenskatalogManager.currentStorage == null || _schadenskatalogManager.currentStorage.Gruppen == null || _schadenskatalogManager.currentStorage.Gruppen.Count < 1)
                            {
                                Global.Overlay.ShowGlobalOverlay(new MeldungViewModel
                                {
                                    MeldungTyp = MELDUNG_TYP.ERROR,
                                    Message = pelriRel.App.GetResourceString("s2500") + Environment.NewLine + pelriRel.App.GetResourceString("s2501"),
                                    ShowWindow = true
                                });
                            }
                            else
                            {
                                var kameraCamFlexHD = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
                                if (kameraCamFlexHD != null)
                                {
                                    if (!kameraCamFlexHD.IsSchwenkbetrieb)
                                        Schwenkbetrieb(); //muss auf Schwenkbetrieb stehen um Messkreise durchzuführen und in die große Rückwärtsposition zu kommen
                                }
                                else
                                {
                                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                                    renvenoHD?.SetzeFeststellungModus();
                                }

                                if (UntersuchungViewModel.Mode == UntersuchungMode.Start)
                                    RecordPauseToggle();

                                IsAddFeststellung = true;
                                SchadenskatalogViewModel = new SchadenskatalogViewModel(_schadenskatalogManager.currentStorage, UntersuchungViewModel.SpeicherPfad);
                                SchadenskatalogViewModel.FeststellungChanged += SchadenskatalogViewModel_FeststellungChanged;
                                SchadenskatalogViewModel.AbbruchFeststellung += SchadenskatalogViewModel_AbbruchFeststellung;
                                IsFunctionChosen = true;
                            }
                        }
                    }
                    else
                        Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s1756", _mainViewModel.OccupiedHarddiskSpacePercentage));

                }
                else
                    ShowUntersuchungAbgeschlossenMeldung();
            }
        }

        /// <summary>
        /// First step of a free-text entry: shows the text keyboard. Its completion creates
        /// FreierTextViewModel, whose confirm event finally stores the entry.
        /// </summary>
        public void AddFreierText()
        {
            IsMarkierungPressed = false;
            if (IsAnyKameraAktiv() && !IsFunctionChosen)
            {
                if (CanStarteUntersuchung)
                {
                    if (_mainViewModel?.FreeHarddiskSpace >= 1000)
                    {
                        var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
                        if (k != null)
                        {
                            if (!k.IsSchwenkbetrieb)
                                Schwenkbetrieb(); //muss auf Schwenkbetrieb stehen um Messkreise durchzuführen und in die große Rückwärtsposition zu kommen
                        }
                        else
                        {
                            var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                            renvenoHD?.SetzeFeststellungModus();

                        }

                        if (UntersuchungViewModel.Mode == UntersuchungMode.Start)
                            RecordPauseToggle();

                        // The keyboard starts empty, with the resource title and "Feststellung" as
                        // its last argument.
                        TextTastaturViewModel = new TextTastaturViewModel(pelriRel.App.GetResourceString("s1539"), "", "", false, "Feststellung");
                        TextTastaturViewModel.TextEingabeFertig += TextTastaturViewModel_TextEingabeFertig;
                        TextTastaturViewModel.TextEingabeAbbruch += TextTastaturViewModel_TextEingabeAbbruch;
                        Global.Overlay.ShowGlobalOverlay(TextTastaturViewModel);

                        // Stays true through both steps; DisposeFreierTextViewModel or the
                        // keyboard cancel clears it.
                        IsFunctionChosen = true;
                    }
                    else
                        Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s1756", _mainViewModel.OccupiedHarddiskSpacePercentage));
                }
                else
                {
                    ShowUntersuchungAbgeschlossenMeldung();
                }
            }
        }

        // Fotoknopf des Joysticks (InputCommandTabletFotoButton -> FotoErzeugen des Busses)
        private void PeripherieBus_FotoErzeugen()
        {
            // Moved onto the dispatcher because AddFoto touches UI state.
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, (NoArgDelegate)(() => AddFoto()));
        }

        /// <summary>
        /// The first press switches to the surface camera, the next one takes the photo (see
        /// FotoAufnehmen). Unlike the other Add methods, it does not check for an active camera.
        /// </summary>
        public void AddFoto()
        {
            if (!IsFunctionChosen)
            {
                if (CanStarteUntersuchung)
                {
                    if (_mainViewModel?.FreeHarddiskSpace >= 1000)
                    {
                        FotoAufnehmen();
                    }
                    else
                        Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s1756", _mainViewModel.OccupiedHarddiskSpacePercentage));
                }
                else
                {
                    ShowUntersuchungAbgeschlossenMeldung();
                }
            }
        }

        /// <summary>
        /// Restores the photo button colour and tells the live provider to stop using the internal
        /// camera.
        /// </summary>
        public void DeaktiviereSurfaceKamera()
        {
            FotoFarbe = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
            Global.State.LiveVideoProviderManager.InterneKameraVerwenden = false;
            _liveViewModel.CameraChosen = false;
        }

        /// <summary>
        /// Pauses a running recording before changing the source, records the laptop camera as the
        /// last camera type, and marks the surface camera as the chosen source.
        /// </summary>
        public void AktiviereSurfaceKamera()
        {
            if (UntersuchungViewModel?.Mode == UntersuchungMode.Start)
            {
                RecordPauseToggle();
            }

            FotoFarbe = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            HardwareManager.PeripherieBus.LastKameraArtNr = CCanBus.RenvenoKameras.Laptop;
            Global.State.LiveVideoProviderManager.InterneKameraVerwenden = true;
            _liveViewModel.CameraChosen = true;
            IsSurfaceKameraEnabled = true;
        }

        /// <summary>
        /// Needs a selected project. Without the surface camera it only switches to it; with it, it
        /// saves a picture into the project folder and opens the editor on it.
        /// </summary>
        public async void FotoAufnehmen()
        {
            if (_mainViewModel.ProjektViewModel.SelectedProject != null)
            {
                if (!Global.State.LiveVideoProviderManager.IsSurfaceCamera)
                {
                    if (GetIsAnyKameraAktiv)
                        DeaktiviereKameras();

                    AktiviereSurfaceKamera();
                }
                else
                {
                    var savePath = Path.Combine(Global.Paths.LOCAL_ROOT, _mainViewModel.ProjektViewModel.SelectedProject.SpeicherPfad);
                    // The capture uses RGB24 output, and the format goes back to RGB32 after the
                    // editor closes.
                    Global.State.LiveVideoProviderManager.VideoOutputFormat = VideoFrameFormat.RGB24;
                    var photo = CamEasy.Helpers.ImageHelper.CreateImageProject(savePath);
                    var imageSourceName = new FileInfo(photo);
                    var image = BitmapImageFromFile(photo);
                    var fotovm = new EditFotoViewModel(image, imageSourceName.FullName, this);
                    await Global.Overlay.ShowGlobalOverlay(fotovm);

                    // A cancelled edit deletes the file; otherwise the saved path is reported.
                    if (fotovm.WasCancelled)
                        File.Delete(imageSourceName.FullName);
                    else
                        Global.MeldungViewModel.Show(MELDUNG_TYP.INFO, pelriRel.App.GetResourceString("s2686", imageSourceName.FullName));

                    Global.State.LiveVideoProviderManager.VideoOutputFormat = VideoFrameFormat.RGB32;
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty name or a missing file.
        /// </summary>
        public BitmapImage BitmapImageFromFile(string fileName)
        {
            if (fileName == null || fileName == "" || !File.Exists(fileName))
                return null;

            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The image holds a memory stream of the bytes, not the file, so FotoAufnehmen can
            // still delete the file after a cancelled edit.
            bitmapImage.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Detaches and drops the free-text child, and clears IsFunctionChosen only if a child
        /// existed.
        /// </summary>
        private void DisposeFreierTextViewModel()
        {
            if (FreierTextViewModel != null)
            {
                FreierTextViewModel.AbbruchFeststellung -= FreierTextViewModel_AbbruchFeststellung;
                FreierTextViewModel.FeststellungChanged -= FreierTextViewModel_FeststellungChanged;
                FreierTextViewModel = null;
                IsFunctionChosen = false;
            }
        }

        /// <summary>
        /// Detaches the keyboard and clears IsFunctionChosen.
        /// </summary>
        private void DisposeTextTastaturViewModel()
        {
            TextTastaturViewModel.TextEingabeFertig -= TextTastaturViewModel_TextEingabeFertig;
            TextTastaturViewModel.TextEingabeAbbruch -= TextTastaturViewModel_TextEingabeAbbruch;
            TextTastaturViewModel = null;
            IsFunctionChosen = false;
        }

        /// <summary>
        /// Unlike the other helpers, also raises the change explicitly, because the setter only
        /// raises when the value changes.
        /// </summary>
        private void DisposeSchadenskatalogViewModel()
        {
            if (SchadenskatalogViewModel != null)
            {
                SchadenskatalogViewModel.FeststellungChanged -= SchadenskatalogViewModel_FeststellungChanged;
                SchadenskatalogViewModel.AbbruchFeststellung -= SchadenskatalogViewModel_AbbruchFeststellung;
            }

            SchadenskatalogViewModel = null;
            IsFunctionChosen = false;
            IsAddFeststellung = false;
            NotifyOfPropertyChange(() => SchadenskatalogViewModel);
        }

        /// <summary>
        /// Opens the Bogen child after the usual checks, closing any Abzweig child first.
        /// </summary>
        public void AddBogen()
        {
            if (IsAnyKameraAktiv() && !IsFunctionChosen)
            {
                if (CanStarteUntersuchung)
                {
                    if (_mainViewModel?.FreeHarddiskSpace >= 1000)
                    {
                        var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
                        if (k != null)
                        {
                            if (!k.IsSchwenkbetrieb)
                                Schwenkbetrieb(); //muss auf Schwenkbetrieb stehen um Messkreise durchzuführen und in die große Rückwärtsposition zu kommen
                        }
                        else
                        {
                            var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                            renvenoHD?.SetzeFeststellungModus();

                        }

                        DisposeAbzweigViewModel();
                        if (BogenViewModel != null)
                        {
                            BogenViewModel.BogenWinkelChanged -= BogenViewModel_BogenWinkelChanged;
                            BogenViewModel.AbbruchBogen -= BogenViewModel_AbbruchBogen;
                            BogenViewModel.Dispose();
                            BogenViewModel = null;
                        }
                        IsAddFeststellung = true;
                        BogenViewModel = new BogenViewModel(UntersuchungViewModel.SpeicherPfad);
                        BogenViewModel.BogenWinkelChanged += BogenViewModel_BogenWinkelChanged;
                        BogenViewModel.AbbruchBogen += BogenViewModel_AbbruchBogen;

                        NotifyOfPropertyChange(() => BogenViewModel);
                        IsFunctionChosen = true;
                    }
                    else
                        Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s1756", _mainViewModel.OccupiedHarddiskSpacePercentage));
                }
                else
                    ShowUntersuchungAbgeschlossenMeldung();
            }
        }



        /// <summary>
        /// Replaces the settings view each time: the old one is detached and disposed, then
        /// EinstellungenOpen(true) tells the host to show the new one.
        /// </summary>
        public void KameraEinstellungen()
        {
            if (KameraEinstellungenViewModel != null)
            {
                KameraEinstellungenViewModel.WindowClosed -= KameraEinstellungenViewModel_WindowClosed;
                KameraEinstellungenViewModel.Dispose();
            }
            KameraEinstellungenViewModel = null;

            KameraEinstellungenViewModel = new KameraEinstellungenViewModel(_hardwareManager.PeripherieBus);
            KameraEinstellungenViewModel.WindowClosed += KameraEinstellungenViewModel_WindowClosed;

            EinstellungenOpen?.Invoke(true);
        }

        /// <summary>
        /// Disposes the settings view and reports the close.
        /// </summary>
        private void KameraEinstellungenViewModel_WindowClosed()
        {
            KameraEinstellungenViewModel?.Dispose();
            KameraEinstellungenViewModel = null;
            EinstellungenOpen?.Invoke(false);
        }

        /// <summary>
        /// Pattern of all Dispose... helpers: detach, dispose, set to null, raise the change, then
        /// clear IsAddFeststellung and IsFunctionChosen, even when no child existed.
        /// </summary>
        public void DisposeAbzweigViewModel()
        {
            if (AbzweigViewModel != null)
            {
                AbzweigViewModel.AbzweigDurchmesserChanged -= AbzweigViewModel_AbzweigDurchmesserChanged;
                AbzweigViewModel.AbbruchAbzweig -= AbzweigViewModel_AbbruchAbzweig;
                AbzweigViewModel.Dispose();
            }
            AbzweigViewModel = null;
            IsAddFeststellung = false;
            NotifyOfPropertyChange(() => AbzweigViewModel);
            IsFunctionChosen = false;
        }

        /// <summary>
        /// Same pattern for the laser child.
        /// </summary>
        public void DisposeLasermessungViewModel()
        {
            if (LasermessungFeststellungViewModel != null)
            {
                LasermessungFeststellungViewModel.OkChanged -= LasermessungFeststellungViewModel_OkChanged;
                LasermessungFeststellungViewModel.AbbruchLasermessung -= LasermessungFeststellungViewModel_AbbruchLasermessung;
                LasermessungFeststellungViewModel.Dispose();
            }
            LasermessungFeststellungViewModel = null;
            IsAddFeststellung = false;
            NotifyOfPropertyChange(() => LasermessungFeststellungViewModel);
            IsFunctionChosen = false;
        }

        private void DisposeRohranfangViewModel()
        {
            if (RohranfangViewModel != null)
            {
                RohranfangViewModel.RohranfangStationierungChanged -= RohranfangViewModel_RohranfangStationierungChanged;
                RohranfangViewModel.AbbruchRohranfang -= RohranfangViewModel_AbbruchRohranfang;
                RohranfangViewModel.Dispose();
            }
            RohranfangViewModel = null;
            IsAddFeststellung = false;
            NotifyOfPropertyChange(() => RohranfangViewModel);
            IsFunctionChosen = false;
        }

        private void DisposeRohrendeViewModel()
        {
            if (RohrendeViewModel != null)
            {
                RohrendeViewModel.RohrendeChanged -= RohrendeViewModel_RohrendeChanged;
                RohrendeViewModel.AbbruchRohrende -= RohrendeViewModel_AbbruchRohrende;
                RohrendeViewModel.Dispose();
            }
            RohrendeViewModel = null;
            IsAddFeststellung = false;
            NotifyOfPropertyChange(() => RohrendeViewModel);
            IsFunctionChosen = false;
        }

        private void DisposeInspektionAbbruchViewModel()
        {
            if (InspektionAbbruchViewModel != null)
            {
                InspektionAbbruchViewModel.InspektionAbbruchChanged -= InspektionAbbruchViewModel_InspektionAbbruchChanged;
                InspektionAbbruchViewModel.AbbruchInspektionAbbruch -= InspektionAbbruchViewModel_AbbruchInspektionAbbruch;
                InspektionAbbruchViewModel.Dispose();
            }
            InspektionAbbruchViewModel = null;
            IsAddFeststellung = false;
            NotifyOfPropertyChange(() => InspektionAbbruchViewModel);
            IsFunctionChosen = false;
        }

        private void DisposeBogenViewModel()
        {
            if (BogenViewModel != null)
            {
                BogenViewModel.BogenWinkelChanged -= BogenViewModel_BogenWinkelChanged;
                BogenViewModel.AbbruchBogen -= BogenViewModel_AbbruchBogen;
                BogenViewModel.Dispose();
            }
            BogenViewModel = null;
            IsAddFeststellung = false;
            NotifyOfPropertyChange(() => BogenViewModel);
            IsFunctionChosen = false;
        }

        /// <summary>
        /// Returns the result of ImageHelper.CreateImage for the current Untersuchung's storage
        /// path; it throws when no Untersuchung is loaded.
        /// </summary>
        public string TakePhoto()
        {
            return CamEasy.Helpers.ImageHelper.CreateImage(UntersuchungViewModel.SpeicherPfad);
        }

        public void PushBuddyMenu()
        {
            if (IsEasyTab)
            {
                Global.Overlay.ShowGlobalOverlay(new PushBuddyViewModel(_digitalVorschubManager.PushBuddyManager, _digitalVorschubManager));
            }
        }

        public void PushBuddyDisconnect()
        {
            _digitalVorschubManager.Disconnect();
        }

        public void RecordMouseDown()
        {
            RecordPauseToggle();
        }

        #region Hauptzweigbegebenheiten (Recording, OSD, VideoPos, ...)

        /// <summary>
        /// Central recording step. On first use it initialises the recorder for the Untersuchung's
        /// video file; then, if a camera is active, it moves Stop to Start, Start to Pause, and
        /// Pause or AutoPause back to Start. Without a camera it tries to power one (EasyTab) or
        /// shows a message.
        /// </summary>
        public void RecordPauseToggle()
        {
            // A finished Untersuchung or a running Dispose only logs and changes nothing.
            if (_isDisposing || UntersuchungViewModel?.UntersuchungFertig == true)
            {
                Global.State.Logger.Add($"Fehler beim Video Record: _isDisposing == true || UntersuchungViewModel?.UntersuchungFertig == true");
                return;
            }
            // Without the local data root, the call does nothing.
            if (Directory.Exists(Global.Paths.LOCAL_ROOT))
            {
                // Initialisation happens once per instance until Dispose resets the flag.
                if (!_videoRecordInitialized)
                {
                    if (UntersuchungViewModel != null)
                    {
                        // An existing non-empty video file stops the call entirely, so it is never
                        // overwritten.
                        if (!CheckVideoFileExists())
                        {
                            if (_videoRecord != null)
                            {
                                // A CamFlexHD switches to Haltebetrieb before recording starts.
                                if (IsCamFlexHD)
                                    Haltebetrieb();

                                // The recorder's idle countdown reports through SetAutoPauseTime;
                                // zero or less triggers AutoPause.
                                _videoRecord.AutoPauseIn += SetAutoPauseTime;

                                // MPEG-4 container with RGB32 frames, high quality, the Autopause
                                // setting and the live provider's map.
                                _videoRecord.InitRecord(VideoContainerFormat.MPEG4,
                                    VideoFrameFormat.RGB32, VideoQuality.High,
                                    CamEasy.Properties.Settings.Default.Autopause, null, null, Global.State.LiveVideoProviderManager.Map);

                                string destinationMP4Filename = UntersuchungViewModel.VideoDateiNamePlayer;
                                _videoRecord.SetFileName(destinationMP4Filename, -1);

                                Global.State.Logger.Add(destinationMP4Filename);

                                //testen ob video wirklich erstellt wurde ...
                                 var timerVideoSize = new System.Timers.Timer() {AutoReset = false, Interval = 10000} ;
                                 timerVideoSize.Elapsed += VideoSizeTimer_Elapsed;
                                 timerVideoSize.Start();
                                 // From now on the recorder's frame numbers reach the live
                                 // provider.
                                 _videoRecord.FrameNrChanged += _videoRecord_FrameNrChanged;
                                 _videoRecordInitialized = true;

                                // The surface camera is disabled once recording is set up.
                                IsSurfaceKameraEnabled = false;
                            }
                            else
                            {
                                Global.State.Logger.Add($"Fehler beim Video Record: _videoRecord == null");
                            }
                        }
                        else
                        {
                            Global.State.Logger.Add($"Fehler beim Video Record: CheckVideoFileExists() == true");
                            return;
                        }
                    }
                    else
                    {
                        Global.State.Logger.Add($"Fehler beim Video Record: UntersuchungViewModel == null");
                    }
                }
                // No active camera: the surface camera is turned off; on the EasyTab power-on
                // starts and a retry handler calls this method again once a picture arrives.
                if (!GetIsAnyKameraAktiv)
                {
                    Global.State.Logger.Add($"Fehler beim Video Record: Kamera war inaktiv");
                    DeaktiviereSurfaceKamera();
                    if (IsEasyTab)
                    {
                        if (_timerStromAn == null)
                        {
                            _timerStromAn = new System.Timers.Timer(1000);
                            _timerStromAn.Elapsed += _timerStromAn_Elapsed;
                        }
                        // Like the AddRohrAnfang retry, a handler is added on each call and
                        // removes itself on success or timeout.
                        _timerStromAn.Elapsed += _timerStromAn_RecordPauseToggle_Elapsed;
                        buttonStromAnAus();
                    }
                    else
                        ShowKameraMeldung();
                }
                else
                {
                    // With no Untersuchung nothing changes, but CanStarteUntersuchung is still
                    // raised.
                    if (UntersuchungViewModel != null)
                        switch (UntersuchungViewModel.Mode)
                        {
                            // Stop starts the recording only when initialisation succeeded;
                            // otherwise it only logs.
                            case UntersuchungMode.Stop:
                                if (_videoRecordInitialized)
                                    StarteRecord();
                                else
                                {
                                    Global.State.Logger.Add($"Fehler beim Video Record: _videoRecordInitialized == false");
                                }
                                break;

                            case UntersuchungMode.Start:
                                PauseRecord();
                                break;

                            case UntersuchungMode.Pause:
                            case UntersuchungMode.AutoPause:
                                FortsetzenRecord();
                                break;
                        }
                }

                NotifyOfPropertyChange(() => CanStarteUntersuchung);
            }
        }

        /// <summary>
        /// A file counts only if it exists and has at least one byte; a missing or zero-byte file
        /// allows a new recording.
        /// </summary>
        private bool CheckVideoFileExists()
        {
            var fileInfo = new FileInfo(UntersuchungViewModel.VideoDateiNamePlayer);
            if (fileInfo.Exists && fileInfo.Length > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Ten seconds after initialisation, a missing or empty video file is logged and reported
        /// to the user.
        /// </summary>
        private void VideoSizeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (CheckVideoFileExists())
                return;
            Global.State.Logger.Add($"Fehler beim Video Record: "+UntersuchungViewModel.VideoDateiNamePlayer + " ist leer/nicht vorhanden");
            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s629"));
        }

        /// <summary>
        /// Retry hook for RecordPauseToggle, on the same pattern as
        /// _timerStromAn_AddRohranfang_Elapsed.
        /// </summary>
        private void _timerStromAn_RecordPauseToggle_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Global.State.LiveVideoProviderManager.AnyLiveBild)
            {
                RecordPauseToggle();
                _timerStromAn.Elapsed -= _timerStromAn_RecordPauseToggle_Elapsed;
            }
            else
            {
                if (_timerCount >= _maxTimerCount)
                {
                    _timerStromAn.Elapsed -= _timerStromAn_RecordPauseToggle_Elapsed;
                }
            }
        }

        /// <summary>
        /// Called by the recorder's countdown, possibly off the UI thread. Positive values are
        /// ignored; zero or less moves the recording to AutoPause on the dispatcher.
        /// </summary>
        private void SetAutoPauseTime(int sec)
        {
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, (NoArgDelegate)(() =>
            {
                if (sec <= 0)
                {
                    AutoPauseRecord();
                }
            }));
        }

        /// <summary>
        /// Informs the user that recording or adding needs a camera; both checked states are
        /// appended to the text.
        /// </summary>
        private void ShowKameraMeldung()
        {
            var kameraVorhanden = false;
            if (_mainViewModel.HardwareManager?.PeripherieBus?.KameraRenveno != null)
                kameraVorhanden = true;

            var meldungViewModel = new MeldungViewModel();
            meldungViewModel.ShowWindow = true;
            meldungViewModel.MeldungTyp = MELDUNG_TYP.INFO;
            meldungViewModel.Message = pelriRel.App.GetResourceString("s411") + GetIsAnyKameraAktiv + " " + kameraVorhanden;
            Global.Overlay.ShowGlobalOverlay(meldungViewModel);
        }

        /// <summary>
        /// Starts a new recording: shows the OSD with the project and Kante data, starts the
        /// recorder, turns on the flash for HD models other than K28HD, and marks the video of the
        /// Kante as created.
        /// </summary>
        private void StarteRecord()
        {
            bool nachtraeglichEinschreiben = false;
            if (_mainViewModel.ProjektViewModel.SelectedProject != null && _mainViewModel.ProjektViewModel.SelectedProject.IsNachträglichEinschreiben)
                nachtraeglichEinschreiben = true;

            // The OSD gets the label/value list and the PushBuddy number read from the feed
            // manager.
            List<DictionaryEntry> keys = GetEigenschaftenÜbersicht();
            string pushBuddyNummer = PushBuddyManager.PushBuddyNummer;

            Global.OSD.AddOSD(nachtraeglichEinschreiben, keys, pushBuddyNummer);
            _videoRecord.ResetAutoPause();
            _videoRecord.StartRecord();
            // K28HD is the one model without flash.
            if (IsK50HD || IsK61HD || IsCamFlexHD || IsK70HD || IsK35HD)
                StarteBlitzlicht();
            UntersuchungViewModel.Mode = UntersuchungMode.Start;
            // After this, UntersuchungAbschließen stops and closes the video.
            _untersuchungManager.KanteVideoAngelegt();
        }

        /// <summary>
        /// Builds the OSD lines as label/value pairs in a fixed order: Kante, Ort, Straße,
        /// Auftragnehmer, Inspekteur, Nutzung, Material, Durchmesser and direction. It needs a
        /// selected project and Kante.
        /// </summary>
        public List<DictionaryEntry> GetEigenschaftenÜbersicht()
        {
            ProjektInfoViewModel projektInfoViewModel = _mainViewModel.ProjektViewModel.SelectedProject;
            KanteInfoViewModel kanteInfoViewModel = _mainViewModel.KanteViewModel.SelectedKante;
            List<DictionaryEntry> keys = new List<DictionaryEntry>();

            string LOsdKante, LOsdOrt, LOsdStraße, LOsdAuftragnehmer, LOsdInspekteur, LOsdNutzung, LOsdMaterial, LOsdDruchmesser, LOsdInFließrichtung;
            LOsdKante = pelriRel.App.GetResourceString("s1965");
            string strKante = kanteInfoViewModel.Name;
            // A pair is added only when its label resource is non-empty; the value may be null,
            // e.g. a Kante without Nutzung.
            if (!String.IsNullOrEmpty(LOsdKante)) keys.Add(new DictionaryEntry(LOsdKante, strKante));
            LOsdOrt = pelriRel.App.GetResourceString("s469");
            string strOrt = projektInfoViewModel.Ort;
            if (!String.IsNullOrEmpty(LOsdOrt)) keys.Add(new DictionaryEntry(LOsdOrt, strOrt));
            LOsdStraße = pelriRel.App.GetResourceString("s048");
            string strStraße = projektInfoViewModel.Strasse;
            if (!String.IsNullOrEmpty(LOsdStraße)) keys.Add(new DictionaryEntry(LOsdStraße, strStraße));
            LOsdAuftragnehmer = pelriRel.App.GetResourceString("s470");
            string strAuftragnehmer = projektInfoViewModel.Auftragnehmer;
            if (!String.IsNullOrEmpty(LOsdAuftragnehmer)) keys.Add(new DictionaryEntry(LOsdAuftragnehmer, strAuftragnehmer));
            LOsdInspekteur = pelriRel.App.GetResourceString("s429");
            string strInspekteur = projektInfoViewModel.Inspekteur;
            if (!String.IsNullOrEmpty(LOsdInspekteur)) keys.Add(new DictionaryEntry(LOsdInspekteur, strInspekteur));
            LOsdNutzung = pelriRel.App.GetResourceString("s1150");
            string strNutzung = kanteInfoViewModel.Nutzung?.Bezeichnung;
            if (!String.IsNullOrEmpty(LOsdNutzung)) keys.Add(new DictionaryEntry(LOsdNutzung, strNutzung));
            LOsdMaterial = pelriRel.App.GetResourceString("s687");
            string strMaterial = kanteInfoViewModel.Material?.Bezeichnung;
            if (!String.IsNullOrEmpty(LOsdMaterial)) keys.Add(new DictionaryEntry(LOsdMaterial, strMaterial));
            LOsdDruchmesser = pelriRel.App.GetResourceString("s289");
            string strDurchmesser = kanteInfoViewModel.Durchmesser;
            if (!String.IsNullOrEmpty(LOsdDruchmesser)) keys.Add(new DictionaryEntry(LOsdDruchmesser, strDurchmesser));
            LOsdInFließrichtung = pelriRel.App.GetResourceString("s1472");
            string strInFließrichtung;
            // Only an explicit true gives the first direction text; false and unset both give the
            // second.
            if (kanteInfoViewModel.Untersuchung.IsInFließrichtung == true)
                strInFließrichtung = pelriRel.App.GetResourceString("s282");
            else
                strInFließrichtung = pelriRel.App.GetResourceString("s283");
            if (!String.IsNullOrEmpty(LOsdInFließrichtung)) keys.Add(new DictionaryEntry(LOsdInFließrichtung, strInFließrichtung));

            return keys;
        }

        /// <summary>
        /// Resumes recording: flash on for the HD models, idle countdown reset, push source
        /// restarted and Mode set to Start.
        /// </summary>
        private void FortsetzenRecord()
        {
            if (IsK50HD || IsK61HD || IsCamFlexHD || IsK70HD || IsK35HD)
                StarteBlitzlicht();

            _videoRecord.ResetAutoPause();

            _videoRecord.StartPushSource();
            UntersuchungViewModel.Mode = UntersuchungMode.Start;
        }

        /// <summary>
        /// Stops feeding frames without closing the file and marks the mode as AutoPause. Position
        /// changes and ResetAutoPause resume it.
        /// </summary>
        private void AutoPauseRecord()
        {
            _videoRecord.StopPushSource();

            if (UntersuchungViewModel != null)
            {
                UntersuchungViewModel.Mode = UntersuchungMode.AutoPause;
            }
        }

        /// <summary>
        /// Manual pause. Unlike AutoPause, a position change does not resume it; it expects a
        /// loaded Untersuchung.
        /// </summary>
        private void PauseRecord()
        {
            _videoRecord.StopPushSource();
            UntersuchungViewModel.Mode = UntersuchungMode.Pause;
        }

        /// <summary>
        /// Passes each recorded frame number to the live provider.
        /// </summary>
        private void _videoRecord_FrameNrChanged(long frameNr, double? imageDiffFactor)
        {
            Global.State.LiveVideoProviderManager.SetFrameNr(frameNr);
        }

        /// <summary>
        /// The Blitz button shows selected whenever recording starts the flash.
        /// </summary>
        private void StarteBlitzlicht()
        {
            BlitzColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
            _hardwareManager.StarteBlitzlicht();
        }

        /// <summary>
        /// Called for each position change. With a live picture it resumes an AutoPause on the
        /// dispatcher and, while recording, queues a position entry whenever the value moved by at
        /// least 0.1 from the last queued one.
        /// </summary>
        private void HardwareManager_StationierungChanged(decimal obj)
        {
            if (_liveViewModel?.LiveVideoProviderManager?.AnyLiveBild == true)
            {
                // Dispatched so that the recording state changes on the UI thread; here a finished
                // or disposing Untersuchung only logs.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (NoArgDelegate)(() =>
                    {
                        if (UntersuchungViewModel?.UntersuchungFertig == true || _isDisposing)
                        {
                            if (UntersuchungViewModel?.Mode == UntersuchungMode.AutoPause)
                                Global.State.Logger.Add($"Fehler beim Video Record: UntersuchungFertig == {UntersuchungViewModel?.UntersuchungFertig} , _isDisposing: {_isDisposing}");
                        }
                        else
                        {
                            if (UntersuchungViewModel?.Mode == UntersuchungMode.AutoPause)
                                RecordPauseToggle();
                        }

                        _videoRecord?.ResetAutoPause();
                    }));

                // The comparison uses the last queued position, not the last reported one, so slow
                // movement still adds an entry every 0.1: after 5.0, 5.05 is skipped and 5.12 is
                // queued.
                decimal last = _letzteVideoPosStationierung;

                if (UntersuchungViewModel != null && !UntersuchungViewModel.UntersuchungFertig &&
                    UntersuchungViewModel.Mode == UntersuchungMode.Start &&
                    Math.Abs(last - obj) >= new decimal(1, 0, 0, false, 1))
                {
                    try
                    {
                        // Updated before queuing, so a failed enqueue still counts as the last
                        // position.
                        last = obj;
                        _letzteVideoPosStationierung = obj;
                        var res = _videoRecord?.GetFrameNr();
                        // Written by DoWorkVideoPos to videoPos.cpd in the Untersuchung folder.
                        // With no recorder, res.Value throws and the catch below swallows it.
                        _videoPosListe.Enqueue(new VideoPosEintrag()
                        {
                            DateiPfad = Path.Combine(Global.Paths.LOCAL_ROOT, UntersuchungViewModel.SpeicherPfad, "videoPos.cpd"),
                            FrameNr = res.Value,
                            Stationierung = obj
                        });

                        // Tracks the farthest position; a drop of 1 or more from it counts as
                        // turning back: maximum 23.4 and current 22.4 trigger it.
                        if (obj > _groessteStationierung)
                        {
                            _groessteStationierung = obj;
                        }
                        else if (obj + decimal.One <= _groessteStationierung && !_rohrendeMeldungGezeigt)
                        {
                            // Set before the ENDE check, so the prompt is considered once per
                            // Untersuchung even if an ENDE or ABBRUCH entry already exists.
                            _rohrendeMeldungGezeigt = true;

                            // Wenn die Stationierung wieder um 1 m abnimmt, dann wird nachgefragt, ob die Feststellung für das Rohrende vergessen wurde
                            FeststellungInfoViewModel feststellungInfoViewModel = UntersuchungViewModel.Feststellungen.Where(f => f.FeststellungTyp == FESTSTELLUNG_TYP.ENDE || f.FeststellungTyp == FESTSTELLUNG_TYP.ABBRUCH).FirstOrDefault();
                            if (feststellungInfoViewModel == null)
                            {
                                _rohrendeVergessenVM = new MeldungViewModel { ShowWindow = true, Message = pelriRel.App.GetResourceString("s2753"), MeldungTyp = MELDUNG_TYP.INFO, ShowCheckbox = false };
                                Global.Overlay.ShowGlobalOverlay(_rohrendeVergessenVM);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The live provider reports each new frame; before initialisation the recorder is not
        /// involved.
        /// </summary>
        private void LiveVideoProviderManager_FrameChanged()
        {
            if (_videoRecordInitialized)
            {
                _videoRecord.SetFrameChanged();
            }
        }

        #endregion

        /// <summary>
        /// Catalogue cancel: resumes a manual pause, puts a CamFlexHD back into Haltebetrieb or
        /// other non-K70 HD cameras into measuring mode, then closes the child. The other cancel
        /// handlers follow the same sequence.
        /// </summary>
        private void SchadenskatalogViewModel_AbbruchFeststellung()
        {

            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();
            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();

                }
            }
            DisposeSchadenskatalogViewModel();
        }

        /// <summary>
        /// Stores a catalogue entry. The clock range is appended to the text, e.g. down 3 and up 5
        /// add " 3 - 5 " plus the clock label; down 0 adds a single space.
        /// </summary>
        private void SchadenskatalogViewModel_FeststellungChanged(string feststellungText, int uhrzeitDown, int? uhrzeitUp, FileInfo fotoName)
        {
            string lFotoName = "";
            if (fotoName != null)
            {
                lFotoName = fotoName.FullName;
            }

            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                VonUhrzeit = uhrzeitDown,
                BisUhrzeit = uhrzeitUp,
                FeststellungTyp = FESTSTELLUNG_TYP.FESTSTELLUNG,
                FotoName = lFotoName,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = feststellungText,
                Stationierung = _hardwareManager.GetStationierung(),
                ErstellungsDatum = DateTime.Now
            };

            string uhrAusgabe = " ";
            if (uhrzeitDown > 0)
            {
                if (uhrzeitUp != null)
                {
                    uhrAusgabe = " " + uhrzeitDown + " - " + uhrzeitUp + " " + pelriRel.App.GetResourceString("s678");
                }
                else
                {
                    uhrAusgabe = " " + uhrzeitDown + " " + pelriRel.App.GetResourceString("s678");
                }
            }

            feststellungInfo.FeststellungText = feststellungInfo.FeststellungText + uhrAusgabe;

            // Saved before the OSD shows the text; the save is not awaited.
            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            Save();

            AddFeststellung(feststellungInfo.FeststellungText);

            // The recording resumes from both Pause and AutoPause after the entry.
            if (UntersuchungViewModel.Mode == UntersuchungMode.Pause || UntersuchungViewModel.Mode == UntersuchungMode.AutoPause)
                RecordPauseToggle();

            // Same camera mode reset as in the cancel handlers.
            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();

                }
            }

            DisposeSchadenskatalogViewModel();

        }

        #region Feststellungen


        /// <summary>
        /// Stores the ANFANG entry at the given Stationierung rather than the hardware's. A
        /// Fallrohr is marked with VonUhrzeit -1.
        /// </summary>
        private void AnfangFeststellungAnlegen(decimal stationierung, FileInfo fileName, bool isFallrohr)
        {
            int? VonUhrzeit = null;

            if (isFallrohr)
                VonUhrzeit = -1;

            // If not recording, the toggle moves the state on: Stop starts the first recording,
            // Pause or AutoPause resumes.
            if (UntersuchungViewModel.Mode != UntersuchungMode.Start)
                RecordPauseToggle();

            string lFotoName = "";
            if (fileName != null)
            {
                lFotoName = fileName.FullName;
            }

            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                FeststellungTyp = FESTSTELLUNG_TYP.ANFANG,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = pelriRel.App.GetResourceString("s108"),
                Stationierung = stationierung,
                ErstellungsDatum = DateTime.Now,
                FotoName = lFotoName,
                VonUhrzeit = VonUhrzeit
            };

            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            Save();

            AddFeststellung(feststellungInfo.FeststellungText);
            DisposeRohranfangViewModel();
        }

        private void EndeFeststellungAnlegen()
        {
            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                FeststellungTyp = FESTSTELLUNG_TYP.ENDE,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = pelriRel.App.GetResourceString("s113"),
                Stationierung = _hardwareManager.GetStationierung(),
                ErstellungsDatum = DateTime.Now
            };

            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            AddFeststellung(feststellungInfo.FeststellungText);
        }



        /// <summary>
        /// Rohrende confirmed: closes the child, adds the ENDE entry, relieves a CamFlexHD and lets
        /// MainViewModel close the Untersuchung. No save is started here.
        /// </summary>
        private async void RohrendeViewModel_RohrendeChanged(FileInfo fotoName)
        {
            // Closed first, so IsFunctionChosen is already false while the entry is added.
            DisposeRohrendeViewModel();
            string lFotoName = "";
            if (fotoName != null)
            {
                lFotoName = fotoName.FullName;
            }

            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                FeststellungTyp = FESTSTELLUNG_TYP.ENDE,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = pelriRel.App.GetResourceString("s113"),
                Stationierung = _hardwareManager.GetStationierung(),
                ErstellungsDatum = DateTime.Now,
                FotoName = lFotoName
            };

            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            AddFeststellung(feststellungInfo.FeststellungText);

            var k = HardwareManager?.PeripherieBus?.KameraRenveno as KameraRenvenoCamFlexHD;
            if (k != null)
            {
                if (!k.IsEntlasten)
                    Entlasten();
            }
            // Awaited, so exceptions from closing surface in this async void method.
            await _mainViewModel.ForceUntersuchungAbschließen();
        }

        /// <summary>
        /// Same flow as the Rohrende handler, with an ABBRUCH entry.
        /// </summary>
        private async void InspektionAbbruchViewModel_InspektionAbbruchChanged(FileInfo fotoName)
        {
            DisposeInspektionAbbruchViewModel();
            string lFotoName = "";
            if (fotoName != null)
            {
                lFotoName = fotoName.FullName;
            }

            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                FeststellungTyp = FESTSTELLUNG_TYP.ABBRUCH,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = pelriRel.App.GetResourceString("s1129"),
                Stationierung = _hardwareManager.GetStationierung(),
                ErstellungsDatum = DateTime.Now,
                FotoName = lFotoName
            };

            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            AddFeststellung(feststellungInfo.FeststellungText);

            var k = HardwareManager?.PeripherieBus?.KameraRenveno as KameraRenvenoCamFlexHD;
            if (k != null)
            {
                if (!k.IsEntlasten)
                    Entlasten();
            }
            await _mainViewModel.ForceUntersuchungAbschließen();
        }

        /// <summary>
        /// Stores an ABZWEIG entry. The text joins the label, diameter, angle and clock position
        /// with ", " or spaces depending on which parts are present, e.g. label, "150" and "45°" at
        /// clock 3 give the label then ", 150, 45°, 3 " and the clock label when
        /// GetRichtungAusUhrzeit returns text.
        /// </summary>
        private void AbzweigViewModel_AbzweigDurchmesserChanged(string grad, string durchmesser, int uhrzeit, FileInfo fotoName)
        {
            string lFotoName = "";
            if (fotoName != null)
            {
                lFotoName = fotoName.FullName;
            }
            string winkelEinheit = Global.Hilfsklasse.GetRichtungAusUhrzeit(uhrzeit);

            string leerZeichen1 = " ";
            string leerzeichen2 = " ";
            string leerZeichen3 = " ";
            // The separator before the diameter is ", " only when one is given; a missing angle
            // leaves a single space.
            if (!String.IsNullOrEmpty(durchmesser))
                leerZeichen3 = ", ";
            if (!String.IsNullOrEmpty(grad) && durchmesser != null)
                leerZeichen1 = ", ";
            if (!String.IsNullOrEmpty(winkelEinheit))
                leerzeichen2 = ", ";

            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                Durchmesser = durchmesser,
                Winkel = ParseWinkel(grad),
                VonUhrzeit = uhrzeit,
                FeststellungTyp = FESTSTELLUNG_TYP.ABZWEIG,
                FotoName = lFotoName,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = pelriRel.App.GetResourceString("s111") + leerZeichen3 + durchmesser + leerZeichen1 + grad + leerzeichen2,
                Stationierung = _hardwareManager.GetStationierung(),
                ErstellungsDatum = DateTime.Now
            };

            string uhrAusgabe = "";
            string strUhr = pelriRel.App.GetResourceString("s678");
            // A clock position of 0 adds nothing.
            if (uhrzeit > 0)
            {
                uhrAusgabe = uhrAusgabe + uhrzeit + " " + strUhr;
            }

            feststellungInfo.FeststellungText = feststellungInfo.FeststellungText + uhrAusgabe;

            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            Save();

            AddFeststellung(feststellungInfo.FeststellungText);

            // Only AutoPause is resumed here, not a manual Pause.
            if (UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.AutoPause)
                RecordPauseToggle();

            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }
            DisposeAbzweigViewModel();
        }

        /// <summary>
        /// Stores a KNICK entry with the same text and clock scheme as Abzweig, without a diameter.
        /// </summary>
        private void BogenViewModel_BogenWinkelChanged(string grad, int uhrzeit, FileInfo fotoName)
        {
            string lFotoName = "";
            if (fotoName != null)
            {
                lFotoName = fotoName.FullName;
            }

            string winkelEinheit = Global.Hilfsklasse.GetRichtungAusUhrzeit(uhrzeit);
            string leerZeichen1 = " ";
            string leerzeichen2 = " ";
            if (!String.IsNullOrEmpty(grad))
                leerZeichen1 = ", ";
            if (!String.IsNullOrEmpty(winkelEinheit))
                leerzeichen2 = ", ";

            // Converted through ParseWinkel, so "22.5°" becomes 22.5 and an empty angle becomes 0.
            var winkelDouble = ParseWinkel(grad);
            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                Winkel = winkelDouble,
                VonUhrzeit = uhrzeit,
                FeststellungTyp = FESTSTELLUNG_TYP.KNICK,
                FotoName = lFotoName,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = pelriRel.App.GetResourceString("s112") + leerZeichen1 + grad + leerzeichen2,
                Stationierung = _hardwareManager.GetStationierung(),
                ErstellungsDatum = DateTime.Now
            };

            string uhrAusgabe = "";
            string strUhr = pelriRel.App.GetResourceString("s678");

            if (uhrzeit > 0)
            {
                uhrAusgabe = uhrAusgabe + uhrzeit + " " + strUhr;
            }

            feststellungInfo.FeststellungText = feststellungInfo.FeststellungText + uhrAusgabe;

            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            Save();

            AddFeststellung(feststellungInfo.FeststellungText);
            if (UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.AutoPause)
                RecordPauseToggle();

            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;

            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }
            DisposeBogenViewModel();
        }

        private static double ParseWinkel(string grad)
        {
            var wert = (grad ?? "").Replace("°", "").Replace(".", ",").Trim();
            if (wert.Length == 0)
                return 0d;
            return Convert.ToDouble(wert, new CultureInfo("de-DE"));
        }

        /// <summary>
        /// Rohranfang confirmed: measuring mode for non-K70 HD cameras, the chosen direction is
        /// stored, the entry is added, and then the hardware and OSD take the given Stationierung.
        /// </summary>
        private void RohranfangViewModel_RohranfangStationierungChanged(decimal stationierung, FileInfo fotoName, bool inFließrichtung, bool isFallrohr)
        {
            var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
            if (renvenoHD != null && !(renvenoHD is KameraRenvenoK70HD))
                renvenoHD.SetzeVermessenModus();

            UntersuchungViewModel.IsInFließrichtung = inFließrichtung;
            AnfangFeststellungAnlegen(stationierung, fotoName, isFallrohr);

            // Runs after the entry was created, so later entries measure from this position.
            _hardwareManager.SetStationierung(stationierung);
            Global.OSD.SetStationierung(stationierung);
        }

        /// <summary>
        /// Cancel handler of the Rohrende child, same sequence as the catalogue cancel.
        /// </summary>
        private void RohrendeViewModel_AbbruchRohrende()
        {
            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();

            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }
            DisposeRohrendeViewModel();
        }

        /// <summary>
        /// Cancel handler of the InspektionAbbruch child.
        /// </summary>
        private void InspektionAbbruchViewModel_AbbruchInspektionAbbruch()
        {

            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();
            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }
            DisposeInspektionAbbruchViewModel();
        }

        /// <summary>
        /// Cancel handler of the Abzweig child; RemoveViewModels also calls it during Dispose.
        /// </summary>
        private void AbzweigViewModel_AbbruchAbzweig()
        {

            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();
            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }

            DisposeAbzweigViewModel();
        }

        /// <summary>
        /// Rohranfang cancel: no CamFlexHD branch, only measuring mode for non-K70 HD cameras.
        /// </summary>
        private void RohranfangViewModel_AbbruchRohranfang()
        {
            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();
            var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
            if (renvenoHD != null && !(renvenoHD is KameraRenvenoK70HD))
                renvenoHD.SetzeVermessenModus();

            DisposeRohranfangViewModel();
        }

        /// <summary>
        /// Cancel handler of the Bogen child; RemoveViewModels also calls it.
        /// </summary>
        private void BogenViewModel_AbbruchBogen()
        {
            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();
            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }
            DisposeBogenViewModel();
        }

        /// <summary>
        /// Stores a laser measurement as an entry. Chosen and measured diameter give the s289
        /// label, the chosen value with "mm", and the s2627 label with the measured value in
        /// brackets, e.g. 150 and 147.6 read "150mm" and "148mm"; width and height give
        /// "300mm/200mm"; otherwise the text stays empty.
        /// </summary>
        private void LasermessungFeststellungViewModel_OkChanged(double? rohrInnenDurchmesserGemessen, double? rohrInnenDurchmesserGewählt, FileInfo fotoName, double? rohrGemessenBreite, double? rohrGemessenHöhe)
        {
            string lFotoName = "";
            if (fotoName != null)
            {
                lFotoName = fotoName.FullName;
            }

            string lOSDDurchmesser = String.Empty;

            // The diameter pair wins over width and height when both are present.
            if (rohrInnenDurchmesserGewählt != null && rohrInnenDurchmesserGemessen != null)
            {
                lOSDDurchmesser = pelriRel.App.GetResourceString("s289") + " " + rohrInnenDurchmesserGewählt.Value.ToString("F0") + "mm (" + pelriRel.App.GetResourceString("s2627") + " " + rohrInnenDurchmesserGemessen.Value.ToString("F0") + "mm)";
            }
            else if (rohrGemessenBreite != null && rohrGemessenHöhe != null)
            {
                lOSDDurchmesser = pelriRel.App.GetResourceString("s2627") + " " + rohrGemessenBreite.Value.ToString("F0") + "mm/" + rohrGemessenHöhe.Value.ToString("F0") + "mm";

            }

            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                FeststellungTyp = FESTSTELLUNG_TYP.FESTSTELLUNG,

                FotoName = lFotoName,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = lOSDDurchmesser,
                Stationierung = _hardwareManager.GetStationierung(),
                ErstellungsDatum = DateTime.Now
            };

            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            Save();

            AddFeststellung(feststellungInfo.FeststellungText);

            DisposeLasermessungViewModel();
        }

        private void TextTastaturViewModel_TextEingabeAbbruch()
        {
            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();
            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }
            DisposeTextTastaturViewModel();
        }

        /// <summary>
        /// Keyboard finished: keeps the text for the later entry and opens the FreierText child
        /// with it as header. The keyboard handlers stay attached, and IsFunctionChosen stays true.
        /// </summary>
        private void TextTastaturViewModel_TextEingabeFertig(string text)
        {
            _freierTextFeststellung = text;
            FreierTextViewModel = new FreierTextViewModel(UntersuchungViewModel.SpeicherPfad);
            FreierTextViewModel.HeaderName = text;
            FreierTextViewModel.AbbruchFeststellung += FreierTextViewModel_AbbruchFeststellung;
            FreierTextViewModel.FeststellungChanged += FreierTextViewModel_FeststellungChanged;
        }

        /// <summary>
        /// Stores the free-text entry. From clock 3 to 5 the text ends with ", 3 - 5 " plus the
        /// clock label, a single clock position gives ", 3 " plus the label, and clock 0 adds one
        /// space.
        /// </summary>
        private void FreierTextViewModel_FeststellungChanged(int uhrzeitVon, int? uhrzeitBis, FileInfo fotoName)
        {
            string lFotoName = "";
            if (fotoName != null)
            {
                lFotoName = fotoName.FullName;
            }

            FeststellungInfo feststellungInfo = new FeststellungInfo
            {
                VonUhrzeit = uhrzeitVon,
                BisUhrzeit = uhrzeitBis,
                FeststellungTyp = FESTSTELLUNG_TYP.FESTSTELLUNG,
                FotoName = lFotoName,
                FrameNr = _videoRecord.GetFrameNr(),
                FeststellungText = _freierTextFeststellung,
                Stationierung = _hardwareManager.GetStationierung(),
                ErstellungsDatum = DateTime.Now
            };

            string uhrAusgabe = " ";
            string strUhr = pelriRel.App.GetResourceString("s678");
            if (uhrzeitVon > 0)
            {
                uhrAusgabe = ", ";
                if (uhrzeitBis != null)
                {
                    uhrAusgabe = uhrAusgabe + uhrzeitVon + " - " + uhrzeitBis + " " + strUhr;
                }
                else
                {
                    uhrAusgabe = uhrAusgabe + uhrzeitVon + " " + strUhr;
                }
            }

            feststellungInfo.FeststellungText = feststellungInfo.FeststellungText + uhrAusgabe;

            var feststellungInfoViewModel = new FeststellungInfoViewModel(feststellungInfo);
            UntersuchungViewModel.Feststellungen.Add(feststellungInfoViewModel);
            UntersuchungViewModel.SetHasChanges();
            SelectedFeststellung = feststellungInfoViewModel;
            Save();

            AddFeststellung(feststellungInfo.FeststellungText);
            // Toggled without checking the mode, so the recording moves to the next state
            // RecordPauseToggle chooses for the current Mode.
            RecordPauseToggle();

            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }
            DisposeFreierTextViewModel();
        }

        /// <summary>
        /// Cancel of the free-text child; RemoveViewModels also calls it.
        /// </summary>
        private void FreierTextViewModel_AbbruchFeststellung()
        {
            if (!_isDisposing && UntersuchungViewModel != null && UntersuchungViewModel.Mode == UntersuchungMode.Pause)
                RecordPauseToggle();
            var k = HardwareManager.PeripherieBus.KameraRenveno as IKameraCamFlexHD;
            if (k != null)
            {
                if (!k.IsHaltebetrieb)
                    Haltebetrieb();
            }
            else
            {
                if (!(HardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoK70HD))
                {
                    var renvenoHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoHD;
                    renvenoHD?.SetzeVermessenModus();
                }
            }

            DisposeFreierTextViewModel();
        }
        #endregion

        #region PanelControlKamera

        /// <summary>
        /// Shows the busy message, reusing one instance. IsStromAnStromAusEnabled closes it when
        /// the power buttons are enabled again.
        /// </summary>
        public void KameraBeschäftigt()
        {
            if (_kameraBeschäftigtViewModel == null)
            {
                _kameraBeschäftigtViewModel = new MeldungViewModel();
            }
            _kameraBeschäftigtViewModel.ShowWindow = true;
            _kameraBeschäftigtViewModel.Message = pelriRel.App.GetResourceString("s1868") + Environment.NewLine + pelriRel.App.GetResourceString("s2363");
            _kameraBeschäftigtViewModel.MeldungTyp = MELDUNG_TYP.INFO;

            Global.Overlay.ShowGlobalOverlay(_kameraBeschäftigtViewModel);
        }

        public void KameraBeschäftigtRechts()
        {
            KameraBeschäftigt();
        }
        #endregion

        /// <summary>
        /// Finishes the Untersuchung: creates the report view model, stops and closes the video if
        /// one was created, marks it finished and saves. Dispose follows in every case.
        /// </summary>
        public void UntersuchungAbschließen()
        {
            if (UntersuchungViewModel != null)
            {
                BerichtAnlegen();

                // Without a created video, only the report and Dispose run; UntersuchungFertig
                // stays unchanged.
                if (_untersuchungManager.IsKanteVideoAngelegt())
                {
                    UntersuchungViewModel.Mode = UntersuchungMode.Pause;
                    _videoRecord.StopRecordEasy();
                    _videoRecord.FrameNrChanged -= _videoRecord_FrameNrChanged;
                    UntersuchungViewModel.UntersuchungFertig = true;
                    NotifyOfPropertyChange(() => CanStarteUntersuchung);
                    Save();
                }
            }
            // Also reached with no Untersuchung loaded.
            Dispose();
        }

        /// <summary>
        /// Returns the manager's save task, or a completed task when there is nothing to save.
        /// </summary>
        public Task Save()
        {
            if (_untersuchungManager != null && UntersuchungViewModel != null)
                return _untersuchungManager.Save(UntersuchungViewModel);
            return Task.CompletedTask;
        }

        #region K-Linie

        /// <summary>
        /// Raises the light by 10 through SetLicht and shows the resulting value on the level bar.
        /// Limits are left to the light controller.
        /// </summary>
        public void LichtPlus()
        {
            if (_hardwareManager != null && _hardwareManager.PeripherieBus != null && _hardwareManager.PeripherieBus.KameraLicht != null)
            {
                _hardwareManager.PeripherieBus.KameraLicht.SetLicht(_hardwareManager.PeripherieBus.KameraLicht.Licht + 10, false);
                ChangeHelligkeitColor((int)_hardwareManager.PeripherieBus.KameraLicht.Licht);
            }
        }

        /// <summary>
        /// Lowers the light by 10 through the Licht setter and shows the result.
        /// </summary>
        public void LichtMinus()
        {
            if (_hardwareManager != null && _hardwareManager.PeripherieBus != null && _hardwareManager.PeripherieBus.KameraLicht != null)
            {
                _hardwareManager.PeripherieBus.KameraLicht.Licht -= 10;
                ChangeHelligkeitColor((int)_hardwareManager.PeripherieBus.KameraLicht.Licht);
            }
        }

        /// <summary>
        /// Zoom goes up in steps of 0.2 to at most 2. The bar shows (zoom - 1) * 100, so 1.4 shows
        /// 40, four segments.
        /// </summary>
        public void ZoomPlus()
        {
            if (_hardwareManager != null)
            {
                if (_hardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoHD kameraRenvenoHD)
                {
                    kameraRenvenoHD.Zoom += 0.2f;
                    if (kameraRenvenoHD.Zoom > 2f)
                        kameraRenvenoHD.Zoom = 2f;

                    kameraRenvenoHD.PublishZoomChanged();
                    ChangeHelligkeitColor((int)Math.Round((kameraRenvenoHD.Zoom - 1f) * 100));
                }
            }
        }

        /// <summary>
        /// Zoom goes down in steps of 0.2 to at least 1; zoom 1 shows an empty bar.
        /// </summary>
        public void ZoomMinus()
        {
            if (_hardwareManager != null)
            {
                if (_hardwareManager.PeripherieBus.KameraRenveno is KameraRenvenoHD kameraRenvenoHD)
                {
                    kameraRenvenoHD.Zoom -= 0.2f;
                    if (kameraRenvenoHD.Zoom < 1f)
                        kameraRenvenoHD.Zoom = 1f;

                    kameraRenvenoHD.PublishZoomChanged();
                    ChangeHelligkeitColor((int)Math.Round((kameraRenvenoHD.Zoom - 1) * 100));
                }
            }
        }

        /// <summary>
        /// Toggles the locator. The K35HD is switched on with 1, other locator cameras with 512,
        /// and 0 switches off.
        /// </summary>
        public void Ortung()
        {
            if (_hardwareManager != null && _hardwareManager.PeripherieBus != null)
            {
                if (_hardwareManager.PeripherieBus.KameraRenveno is IKameraOrtung kameraOrtung)
                {
                    if (!_ortungAn)
                    {
                        if (kameraOrtung is PeripherieBus.Contract.KameraRenvenoK35HD)
                            kameraOrtung.SetOrtung(1);
                        else
                        {
                            kameraOrtung.SetOrtung(512);
                        }

                        _ortungAn = true;
                        OrtungColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
                    }
                    else
                    {
                        kameraOrtung.SetOrtung(0);
                        _ortungAn = false;
                        OrtungColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];

                    }
                }
            }
        }

        /// <summary>
        /// Toggles the flash from the hardware's IsBlitzlicht state and colours the button to
        /// match.
        /// </summary>
        public void Blitzlicht()
        {
            if (_hardwareManager != null && _hardwareManager.PeripherieBus != null)
            {
                if (_hardwareManager.IsBlitzlicht)
                {
                    _hardwareManager.BeendeBlitzlicht();
                    BlitzColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                }
                else
                {
                    _hardwareManager.StarteBlitzlicht();
                    BlitzColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
                }
            }
        }

        /// <summary>
        /// CamFlexHD only: Entlasten, Haltebetrieb and Schwenkbetrieb exclude each other, so
        /// setting one clears the other two. The colours are refreshed even if the mode was already
        /// set.
        /// </summary>
        public void Entlasten()
        {
            if (_hardwareManager != null && _hardwareManager.PeripherieBus != null)
            {
                if (_hardwareManager.PeripherieBus.KameraRenveno is IKameraCamFlexHD kameraCamFlexHD)
                {
                    if (!kameraCamFlexHD.IsEntlasten)
                    {
                        kameraCamFlexHD.IsEntlasten = true;
                        kameraCamFlexHD.IsHaltebetrieb = false;
                        kameraCamFlexHD.IsSchwenkbetrieb = false;
                    }
                    AktualisiereCamflexView();
                }
            }
        }

        /// <summary>
        /// Switches the CamFlexHD to Schwenkbetrieb and clears the other two modes.
        /// </summary>
        public void Schwenkbetrieb()
        {
            if (_hardwareManager != null && _hardwareManager.PeripherieBus != null)
            {
                if (_hardwareManager.PeripherieBus.KameraRenveno is IKameraCamFlexHD kameraCamFlexHD)
                {
                    if (!kameraCamFlexHD.IsSchwenkbetrieb)
                    {
                        kameraCamFlexHD.IsSchwenkbetrieb = true;
                        kameraCamFlexHD.IsEntlasten = false;
                        kameraCamFlexHD.IsHaltebetrieb = false;

                    }
                    AktualisiereCamflexView();
                }
            }
        }

        /// <summary>
        /// Switches the CamFlexHD to Haltebetrieb and clears the other two modes.
        /// </summary>
        public void Haltebetrieb()
        {
            if (_hardwareManager != null && _hardwareManager.PeripherieBus != null)
            {
                if (_hardwareManager.PeripherieBus.KameraRenveno is IKameraCamFlexHD kameraCamFlexHD)
                {
                    if (!kameraCamFlexHD.IsHaltebetrieb)
                    {
                        kameraCamFlexHD.IsHaltebetrieb = true;
                        kameraCamFlexHD.IsEntlasten = false;
                        kameraCamFlexHD.IsSchwenkbetrieb = false;
                    }

                    AktualisiereCamflexView();
                }
            }
        }

        /// <summary>
        /// Colours the three mode buttons from the camera state. The checks run in the order
        /// Haltebetrieb, Entlasten, Schwenkbetrieb, so the first set mode wins; with none set the
        /// colours stay as they are.
        /// </summary>
        public void AktualisiereCamflexView()
        {
            if (_hardwareManager != null && _hardwareManager.PeripherieBus != null)
            {
                if (_hardwareManager.PeripherieBus.KameraRenveno is IKameraCamFlexHD kameraCamFlexHD)
                {
                    if (kameraCamFlexHD.IsHaltebetrieb)
                    {
                        EntlastenColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                        SchwenkbetriebColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                        HaltebetriebColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
                    }
                    else
                    {
                        if (kameraCamFlexHD.IsEntlasten)
                        {
                            EntlastenColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
                            SchwenkbetriebColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                            HaltebetriebColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                        }
                        else
                        {
                            if (kameraCamFlexHD.IsSchwenkbetrieb)
                            {
                                EntlastenColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                                SchwenkbetriebColor = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
                                HaltebetriebColor = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Measurement without an entry: the same dialogs as AddLasermessung, opened with true as
        /// last argument, with recording paused and resumed around them and no result stored.
        /// </summary>
        public async void Lasermessung()
        {
            if (_hardwareManager != null)
            {
                var hdLasermessungKamera = HardwareManager.PeripherieBus.KameraRenveno as IKameraHDLasermessung;
                var hdLasermessungKameraHD = HardwareManager.PeripherieBus.KameraRenveno as KameraRenvenoK70HD;
                bool wasRecording;
                if (hdLasermessungKameraHD != null)
                {
                    wasRecording = false;
                    if (UntersuchungViewModel != null)
                    {
                        if (UntersuchungViewModel.Mode == UntersuchungMode.Start)
                            wasRecording = true;

                        PauseRecord();
                    }

                    // K70HD is checked first, so it always uses the circle dialog even if it also
                    // offers IHDLasermessung.
                    var hdLasermessung = new HDLasermessungKreisViewModel(hdLasermessungKameraHD, Global.State.LiveVideoProviderManager.Lasermessung, _hardwareManager.JoystickManager, true);
                    await Global.Overlay.ShowGlobalOverlay(hdLasermessung);
                    if (wasRecording)
                        FortsetzenRecord();
                }
                else if (hdLasermessungKamera != null)
                {
                    wasRecording = false;
                    if (UntersuchungViewModel != null)
                    {
                        if (UntersuchungViewModel.Mode == UntersuchungMode.Start)
                            wasRecording = true;

                        PauseRecord();
                    }

                    var hdLasermessung = new HDLasermessungViewModel(hdLasermessungKamera, true);
                    await Global.Overlay.ShowGlobalOverlay(hdLasermessung);
                    if (wasRecording)
                        FortsetzenRecord();
                }
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Cancels each open Bogen, Abzweig, Rohranfang, free-text and catalogue child through its
        /// cancel handler. Rohrende, InspektionAbbruch and laser children are not closed here.
        /// </summary>
        public void RemoveViewModels()
        {
            if (BogenViewModel != null)
                BogenViewModel_AbbruchBogen();

            if (AbzweigViewModel != null)
                AbzweigViewModel_AbbruchAbzweig();

            if (RohranfangViewModel != null)
                RohranfangViewModel_AbbruchRohranfang();

            if (FreierTextViewModel != null)
                FreierTextViewModel_AbbruchFeststellung();

            if (SchadenskatalogViewModel != null)
                SchadenskatalogViewModel_AbbruchFeststellung();
        }

        /// <summary>
        /// Closes the recording of this instance: OSD off, frame and photo handlers detached,
        /// recorder closed, surface camera enabled, open children cancelled.
        /// </summary>
        public void Dispose()
        {
            // Keeps the cancel handlers from resuming a paused recording while children are
            // closed.
            _isDisposing = true;

            // Hides the OSD overlay.
            Global.OSD.AddOSD(false);

            Global.State.LiveVideoProviderManager.FrameChanged -= LiveVideoProviderManager_FrameChanged;
            _hardwareManager.PeripherieBus.FotoErzeugen -= PeripherieBus_FotoErzeugen;
            _videoRecord.CloseRecord();
            // The next RecordPauseToggle initialises a new recording.
            _videoRecordInitialized = false;
            IsSurfaceKameraEnabled = true;

            RemoveViewModels();

            // Reset at the end, so the instance can record again afterwards.
            _isDisposing = false;
        }

        /// <summary>
        /// Wird für das OSD verwendet für Hinweise wie AddFeststellung,AddWinkel,...
        /// </summary>
        /// <param name="text"></param>
        private void AddFeststellung(string text)
        {
            // Any stored entry means the list is no longer empty.
            IsAnyFeststellungVorhanden = true;
            Global.OSD.AddFeststellung(text);
        }

        /// <summary>
        /// Shows a value from 0 to 100 percent on the ten-segment bar and hides the bar again two
        /// seconds after the last call.
        /// </summary>
        private void ChangeHelligkeitColor(int anzahlProzent)
        {
            HelligkeitVisible = true;

            // The previous timer is stopped before a new one is created, so only the newest hides
            // the bar.
            if (_helligkeitTimer != null)
            {
                _helligkeitTimer.Stop();
            }

            // AutoReset stays on, so this timer keeps firing every two seconds until the next call
            // stops it.
            _helligkeitTimer = new System.Timers.Timer();
            _helligkeitTimer.Interval = 2000;
            _helligkeitTimer.AutoReset = true;
            _helligkeitTimer.Elapsed += OnTimedEvent;
            _helligkeitTimer.Start();

            // The segments work as thresholds: below 10 all are transparent, 10 to 19 fills
            // Farbe10, and so on; 100 or more fills all ten. Negative values are empty too.
            if (anzahlProzent < 10)
            {
                Farbe10 = Brushes.Transparent;
                Farbe20 = Brushes.Transparent;
                Farbe30 = Brushes.Transparent;
                Farbe40 = Brushes.Transparent;
                Farbe50 = Brushes.Transparent;
                Farbe60 = Brushes.Transparent;
                Farbe70 = Brushes.Transparent;
                Farbe80 = Brushes.Transparent;
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 20)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = Brushes.Transparent;
                Farbe30 = Brushes.Transparent;
                Farbe40 = Brushes.Transparent;
                Farbe50 = Brushes.Transparent;
                Farbe60 = Brushes.Transparent;
                Farbe70 = Brushes.Transparent;
                Farbe80 = Brushes.Transparent;
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 30)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = Brushes.Transparent;
                Farbe40 = Brushes.Transparent;
                Farbe50 = Brushes.Transparent;
                Farbe60 = Brushes.Transparent;
                Farbe70 = Brushes.Transparent;
                Farbe80 = Brushes.Transparent;
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 40)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe40 = Brushes.Transparent;
                Farbe50 = Brushes.Transparent;
                Farbe60 = Brushes.Transparent;
                Farbe70 = Brushes.Transparent;
                Farbe80 = Brushes.Transparent;
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 50)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe40 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe50 = Brushes.Transparent;
                Farbe60 = Brushes.Transparent;
                Farbe70 = Brushes.Transparent;
                Farbe80 = Brushes.Transparent;
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 60)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe40 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe50 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe60 = Brushes.Transparent;
                Farbe70 = Brushes.Transparent;
                Farbe80 = Brushes.Transparent;
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 70)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe40 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe50 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe60 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe70 = Brushes.Transparent;
                Farbe80 = Brushes.Transparent;
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 80)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe40 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe50 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe60 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe70 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe80 = Brushes.Transparent;
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 90)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe40 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe50 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe60 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe70 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe80 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe90 = Brushes.Transparent;
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent < 100)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe40 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe50 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe60 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe70 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe80 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe90 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe100 = Brushes.Transparent;
            }
            else if (anzahlProzent >= 100)
            {
                Farbe10 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe20 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe30 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe40 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe50 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe60 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe70 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe80 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe90 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                Farbe100 = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
            }
        }

        #endregion

        /// <summary>
        /// Runs on a timer thread and hides the level bar. Any exception from the property change
        /// is swallowed.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                HelligkeitVisible = false;
            }
            catch (Exception)
            {
            }
        }
    }
}
