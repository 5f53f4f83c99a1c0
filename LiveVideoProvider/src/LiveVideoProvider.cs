/*
 * Turns frames from the chosen video source into rotated, zoomed and sharpened RGBA frames, and
 * hands them to subscribers of ImageReceived. Source selection runs through EnsureSelection and
 * SelectSource, either once after a setter change or on each timer tick. The SelectedSource setter
 * then wires the source's ImageReceived into ProcessReceivedImage, which dispatches to ProcessUdp
 * or ProcessDirectShow. Both handlers drop frames to reach FramesPerSecond, build a
 * PipelineConfig, transform the frame on the executor into a pooled unmanaged buffer, and pass it
 * to Publish, whose RgbaBuffer hands the buffer back to the pool through its callback. The
 * executor calls back into CustomImageDiffFactorCalculationMethod2 and
 * CustomShouldRecordCalculationMethod, and their results travel with each frame. Rotation and lens
 * correction arrive as aggregator events and are kept in fields that the next frame reads.
 */
using MemoryTools;
using OpenCLNET;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Utilities.Performance;
using static System.Convert;
using EventAggregator;
using EventAggregator.Events;
using EventAggregator.Events.Hardware;
using LiveVideoProvider.DirectShow;
using LiveVideoProvider.UDP;

namespace LiveVideoProvider
{
    /// <summary>
    /// Subscribes itself to the event aggregator in the constructor, which is how lens correction
    /// and CAN rotation values reach it, and unsubscribes in Dispose. Frames arrive through the
    /// selected source's callback, while selection runs from setters or from the timer.
    /// </summary>
    public class LiveVideoProvider : ILiveVideoProvider, IDisposable,
        ISubscriber<LensCorrectionChanged>, 
        ISubscriber<HDKameraBildRotationCANChanged>,
        INotifyPropertyChanged
    {
        
        /// <summary>
        /// Chooses how GetZoom fits non-PAL input. ZOOM_IN fills the output and crops the longer
        /// side, and ZOOM_OUT fits the whole frame inside the output. For PAL input, each strategy
        /// has its own fixed table.
        /// </summary>
        public enum ZoomStrategy { ZOOM_IN, ZOOM_OUT,
            // names used by LiveVideoProviderManager: ZoomOnly fills the output, InputImage shows the whole input
            ZoomOnly = ZOOM_IN, InputImage = ZOOM_OUT }

        #region messuring for 260 measurement

        /// <summary>
        /// One tile above the size threshold in CustomImageDiffFactorCalculationMethod2: its grid
        /// row and column and its normalized difference, which is later summed into blob weights.
        /// </summary>
        [DebuggerDisplay("{X} ; {Y} ; {DiffFactor}")]
        public struct Diff
        {
            public int X;
            public int Y;
            public float DiffFactor;

            /// <summary>
            /// Takes y before x, matching the row-first order of CoordToKey; passing the arguments
            /// the other way round would transpose the tile.
            /// </summary>
            public Diff(int y, int x, float diffFactor)
            {
                Y = y;
                X = x;
                DiffFactor = diffFactor;   
            }
        }

        #endregion
        #region private members

        /// <summary>
        /// Runs the YUV-to-RGBA transform for every frame and holds the motion detection state; its
        /// diff and record callbacks are pointed at methods of this class in the constructor.
        /// </summary>
        private readonly OpenCLNET.IClooExecutor _clooExecutor;

        /// <summary>
        /// Calls SelectSource every 500 ms while enabled. EnableTimer and DisableTimer attach and
        /// detach the Elapsed handler together with starting and stopping the timer, and
        /// _timerEnabled stops repeated calls from attaching the handler twice.
        /// </summary>
        readonly System.Timers.Timer _t = new System.Timers.Timer();
        bool _timerEnabled = false;
        readonly object _selectionLock = new object();
        /// <summary>
        /// Set first in Dispose. Frame handlers, Publish and EnsureSelection check it and return
        /// early, so no new frame is processed and no source is selected while teardown runs.
        /// </summary>
        bool _disposing = false;

        /// <summary>
        /// Lets the Sources getter fill _sources lazily on first use; later reads return the cached
        /// names until RefreshSources runs again.
        /// </summary>
        bool _sourcesLoaded = false;
        readonly List<string> _sources = new List<string>();
        string _userSelectedSource;
        ILiveVideoSource _selectedSource;
        SourceSelectionStrategy _strategy;
        /// <summary>
        /// Source type last announced through InputChanged. The SelectedSource setter compares
        /// against it so the event fires only on a change, and SetDefaultSharpenStrength reads it.
        /// </summary>
        SourceType _lastSourceType;
        /// <summary>
        /// Time of the last DoubleCameraDetected event, which SelectSource raises at most once
        /// every five minutes; MinValue lets the first detection through.
        /// </summary>
        DateTime _lastDoubleCameraNotification = DateTime.MinValue;
        bool _useSurfaceCamera = false;
        float _lastAbsRotationInDegree = 0;

        /// <summary>
        /// The three providers together supply the names in Sources. AUTO selection only builds
        /// sources from the first two, while MANUAL selection also resolves names from the third.
        /// </summary>
        readonly DirectShowLiveVideoSourceProvider _directShowLiveVideoSourceProvider = new DirectShowLiveVideoSourceProvider();
        readonly UdpLiveVideoSourceProvider _udpLiveVideoSourceProvider = new UdpLiveVideoSourceProvider();
        readonly DirectShowVideoSourceProvider _directShowVideoSourceProvider = new DirectShowVideoSourceProvider();

        /// <summary>
        /// Pool for output frames. AllocateMemory rents from it when the executor needs an output
        /// buffer, and FreeMemory returns the buffer once the published RgbaBuffer calls its
        /// release callback.
        /// </summary>
        readonly UnmanagedBufferPool _bufferPool = new UnmanagedBufferPool(
            AlignedMemoryAllocator.ZeroCopyMemoryAllocator()
        );

        OutputFormat _outputFormat = OutputFormat._1080x1080x20;

        ZoomStrategy _zoomStrategy;
        /// <summary>
        /// Passed to the DirectShow live provider whenever it creates a source; the constructor
        /// default is -1.
        /// </summary>
        int _forceInputPinIndex;

        private readonly Action<string> _log;

        /// <summary>
        /// Set by EnsureSelection under SURFACE_CAMERA and consumed once by the next AUTO pass of
        /// SelectSource, which then stops publishing on running surface cameras.
        /// </summary>
        bool _updateSurface = false;
        /// <summary>
        /// Result of the previous AUTO pass, split by IsReallyRunning. SelectSource compares the
        /// new split with these to find sources that have just gained input and to decide whether
        /// InputSourcesChanged fires. Both stay null until the first AUTO pass.
        /// </summary>
        ILiveVideoSource[] _sourcesWithInput;
        ILiveVideoSource[] _sourcesWithoutInput;

        /// <summary>
        /// Counts DirectShow frames for frame skipping; _udpImgCounter does the same for UDP
        /// frames, so each input type keeps its own drop cadence.
        /// </summary>
        int _dsImgCounter = 0;

        Dictionary<string, DateTime> _lastActive = new Dictionary<string, DateTime>();
        int _lastInputWidth = 0;
        /// <summary>
        /// Last size passed to PublishInputSize. CustomShouldRecordCalculationMethod also reads it
        /// to spot PAL input, and the SelectedSource setter reads it when it announces a new source
        /// type.
        /// </summary>
        int _lastInputHeight = 0;

        
        /// <summary>
        /// Still-image handshake. GetCurrentImage sets this flag and waits on _mresScreenshot; the
        /// next frame handler that sees the flag renders _screenshot in DoScreenShot, clears the
        /// flag and signals the event. The field is volatile so the frame thread sees the change
        /// without a lock.
        /// </summary>
        volatile bool _screenshoting = false;
        RgbaBuffer _screenshot;
        ManualResetEventSlim _mresScreenshot = new ManualResetEventSlim(false);

        /// <summary>
        /// String and enum forms of the interpolation mode. The SelectedInterpolationMode setter
        /// keeps them in step, and the enum is what goes into every live PipelineConfig.
        /// </summary>
        string _selectedInterpolationMode = LiveVideoProvider.INTERPOLATION_MODE_BILINEAR;
        InterpolationMode _selectedInterpolationModeInternal = InterpolationMode.BILINEAR;
        /// <summary>
        /// Copied from the latest LensCorrectionChanged event and read by ProcessUdp on each frame.
        /// While correction is inactive, the lens values sent to the pipeline are zero and the lens
        /// zoom factors are not applied.
        /// </summary>
        bool _lensCorrectionActive;
        double _lensCorrectionCoefficient1;
        double _lensCorrectionCoefficient2;
        double _lensCorrectionCoefficient3;
        double _lensCorrectionOffsetX;
        double _lensCorrectionOffsetY;
        double _lensCorrectionZoomFactorX;
        double _lensCorrectionZoomFactorY;
        /// <summary>
        /// Angle from the latest HDKameraBildRotationCANChanged event and the UTC time it arrived.
        /// ProcessUdp uses this angle instead of the frame header's rotation only while the event
        /// is less than two seconds old.
        /// </summary>
        private float _kameraHdBildRotationGrad;
        private DateTime _lastKameraHdBildRotation;

        /// <summary>
        /// Backing fields for OutputWidth and OutputHeight; they start at 1080 to match the default
        /// OutputFormat.
        /// </summary>
        int _outputWidth = 1080;
        int _outputHeight = 1080;

        /// <summary>
        /// Remembers whether the previous UDP frame was a laser measurement frame, so ProcessUdp
        /// can publish a single inactive event when the header flag drops.
        /// </summary>
        bool _laserMessungAktiv;

        /// <summary>
        /// Reused by Publish for the motion debug overlay, so no font or string builder is created
        /// per frame.
        /// </summary>
        readonly Font _font = new Font("Arial", 10f);
        readonly StringBuilder _sb = new StringBuilder();

        #endregion
        public const string INTERPOLATION_MODE_BILINEAR = "Bilinear";
        public const string INTERPOLATION_MODE_NEAREST_NEIGHBOR = "NearestNeighbor";

        /// <summary>
        /// Values accepted by SelectedInterpolationMode.
        /// </summary>
        public string[] InterpolationModes { get; } = new[] { INTERPOLATION_MODE_BILINEAR, INTERPOLATION_MODE_NEAREST_NEIGHBOR };
        public string SelectedInterpolationMode
        {
            get => _selectedInterpolationMode;
            set
            {
                // The string is stored even when it matches no case; the internal mode then keeps
                // its previous value.
                _selectedInterpolationMode = value;
                switch (_selectedInterpolationMode)
                {
                    case INTERPOLATION_MODE_BILINEAR:
                        _selectedInterpolationModeInternal = InterpolationMode.BILINEAR;
                        break;
                    case INTERPOLATION_MODE_NEAREST_NEIGHBOR:
                        _selectedInterpolationModeInternal = InterpolationMode.NEAREST_NEIGHBOR;
                        break;
                }
            }
        }

        /// <summary>
        /// Each format sets the output size and the target frame rate. Width and height raise
        /// PropertyChanged through their setters, but FramesPerSecond does not. OutputFormatChanged
        /// fires after all three are set, and only when the format actually changes. A format not
        /// handled in the switch keeps the previous size and rate.
        /// </summary>
        public OutputFormat OutputFormat
        {
            get => _outputFormat;
            set
            {
                if (_outputFormat != value)
                {
                    _outputFormat = value;
                    switch (_outputFormat)
                    {
                        case OutputFormat._720x720x20:
                            OutputWidth = 720;
                            OutputHeight = 720;
                            FramesPerSecond = 20;
                            break;
                        case OutputFormat._1080x1080x20:
                            OutputWidth = 1080;
                            OutputHeight = 1080;
                            FramesPerSecond = 20;
                            break;
                        case OutputFormat._1440x1440x20:
                            OutputWidth = 1440;
                            OutputHeight = 1440;
                            FramesPerSecond = 20;
                            break;
                        case OutputFormat._720x576x25:
                            OutputWidth = 720;
                            OutputHeight = 576;
                            FramesPerSecond = 25;
                            break;
                    }
                    OutputFormatChanged?.Invoke(_outputFormat);
                }
            }
        }

        /// <summary>
        /// Only OutputFormat writes this; the equality check limits PropertyChanged to real
        /// changes.
        /// </summary>
        public int OutputWidth {
            get => _outputWidth;
            private set
            {
                if (_outputWidth != value)
                {
                    _outputWidth = value;
                    OnPropertyChanged(nameof(OutputWidth));
                }
                
            }
        } 
        public int OutputHeight {
            get => _outputHeight;
            private set
            {
                if (_outputHeight != value)
                {
                    _outputHeight = value;
                    OnPropertyChanged(nameof(OutputHeight));
                }
                
            }
        }
        /// <summary>
        /// Target output rate. GetFrameSkipInterval handles only 20 and 25 and throws for any other
        /// value.
        /// </summary>
        public int FramesPerSecond { get; private set; } = 20; 

        /// <summary>
        /// Sharpening passed into every live pipeline. SetDefaultSharpenStrength overwrites it with
        /// one of the two constants below whenever the input size or the source type changes, so a
        /// value set from outside lasts only until the next such change.
        /// </summary>
        public float SharpenStrength { get; set; } = 10.0f;
        /// <summary>
        /// SharpenStrength_DEFAULT also serves as the divisor 10 for the header rotation and
        /// digital shift in ProcessUdp and DoScreenShot.
        /// </summary>
        public const float SharpenStrength_PAL = -1.0f;
        public const float SharpenStrength_DEFAULT = 10.0f;

        /// <summary>
        /// User zoom factor, multiplied into the GetZoom result for non-PAL input; 1.0 leaves the
        /// fitted size unchanged.
        /// </summary>
        public float Zoom { get; set; } = 1.0f; 
        private void OnPropertyChanged(string v) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v)); }

        /// <summary>
        /// False when no source is selected, because the null-conditional access yields null and
        /// null is not true.
        /// </summary>
        public bool IsSurfaceCamera => SelectedSource?.IsSurfaceCamera == true;
        /// <summary>
        /// RotationInDegree is added to the rotation of every live frame. OffsetX and OffsetY are
        /// scaled to output pixels for UDP frames, and ProcessDirectShow overwrites both on every
        /// frame based on _zoomBildOben.
        /// </summary>
        public float RotationInDegree { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }

        #region Framedrops

        bool _logFrameDrops;
        public bool LogFrameDrops
        {
            get
            {
                return _logFrameDrops;
            }
            set
            {
                if (_logFrameDrops != value)
                {
                    _logFrameDrops = value;
                    UpdateLogFrameDrops();
                }
            }
        }

        /// <summary>
        /// Only UDP sources take this flag. The SelectedSource setter calls this again, so a newly
        /// selected source gets the current value.
        /// </summary>
        void UpdateLogFrameDrops()
        {
            if (SelectedSource is UdpLiveVideoSource src)
            {
                src.LogFrameDrops = _logFrameDrops;
            }
        }
        #endregion

        #region Selected Source
        /// <summary>
        /// A swap detaches and mutes the old source before the new one is started, unmuted and
        /// attached, so only one source feeds ProcessReceivedImage at a time. Setting null starts a
        /// fresh EnsureSelection. Afterwards the source type is derived from the new source; if it
        /// changed, the sharpening default is reset and InputChanged reports the type with the last
        /// known input size.
        /// </summary>
        public ILiveVideoSource SelectedSource
        {
            get => _selectedSource;
            private set
            {
                if (_selectedSource != value)
                {
                    if (_selectedSource != null)
                    {
                        _selectedSource.ImageReceived -= _selectedSource_ImageReceived;
                        _selectedSource.Publish = false;
                    }
                    _selectedSource = value;

                    if (_selectedSource != null)
                    {
                        UpdateLogFrameDrops();

                        if (_selectedSource.IsRunning == false)
                        {
                            _selectedSource.Run(UseSurfaceCamera);
                            Thread.Sleep(1); // try to give source thread a chance to initialize before the first image gets published
                        }

                        _selectedSource.Publish = true;
                        _selectedSource.ImageReceived += _selectedSource_ImageReceived;
                    }
                    else
                    {
                        // With no source left, a new selection is attempted. During Dispose,
                        // EnsureSelection returns at once because _disposing is already set.
                        EnsureSelection();
                    }


                    //ermittelt den neuen SourceType
                    var newSourceType = _lastSourceType;
                    // A DirectShow live source that is neither a surface camera nor has a signal
                    // keeps the previous type. A DirectShowVideoSource counts as UDP when its
                    // video is square and as PAL_ALT otherwise. Null and any other type fall to
                    // the default branch and give UNBEKANNT.
                    switch (_selectedSource)
                    {
                        case DirectShowLiveVideoSource dsls:
                            {
                                if (_selectedSource.IsSurfaceCamera)
                                {
                                    newSourceType = SourceType.SURFACE;
                                }
                                else if (dsls.HasSignal)
                                {
                                    newSourceType = SourceType.PAL_ALT;
                                }

                                break;
                            }
                        case UdpLiveVideoSource _:
                            {
                                newSourceType = SourceType.UDP;
                                break;
                            }
                        case DirectShowVideoSource dsvs:
                            {
                                newSourceType = dsvs.VideoWidth == dsvs.VideoHeight ? SourceType.UDP : SourceType.PAL_ALT;
                                break;
                            }
                        default:
                            {
                                newSourceType = SourceType.UNBEKANNT;
                                break;
                            }
                    }

                    //feuert ggf ein event, das den neuen SourceType bekannt gibt
                    if (newSourceType != _lastSourceType)
                    {
                        _lastSourceType = newSourceType;
                        // Sharpening is reset from the stored input size, because no frame from
                        // the new source has been measured yet.
                        SetDefaultSharpenStrength(_lastInputWidth, _lastInputHeight);
                        InputChanged?.Invoke(newSourceType, new Size(_lastInputWidth, _lastInputHeight));
                    }
                }
            }
        }
        /// <summary>
        /// Changing the strategy runs EnsureSelection at once; setting the same value does nothing.
        /// </summary>
        public SourceSelectionStrategy Strategy
        {
            get => _strategy;
            set
            {
                if (_strategy != value)
                {
                    _strategy = value;
                    EnsureSelection();
                }
            }
        }
        /// <summary>
        /// Returns a copy, so callers cannot change the cached list; the first read triggers
        /// RefreshSources.
        /// </summary>
        public string[] Sources
        {
            get
            {
                if (!_sourcesLoaded)
                {
                    RefreshSources();
                }

                return _sources.ToArray();
            }
        
        }
        /// <summary>
        /// SelectSource resolves the name against the providers only under the MANUAL strategy;
        /// under AUTO the name is stored but not used.
        /// </summary>
        public string UserSelectedSource
        {
            get => _userSelectedSource;
            set
            {
                if (_userSelectedSource != value)
                {
                    _userSelectedSource = value;
                    EnsureSelection();
                }       
            }
        }

        /// <summary>
        /// True searches Sources for the first name that starts, case-insensitively, with one of
        /// two rear camera prefixes, and switches to MANUAL with that name; if none is found, the
        /// strategy stays as it was. False always switches to AUTO.
        /// </summary>
        public bool UseSurfaceCamera
        {
            get => _useSurfaceCamera;
            set
            {
                _useSurfaceCamera = value;

                if (_useSurfaceCamera)
                {
                    string selectedSurfaceCamera = "";

                    foreach (var source in Sources)
                    {
                        if (source == null)
                        {
                            continue;
                        }

                        if (source.ToLower().StartsWith("microsoft camera rear") || source.ToLower().StartsWith("surface camera rear"))
                        {
                            selectedSurfaceCamera = source;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(selectedSurfaceCamera))
                    {
                        // The name is set before the strategy, so the EnsureSelection run by the
                        // Strategy setter already resolves this camera; if the strategy was
                        // already MANUAL, the name setter's own EnsureSelection does it.
                        UserSelectedSource = selectedSurfaceCamera;
                        Strategy = SourceSelectionStrategy.MANUAL;
                        return;
                    }
                }
                else
                {
                    Strategy = SourceSelectionStrategy.AUTO;
                }
            }
        }
        #endregion
        public bool CalculateImageDiff
        {
            get
            {
                return _clooExecutor.CalculateImageDiff;
            }
            set
            {
                _clooExecutor.CalculateImageDiff = value;
            }
        }

        Regex[] _preferredNamePatterns;
        /// <summary>
        /// Loaded once per instance from a text file in the common application data folder. Each
        /// line, split on Environment.NewLine, becomes a case-insensitive regex that SelectSource
        /// matches against source names. A missing or blank file, a read error or an invalid
        /// pattern all leave an empty array, which turns pattern preference off.
        /// </summary>
        Regex[] PreferredNamePatterns
        {
            get
            {
                if (_preferredNamePatterns == null)
                {
                    try
                    {
                        var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Renveno GmbH",  "PreferredVideoInputSourceNamePatterns.txt");
                        
                        if (File.Exists(configPath))
                        {
                            var pattern = File.ReadAllText(configPath, Encoding.UTF8);

                            if (!string.IsNullOrWhiteSpace(pattern))
                            {
                                _preferredNamePatterns = pattern.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(s => new Regex(s, RegexOptions.IgnoreCase)).ToArray();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (_preferredNamePatterns == null)
                    {
                        _preferredNamePatterns = new Regex[0];
                    }
                }
                return _preferredNamePatterns;
            }
        }

        /// <summary>
        /// The timer is only configured here, not started. The executor's callbacks are set before
        /// EnsureSelection, so frames from the first selected source already use them, and
        /// subscribing to the aggregator comes last.
        /// </summary>
        public LiveVideoProvider(ZoomStrategy zoomStrategy = ZoomStrategy.ZOOM_IN, int forceInputPinIndex = -1, Action<string> log = null)
        {
            _zoomStrategy = zoomStrategy;
            _forceInputPinIndex = forceInputPinIndex;
            _log = log;
            _t.Interval = 500;
            _t.AutoReset = true;
                
            
            _clooExecutor = new ClooExecutorChained(log) { CalculateImageDiff = true };
            _clooExecutor.ImageDiffFactorCalculationMethod = CustomImageDiffFactorCalculationMethod2;
            _clooExecutor.ShouldRecordCalculationMethod = CustomShouldRecordCalculationMethod;

            EnsureSelection();

            EventAggregator.EventAggregator.Instance.Subscribe(this);
        }

        /// <summary>
        /// Each RgbaBuffer carries a pooled unmanaged buffer together with the callback that
        /// returns it to the pool. The header info is null for DirectShow frames.
        /// </summary>
        public event Action<RgbaBuffer, JpgHelper.HeaderInfo?> ImageReceived;
        public event Action<OutputFormat> OutputFormatChanged;
        public event Action<SourceType, Size> InputChanged;
        /// <summary>
        /// Raised, always with true, when SelectSource sees a switch between a recently active UDP
        /// source and a DirectShow live device with preferred settings.
        /// </summary>
        public event Action<bool> DoubleCameraDetected;
     
        /// <summary>
        /// Carries the names of sources with and without input whenever a source has moved into
        /// either list since the previous AUTO pass.
        /// </summary>
        public event InputSourcesChanged InputSourcesChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #region async-init
        /// <summary>
        /// Task for async init of instance
        /// </summary>
        private static Task<LiveVideoProvider> _tInit;
        /// <summary>
        /// initialize instance in background
        /// </summary>
        /// <param name="zoomStrategy">wird an Konstruktor übergeben</param>
        /// <param name="forceInputPinIndex">wird an Konstruktor übergeben</param>
        public static void StartAsyncInit(ZoomStrategy zoomStrategy, int forceInputPinIndex)
        {
            // The background instance gets no log delegate, and calling this again replaces the
            // stored task.
            _tInit = Task.Run<LiveVideoProvider>(() => new LiveVideoProvider(zoomStrategy, forceInputPinIndex));
        }

        /// <summary>
        /// Ergebnis der asynchronen Initialisierung; blocks until finished.
        /// </summary>
        /// <returns></returns>
        public static LiveVideoProvider GetAsyncInitializedInstance()
        {
            // Returns null when StartAsyncInit was never called. Otherwise it blocks until
            // construction finishes, and an exception from the constructor surfaces here wrapped
            // in an AggregateException.
            return _tInit?.Result;
        }

        #endregion

        #region measuring for 260 MM
       
        /// <summary>
        /// Frame counter of CustomShouldRecordCalculationMethod and the counter value of the last
        /// frame it chose to record; their difference drives the timelapse rule.
        /// </summary>
        long _shouldRecordFrameNo = 0;
        long _lastShouldRecordFrameNo = 0;
        /// <summary>
        /// Set by CustomShouldRecordCalculationMethod and only shown in the debug overlay.
        /// </summary>
        bool _timelapse;

        int _numberOfImages = 5;
        List<float[]> _lastTileDiffs = new List<float[]>();
        List<float[]> _imageWeights = new List<float[]>()
        {
            null,
            new[] {1.0f },
            new[] { 0.67f, 0.33f },
            new[] { 0.5f, 0.33f, 0.17f }, 
            new[] { 0.4f, 0.3f, 0.2f, 0.1f }, 
            new[] { 0.38f, 0.22f, 0.17f, 0.14f, 0.09f }
        };
        private float CustomImageDiffFactorCalculationMethod(float[] tileDiffs, int tileSizeX, int tileSizeY, int numberOfhorizontalTiles, int numberOfverticalTiles)
        {

            _lastTileDiffs.Add(tileDiffs);

            // remove old diffs
            while (_lastTileDiffs.Count > _numberOfImages)
            {
                _lastTileDiffs.RemoveAt(0);
            }

            if (_lastTileDiffs.Any(ltd => ltd.Length != tileDiffs.Length))
            {
                return _clooExecutor.DefaultImageDiffFactorCalculationMethod(tileDiffs, tileSizeX, tileSizeY, numberOfhorizontalTiles, numberOfverticalTiles);
            }

            var amplifiedTileDiffs = new float[tileDiffs.Length];

            var imageWeights = _imageWeights[_lastTileDiffs.Count];

            var startIndex = _lastTileDiffs.Count - 1;

            var diffTiles = new float[_lastTileDiffs.Count][];
            for (int i = 0; i < _lastTileDiffs.Count; i++)
            {
                var diffTileIndex = startIndex - i;
                diffTiles[i] = _lastTileDiffs[diffTileIndex];
            }
            for (var i = 0; i < tileDiffs.Length; i++)
            {
                float amplifiedTileDiff = 0;

                for (int ii = 0; ii < _lastTileDiffs.Count; ii++)
                {
                    var tileDiffFromSameTileIndex = diffTiles[ii][i];
                    var tileDiffWeight = imageWeights[ii];
                    amplifiedTileDiff += tileDiffFromSameTileIndex * tileDiffWeight;
                }
                amplifiedTileDiffs[i] = amplifiedTileDiff;
                
            }

            var result = _clooExecutor.DefaultImageDiffFactorCalculationMethod(amplifiedTileDiffs, tileSizeX, tileSizeY, numberOfhorizontalTiles, numberOfverticalTiles);

            if (result < 0.1)
            {
                var tiles = new Dictionary<int, Diff>();
                var minSizeThreshold = 0.05f;
                for (int i = 0; i < amplifiedTileDiffs.Length; i++)
                {
                    var size = amplifiedTileDiffs[i] / (tileSizeX * tileSizeY * 255.0f);
                    if (size > minSizeThreshold)
                    {
                        var y = i / numberOfhorizontalTiles;
                        var x = i % numberOfhorizontalTiles;
                        var imgTileKey = CoordToKey(y, x, 0, numberOfhorizontalTiles - 1, 0, numberOfverticalTiles - 1);
                        if (imgTileKey != null)
                        {
                            tiles.Add(imgTileKey.Value, new Diff(y, x, size));
                        }

                    }
                }

                var groups = new List<List<Diff>>();

                bool thresholdReached = false;

                while (tiles.Count > 0 && !thresholdReached)
                {
                    var group = new List<Diff>();
                    var toProcess = new List<Diff>();

                    var firstTile = tiles.FirstOrDefault();
                    tiles.Remove(firstTile.Key);
                    toProcess.Add(firstTile.Value);

                    while (toProcess.Count > 0 && !thresholdReached)
                    {
                        var tile = toProcess[0];

                        foreach (var item in GetNearbyKeys(tile.Y, tile.X, 0, numberOfhorizontalTiles - 1, 0, numberOfverticalTiles - 1))
                        {

                            if (tiles.TryGetValue(item, out Diff nearbyTile))
                            {

                                toProcess.Add(nearbyTile);
                                tiles.Remove(item);
                            }
                        }

                        toProcess.RemoveAt(0);
                        group.Add(tile);
                        var blobWeight = group.Union(toProcess).Sum(p => p.DiffFactor);
                        
                        if (blobWeight >2.75)
                        {
                            thresholdReached = true;
                            break;

                        }
                    }

                    groups.Add(group);

                }

                if (thresholdReached)
                {
                    result = 1;
                }
            }



            return result;
        }

        /// <summary>
        /// Keeps the executor's whole-image factor when it is already 0.8 or more. Below that, each
        /// tile's difference is divided by tileSizeX * tileSizeY * 255, and tiles above 0.05 are
        /// grouped with their eight neighbours by flood fill. Once any group's weight reaches 0.82,
        /// the result becomes 1.0, so a local movement counts like whole-image motion.
        /// _wholeImageDiff always gets the executor's value, while _maxBlobWeight is only updated
        /// below 0.8.
        /// </summary>
        private float CustomImageDiffFactorCalculationMethod2(float[] tileDiffs, int tileSizeX, int tileSizeY, int numberOfhorizontalTiles, int numberOfverticalTiles)
        {


            var result = _clooExecutor.DefaultImageDiffFactorCalculationMethod(tileDiffs, tileSizeX, tileSizeY, numberOfhorizontalTiles, numberOfverticalTiles);
            // Stored before any override, so the overlay shows the unmodified whole-image value.
            _wholeImageDiff = result;
            float maxBlobWeight;
            // The 0.8 here equals the motion threshold in CustomShouldRecordCalculationMethod, so
            // only frames that would not already count as motion get the blob search.
            if (result < 0.8)
            {
                var tiles = new Dictionary<int, Diff>();
                var tileArea = tileSizeX * tileSizeY * 255.0f;
                var minSizeThreshold = 0.05f;
                for (int i = 0; i < tileDiffs.Length; i++)
                {
                    // Worked example: 16 by 16 pixel tiles give 16 * 16 * 255 = 65280. A tile sum
                    // of 4000 yields 0.061 and is kept, while 3000 yields 0.046 and is dropped.
                    var size = tileDiffs[i] / tileArea;
                    if (size > minSizeThreshold)
                    {
                        // Row-major layout: with 10 tiles per row, index 23 is row 2, column 3,
                        // and is stored under key 2003.
                        var y = i / numberOfhorizontalTiles;
                        var x = i % numberOfhorizontalTiles;
                        var imgTileKey = CoordToKey(y, x, 0, numberOfhorizontalTiles - 1, 0, numberOfverticalTiles - 1);
                        if (imgTileKey != null)
                        {
                            tiles.Add(imgTileKey.Value, new Diff(y, x, size));
                        }
                    }
                }

                var groups = new List<List<Diff>>();

                bool thresholdReached = false;
                maxBlobWeight = 0;

                while (tiles.Count > 0 && !thresholdReached)
                {
                    var group = new List<Diff>();//in diese Liste kommen die zusammengehörige Bereiche hinein
                    var toProcess = new List<Diff>();

                    // Seeds a new group with any remaining tile. The outer loop runs until every
                    // kept tile belongs to a group or the threshold is reached.
                    var firstTile = tiles.FirstOrDefault();
                    tiles.Remove(firstTile.Key);
                    toProcess.Add(firstTile.Value);


                    while (toProcess.Count > 0 && !thresholdReached)
                    {
                        
                        var tile = toProcess[0];


                        // Neighbours still in the dictionary are queued and removed at once, so
                        // each tile is queued only once across all groups.
                        foreach (var item in GetNearbyKeys(tile.Y, tile.X, 0, numberOfhorizontalTiles - 1, 0, numberOfverticalTiles - 1))
                        {

                            if (tiles.TryGetValue(item, out Diff nearbyTile))
                            {

                                toProcess.Add(nearbyTile);
                                tiles.Remove(item);
                            }
                        }
                        toProcess.RemoveAt(0);
                        group.Add(tile);
                        // The weight counts tiles already in the group plus those still queued, so
                        // a group can pass the threshold before it is fully explored. Example:
                        // adjacent tiles of 0.30, 0.30 and 0.25 sum to 0.85, which reaches 0.82.
                        var blobWeight = group.Union(toProcess).Sum(p => p.DiffFactor);


                        // Setting the flag ends both loops after the maximum below is recorded;
                        // the remaining tiles are not examined.
                        if (blobWeight >= 0.82)
                        {
                            thresholdReached = true;
                        }

                        // merker für den höchsten gruppenweight
                        maxBlobWeight = Math.Max(maxBlobWeight, blobWeight);
                    }

                    groups.Add(group);


                }

                // Highest blob weight seen in this frame, shown in the debug overlay; when the
                // threshold stopped the search early, it is the weight at that point.
                _maxBlobWeight = maxBlobWeight;

                // 1.0 lies above the 0.8 that CustomShouldRecordCalculationMethod treats as
                // motion.
                if (thresholdReached)
                {
                    result = 1.0f;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Packs row and column into one dictionary key as y * 1000 + x, so (2, 3) becomes 2003;
        /// keys stay distinct while columns stay below 1000. Coordinates outside the given ranges
        /// give null.
        /// </summary>
        private int? CoordToKey(int y, int x, int minX, int maxX, int minY, int maxY)
        {
            if (x >= minX && x <= maxX && y >= minY && y <= maxY)
                return y * 1000 + x;

            return null;
        }

        /// <summary>
        /// Returns the keys of all eight neighbours that lie inside the grid: three for a corner
        /// tile, five for an edge tile, eight for an inner tile.
        /// </summary>
        private int[] GetNearbyKeys(int y, int x, int minX, int maxX, int minY, int maxY)
        {
            return new int?[] {
                CoordToKey(y - 1, x, minX, maxX, minY, maxY),
                CoordToKey(y, x + 1, minX, maxX, minY, maxY),
                CoordToKey(y + 1, x, minX, maxX, minY, maxY),
                CoordToKey(y, x - 1, minX, maxX, minY, maxY),
                CoordToKey(y - 1, x + 1, minX, maxX, minY, maxY),
                CoordToKey(y + 1, x + 1, minX, maxX, minY, maxY),
                CoordToKey(y + 1, x - 1, minX, maxX, minY, maxY),
                CoordToKey(y - 1, x - 1, minX, maxX, minY, maxY)
            }.Where(k => k != null).Select(k => k.Value).ToArray();
        }

        #endregion

        long _udpImgCounter = 0;

        /// <summary>
        /// Debug values from the last diff calculation, shown by Publish when the motion overlay is
        /// on.
        /// </summary>
        float _maxBlobWeight = 0.0f;
        float _wholeImageDiff = 0.0f;
        /// <summary>
        /// Handles one UDP frame. It skips frames to reach the target rate and may render a still.
        /// It works out zoom, rotation, offsets and lens correction, transforms the frame on the
        /// executor into a pooled buffer, publishes laser measurement events and passes the result
        /// to Publish. The input size is reported for every frame, skipped or not.
        /// </summary>
        private void ProcessUdp(ReceivedUdpImage udpImage)
        {
            // bereits gestoppt wird, abbrechen
            if (_disposing)
            {
                return;
            }
            _udpImgCounter++;

            var headerInfo = udpImage.HeaderInfo;

            // A frame counts as PAL when either its header output size or its input size is 720 by
            // 576; PAL turns on field weaving and deinterlacing in the config below.
            bool pal = (headerInfo.OutputWidth == 720 && headerInfo.OutputHeight == 576) || (headerInfo.Width == 720 && headerInfo.Height == 576);
            
            byte inputFrameRate = udpImage.HeaderInfo.FramesPerSecond;
            // A header rate of zero falls back to 25 for 720 by 576 input and to 20 otherwise.
            if (inputFrameRate == 0)
            {
                if (headerInfo.Width == 720 && headerInfo.Height == 576)
                {
                    inputFrameRate = 25;
                }
                else
                {
                    inputFrameRate = 20;
                }
            }

            // Example at 20 fps output: a 25 fps stream gives interval 5, so counter values 5, 10,
            // 15 and so on are dropped and 20 of every 25 frames remain. Interval 0 keeps every
            // frame.
            int frameSkipInterval = GetFrameSkipInterval(inputFrameRate, FramesPerSecond);

            if (frameSkipInterval == 0 || _udpImgCounter % frameSkipInterval != 0)
            {
                // The still is rendered from the raw frame with its own pipeline settings,
                // independent of the zoom, user rotation and offsets worked out below.
                if (_screenshoting)
                {
                    DoScreenShot(udpImage);
                }

                var outputWidth = OutputWidth;
                var outputHeight = OutputHeight;

                // An output dimension of 728 is treated as 720 for zoom and offset scaling.
                int displayWidth = headerInfo.OutputWidth == 728 ? 720 : headerInfo.OutputWidth;
                int displayHeight = headerInfo.OutputHeight == 728 ? 720 : headerInfo.OutputHeight;

                var zoomX = 1.0f;
                var zoomY = 1.0f;

                GetZoom(this.OutputFormat, _zoomStrategy, displayWidth, displayHeight, outputWidth, outputHeight, Zoom, out zoomX, out zoomY);
 

                // Scales user offsets from display pixels to output pixels. A 1080 display on a
                // 720 output gives 1.5, so OffsetX 10 becomes 15; the header's digital shift,
                // divided by SharpenStrength_DEFAULT, is then added.
                float relation = ((float)displayWidth / (float)outputWidth);
                // The header rotation is negated and divided by SharpenStrength_DEFAULT. A CAN
                // rotation event younger than two seconds replaces it, and RotationInDegree is
                // added on top.
                float rotation = -headerInfo.RotationInZehntelGrad / SharpenStrength_DEFAULT;
                
                TimeSpan diff = DateTime.UtcNow - _lastKameraHdBildRotation;

                if (diff.TotalSeconds < 2)
                {
                    rotation = _kameraHdBildRotationGrad;
                }

                var totalRotation = rotation + RotationInDegree;

                float lensCoefficient1 = 0;
                float lensCoefficient2 = 0;
                float lensCoefficient3 = 0;
                float lensOffsetX = 0;
                float lensOffsetY = 0;
                // Lens zoom factors multiply the fitted zoom only while correction is active;
                // otherwise every lens value sent to the pipeline stays zero.
                if (_lensCorrectionActive)
                {
                    lensCoefficient1 = (float)_lensCorrectionCoefficient1;
                    lensCoefficient2 = (float)_lensCorrectionCoefficient2;
                    lensCoefficient3 = (float)_lensCorrectionCoefficient3;
                    lensOffsetX = (float)_lensCorrectionOffsetX;
                    lensOffsetY = (float)_lensCorrectionOffsetY;
                    zoomX = zoomX * (float)_lensCorrectionZoomFactorX;
                    zoomY = zoomY * (float)_lensCorrectionZoomFactorY;
                }

                var config = new PipelineConfig()
                {
                    ColorSpace = GetColorSpace(udpImage),
                    InputWidth = udpImage.HeaderInfo.Width,
                    InputHeight = udpImage.HeaderInfo.Height,
                    WeaveFieldMode = pal ? WeaveFieldMode.WAVE_FIELD_MODE_CORRECT : WeaveFieldMode.NONE,
                    DeinterlaceMode = pal ? DeinterlaceMode.DEINTERLACE_TO_TOP : DeinterlaceMode.NONE,
                    RotationInDegree = totalRotation,
                    OutputWidth = outputWidth,
                    OutputHeight = outputHeight,
                    InterpolationMode = _selectedInterpolationModeInternal,
                    SharpenStrength = SharpenStrength,
                    ZoomX = zoomX,
                    ZoomY = zoomY,
                    OffsetX = OffsetX * relation + headerInfo.DigitalShiftZehntelPixelX / SharpenStrength_DEFAULT,
                    OffsetY = OffsetY * relation + headerInfo.DigitalShiftZehntelPixelY / SharpenStrength_DEFAULT,
                    LensCoefficient1 = lensCoefficient1,
                    LensCoefficient2 = lensCoefficient2,
                    LensCoefficient3 = lensCoefficient3,
                    LensOffsetX = lensOffsetX,
                    LensOffsetY = lensOffsetY
                };

                int bufferSize = 0;
                IntPtr bufferPtr;
                using (DecodePipelineBenchmark.Instance.Measure(udpImage.FrameNr, "OpenCL transformation"))
                {
                    // Output memory comes from AllocateMemory, so the returned pointer belongs to
                    // the pool and is passed on to Publish; bufferSize receives its length.
                    bufferPtr = _clooExecutor.RotateYuv420(udpImage.BufferPtr, (uint)udpImage.BufferLength, config, out bufferSize, AllocateMemory);
                }

                // Read after this frame has gone through RotateYuv420. shouldRecord is whatever
                // CustomShouldRecordCalculationMethod decided most recently.
                var imgDiffFactor = _clooExecutor.ImageDiffFactor;
                var shouldRecord = _lastShouldRecord;
                // On laser frames, the pixels are copied into a managed array so subscribers hold
                // their own data, independent of the pooled buffer's lifetime. The inactive event
                // is published only on the transition from laser frames back to normal ones.
                if (headerInfo.LaserMessungBild == false)
                {
                    if (_laserMessungAktiv)
                    {
                        var e = new HDKameraLasermessungBildReceived();
                        e.LaserMessungAktiv = false;
                        EventAggregator.EventAggregator.Instance.Publish(e);
                    }
                    _laserMessungAktiv = false;
                }
                else
                {
                    _laserMessungAktiv = true;
                    var buffer = new byte[bufferSize];
                    Marshal.Copy(bufferPtr, buffer, 0, bufferSize);
                    var e = new HDKameraLasermessungBildReceived()
                    {
                        RgbaBuffer = buffer,
                        ImageWidth = outputWidth,
                        ImageHeight = outputHeight,
                        LaserMessungAktiv = true
                    };
                    EventAggregator.EventAggregator.Instance.Publish(e);
                }

                if (_lastAbsRotationInDegree != totalRotation)
                {
                    _lastAbsRotationInDegree = totalRotation;
                    var e1 = new BildRotationChanged
                    {
                        BildRotationInGrad = totalRotation,
                    };
                    EventAggregator.EventAggregator.Instance.Publish(e1);
                }
               
                // Publish takes over the pooled buffer; the header info travels with the frame.
                Publish(bufferPtr, bufferSize, outputWidth, outputHeight, headerInfo.FokusAbsolut, imgDiffFactor, shouldRecord, udpImage.FrameNr, false, udpImage?.HeaderInfo);
            }
            else
            {
                // Dropped frames are only logged to the benchmark; no buffer is rented for them.
                DecodePipelineBenchmark.Instance.Log(udpImage.FrameNr, "skipping frame");
            }

            // Runs after publishing, so a size change reaches InputChanged and resets
            // SharpenStrength from the next frame on.
            PublishInputSize(headerInfo.OutputWidth, headerInfo.OutputHeight);
           
        }

        /// <summary>
        /// Passed to RotateYuv420 as its allocator; every rented buffer goes back through
        /// FreeMemory with the same size.
        /// </summary>
        private IntPtr AllocateMemory(int bufferSize)
        {
            return _bufferPool.RentBuffer(bufferSize);
        }
        private void FreeMemory(IntPtr bufferPtr, int bufferSize)
        {
            _bufferPool.ReturnBuffer(bufferPtr, bufferSize);
        }

        /// <summary>
        /// Write-only. It is multiplied into the DirectShow zoom on every frame and is 1 by
        /// default.
        /// </summary>
        public float ZoomMultiplikator
        {
            set
            {
                _zoomMultiplikator = value;
            }
        }

        /// <summary>
        /// Write-only. When true, ProcessDirectShow shifts the picture by computed offsets instead
        /// of using zero offsets.
        /// </summary>
        public bool ZoomBildOben
        {
            set
            {
                _zoomBildOben = value;
            }
        }

        /// <summary>
        /// Follows the same flow as ProcessUdp for DirectShow frames, but without lens correction,
        /// header data or laser events; it publishes frame number 0 and null header info.
        /// </summary>
        private void ProcessDirectShow(ReceivedDirectShowImage dsImage)
        {
            // bereits gestoppt wird, abbrechen
            if (_disposing)
            {
                return;
            }
            _dsImgCounter++;

            int frameSkipInterval = GetFrameSkipInterval(dsImage.FramesPerSecond, FramesPerSecond);

            if (frameSkipInterval == 0 || _dsImgCounter % frameSkipInterval != 0)
            {
                if (_screenshoting)
                {
                    DoScreenShot(dsImage);
                }

                // PAL input gets deinterlacing and a tiny non-zero rotation added to
                // RotationInDegree; field weaving stays off for DirectShow.
                bool pal = dsImage.Width == 720 && dsImage.Height == 576;

                var outputWidth = OutputWidth;
                var outputHeight = OutputHeight;

                GetZoom(this.OutputFormat, _zoomStrategy, dsImage.Width, dsImage.Height, outputWidth, outputHeight, Zoom, out float zoomX, out float zoomY);

                // _zoomMultiplikator scales both axes after fitting, so for example 1.5 turns a
                // fitted 1.0 into 1.5.
                zoomX *= _zoomMultiplikator;
                zoomY *= _zoomMultiplikator;

                // These writes go to the public OffsetX and OffsetY, so offsets set from outside
                // are replaced on every DirectShow frame. Example with OutputHeight 1080, zoomY
                // 1.5 and 576 input lines: (1080 / 1.5 - 576) * 0.231 = 33.26.
                if (_zoomBildOben)
                {
                    OffsetY = (float)(((OutputHeight / zoomY) - dsImage.Height) * 0.231);
                    OffsetX = -9f;
                }
                else
                {
                    OffsetX = 0f;
                    OffsetY = 0f;
                }


                var config = new PipelineConfig()
                {
                    ColorSpace = GetColorSpace(dsImage),
                    InputWidth = dsImage.Width,
                    InputHeight = dsImage.Height,
                    WeaveFieldMode = WeaveFieldMode.NONE,
                    DeinterlaceMode = pal ? DeinterlaceMode.DEINTERLACE_TO_TOP : DeinterlaceMode.NONE,
                    RotationInDegree = pal ? 0.00001f + RotationInDegree : RotationInDegree,
                    OutputWidth = outputWidth,
            
                    OutputHeight = outputHeight,
                    InterpolationMode = _selectedInterpolationModeInternal,
                    SharpenStrength = SharpenStrength,
                    
                    ZoomX = zoomX,
                    ZoomY = zoomY,
                    OffsetX = OffsetX,
                    OffsetY = OffsetY,
                    
                    LensCoefficient1 = 0,
                    LensCoefficient2 = 0,
                    LensCoefficient3 = 0,
                    LensOffsetX = 0,
                    LensOffsetY = 0
                };

                int bufferSize = 0;
                // The same pooled allocation as for UDP; ownership of the returned buffer passes
                // on to Publish.
                var bufferPtr = _clooExecutor.RotateYuv420(dsImage.BufferPtr, (uint)dsImage.BufferLength, config, out bufferSize, AllocateMemory);

                var imgDiffFactor = _clooExecutor.ImageDiffFactor;
                var shouldRecord = _lastShouldRecord;

                Publish(bufferPtr, bufferSize, outputWidth, outputHeight, 0, imgDiffFactor, shouldRecord, 0, dsImage.IsDebugVideoSource, null);
            }
            // Reported for every frame, including skipped ones.
            PublishInputSize(dsImage.Width, dsImage.Height);
        }

        /// <summary>
        /// Fires InputChanged with the current source type only when the size differs from the
        /// stored one. SharpenStrength is reset from the new size before the event, and the stored
        /// size is updated after it.
        /// </summary>
        private void PublishInputSize(int width, int height)
        {
            if (_lastInputWidth != width || _lastInputHeight != height)
            {
                SetDefaultSharpenStrength(width, height);
                InputChanged?.Invoke(_lastSourceType, new Size(width, height));
                _lastInputWidth = width;
                _lastInputHeight = height;
            }
        }

        /// <summary>
        /// Non-square input, or any input from a PAL_ALT source, gets SharpenStrength_PAL; square
        /// input from any other type gets SharpenStrength_DEFAULT. Example: 720 by 576 gives -1,
        /// and 1080 by 1080 from a UDP source gives 10.
        /// </summary>
        private void SetDefaultSharpenStrength(int width, int height)
        {
            if (_lastSourceType == SourceType.PAL_ALT || width != height)
            {
                SharpenStrength = SharpenStrength_PAL;
            }
            else
            {
                SharpenStrength = SharpenStrength_DEFAULT;
            }
        }

        /// <summary>
        /// Publishes only a non-null buffer while not disposing. The RgbaBuffer returns the memory
        /// to the pool through its callback, so the ImageReceived subscribers receive the pooled
        /// buffer along with the frame.
        /// </summary>
        private void Publish(IntPtr bufferPtr, int bufferSize, int outputWidth, int outputHeight, int fokusAbsolut, double imgDiffFactor, bool shouldRecord, uint frameNo, bool isDebugVideoSource, JpgHelper.HeaderInfo? headerInfo)
        {
            if (bufferPtr != IntPtr.Zero && (_disposing || ImageReceived == null))
            {
                FreeMemory(bufferPtr, bufferSize);
                return;
            }
            if (bufferPtr != IntPtr.Zero && !_disposing)
            {
                if (FeatureToggles.WriteMotionDetectionInfoIntoLiveVideo)
                {
                    // Wraps the output buffer in a Bitmap without copying, so the text is drawn
                    // straight into the published pixels. The stride is bufferSize / outputHeight,
                    // for example 1080 * 1080 * 4 bytes / 1080 = 4320.
                    using (var img = new System.Drawing.Bitmap(outputWidth, outputHeight, bufferSize / outputHeight, PixelFormat.Format32bppArgb, bufferPtr))
                    using (var g = Graphics.FromImage(img))
                    {
                        _sb.Clear();
                        _sb.AppendLine(imgDiffFactor.ToString("F2"));

                        _sb.AppendLine(_timelapse ? "timelapse" : "");
                        _sb.AppendLine($@"whole diff: {_wholeImageDiff:F2}");
                        _sb.AppendLine($@"punctual motion weight: {_maxBlobWeight:F2}");
                        _sb.AppendLine(DateTime.UtcNow.ToString("HH:mm:ss.fff"));
                        g.DrawString(_sb.ToString(), _font, Brushes.Blue, new Point(100, 100));
                        
                    }
                }

                // ImgDiffFactor is null when diff calculation is off, so subscribers can tell a
                // missing value from zero.
                ImageReceived?.Invoke(new RgbaBuffer(() => FreeMemory(bufferPtr, bufferSize))
                {
                    Width = outputWidth,
                    Height = outputHeight,
                    BufferPtr = bufferPtr,
                    BufferSize = bufferSize,
                    FocusAbsolute = fokusAbsolut,
                    ImgDiffFactor = _clooExecutor.CalculateImageDiff ? (double?)imgDiffFactor : null,
                    ShouldRecord = shouldRecord,
                    FrameNo = frameNo,
                    IsDebugVideoSource = isDebugVideoSource
                },
                headerInfo
                );
            }
        }

        /// <summary>
        /// Starts the selection timer regardless of strategy. Outside SURFACE_CAMERA this is the
        /// only way the timer runs, and any later EnsureSelection stops it again.
        /// </summary>
        public void Restart()
        {
            DisableTimer();
            EnableTimer();
        }

        private void EnableTimer()
        {
            if (!_timerEnabled)
            {
                _t.Elapsed += _t_Elapsed;
                _t.Start();
                _timerEnabled = true;
            }
        }
        private void DisableTimer()
        {
            if (_timerEnabled)
            {
                _t.Elapsed -= _t_Elapsed;
                _t.Stop();
                _timerEnabled = false;
            }
        }

        /// <summary>
        /// Every call first stops polling. Under SURFACE_CAMERA the selection itself is left to the
        /// timer; every other strategy selects at once.
        /// </summary>
        private void EnsureSelection()
        {
            lock (_selectionLock)
            {
                DisableTimer();

                // vorzeitiger abbruch, wenn gerade gecleant wird
                if (_disposing)
                {
                    return;
                }


                if (Strategy == SourceSelectionStrategy.SURFACE_CAMERA)
                {
                    _updateSurface = true;
                    EnableTimer();
                }
                else
                {
                    SelectSource();
                }
            }
        }

        #region Frame rate conversion
        /// <summary>
        /// Returns N so that every Nth frame is dropped, or 0 to keep all frames. Input rates are
        /// rounded to one decimal and matched within 0.1. For 20 fps output, 25 gives 5 and 30
        /// gives 3; for 25 fps output, 30 gives 6. Inputs at or below the output rate (10 and 20,
        /// or 10, 20 and 25) give 0. Any other pair throws NotImplementedException.
        /// </summary>
        private int GetFrameSkipInterval(double fpsInput, int fpsOutput)
        {
            int interval = 0;

            switch (fpsOutput)
            {
                case 20:
                    if (Math.Abs(Math.Round(fpsInput, 1) - 25) < 0.1)
                    {
                        interval = 5;
                    }
                    else if (Math.Abs(Math.Round(fpsInput, 1) - 30) < 0.1)
                    {
                        interval = 3;
                    }
                    else if (Math.Abs(Math.Round(fpsInput, 1) - 20) < 0.1)
                    {
                        interval = 0;
                    }
                    else if (Math.Abs(Math.Round(fpsInput, 1) - 10) < 0.1)
                    {
                        interval = 0;
                    }
                    else
                    {
                        throw new NotImplementedException($"Frame Skip für diese Framerate noch nicht eingebaut (fpsInput: {fpsInput} fpsOutput: {fpsOutput})");
                    }
                    break;
                case 25:
                    if (Math.Abs(Math.Round(fpsInput, 1) - 30) < 0.1)
                    {
                        interval = 6;
                    }
                    else if (Math.Abs(Math.Round(fpsInput, 1) - fpsOutput) < 0.1)
                    {
                        interval = 0;
                    }
                    else if (Math.Abs(Math.Round(fpsInput, 1) - 10) < 0.1)
                    {
                        interval = 0;
                    }
                    else if (Math.Abs(Math.Round(fpsInput, 1) - 20) < 0.1)
                    {
                        interval = 0;
                    }
                    else
                    {
                        throw new NotImplementedException($"Frame Skip für diese Framerate noch nicht eingebaut (fpsInput: {fpsInput} fpsOutput: {fpsOutput})");
                    }
                    break;
                default:
                    throw new NotImplementedException($"Frame Skip für diese Framerate noch nicht eingebaut (fpsInput: {fpsInput} fpsOutput: {fpsOutput})");
            }
            return interval;
        }
        #endregion

        #region Zoom
        /// <summary>
        /// Returns separate X and Y zoom factors. PAL input (720 by 576) uses a fixed pair per
        /// output format and ignores zoomFactor, and a format missing from the PAL table keeps 1.0.
        /// Other input is scaled by the ratio of output size to input size, times zoomFactor.
        /// </summary>
        private void GetZoom(OutputFormat outputFormat, ZoomStrategy zoomStrategy, int payloadWidth, int payloadHeight, int outputWidth, int outputHeight, float zoomFactor, out float resultZoomX, out float resultZoomY)
        {
            resultZoomX = 1.0f;
            resultZoomY = 1.0f;

            bool pal = payloadWidth == 720 && payloadHeight == 576;

            switch (zoomStrategy)
            {
                case ZoomStrategy.ZOOM_IN:
                    {
                        if (pal)
                        {
                            switch (outputFormat)
                            {
                                case OutputFormat._720x720x20:
                                    resultZoomX = 1.0667f;
                                    resultZoomY = 1.00001f;
                                    break;
                                case OutputFormat._1080x1080x20:
                                    resultZoomX = 1.60005f;
                                    resultZoomY = 1.500015f;
                                    break;
                                case OutputFormat._720x576x25:
                                    resultZoomX = 1.00001f;
                                    resultZoomY = 1.00001f;
                                    break;
                            }
                        }
                        else
                        {
                            // Example: 1920 by 1080 input on a 1080 by 1080 output gives ratios
                            // 0.5625 and 1.0. Non-square input takes the larger ratio, so the
                            // height fills the output and the width is cropped. Square input takes
                            // the smaller ratio.
                            var tileRelationX = (float)outputWidth / payloadWidth;
                            var tileRelationY = (float)outputHeight / payloadHeight;

                            var zoom = Math.Max(tileRelationX, tileRelationY) * 1.00001f;
                            if (outputFormat == OutputFormat._720x576x25)
                            {
                                zoom = Math.Max(tileRelationX, tileRelationY) * 1.00001f;
                            }
                            else if (payloadWidth == payloadHeight)
                            {
                                zoom = Math.Min(tileRelationX, tileRelationY) * 1.00001f;
                            }
                            else
                            {
                                zoom = Math.Max(tileRelationX, tileRelationY) * 1.00001f;
                            }
                            resultZoomX = zoom * zoomFactor;
                            resultZoomY = zoom * zoomFactor;
                        }
                        break;
                    }
                case ZoomStrategy.ZOOM_OUT:
                    {
                        if (pal)
                        {
                            switch (outputFormat)
                            {
                                case OutputFormat._720x720x20:
                                    resultZoomX = 1.0001f;
                                    resultZoomY = 0.9375f;
                                    break;
                                case OutputFormat._1080x1080x20:
                                    resultZoomX = 1.50015f;
                                    resultZoomY = 1.40625f;
                                    
                                    break;
                                case OutputFormat._720x576x25:
                                    resultZoomX = 1.00001f;
                                    resultZoomY = 1.00001f;
                                    break;
                            }
                        }
                        else
                        { 
                            // ZOOM_OUT always takes the smaller ratio, so the whole frame fits:
                            // the 1920 by 1080 example gives 0.5625 and leaves empty bands above
                            // and below.
                            var tileRelationX = (float)outputWidth / payloadWidth;
                            var tileRelationY = (float)outputHeight / payloadHeight;
                            var zoom = Math.Min(tileRelationX, tileRelationY) * 1.00001f;

                            if (outputFormat == OutputFormat._720x576x25)
                            {
                                zoom = Math.Min(tileRelationX, tileRelationY) * 1.00001f;
                            }
                            else if (payloadWidth == payloadHeight) 
                            {
                                zoom = Math.Min(tileRelationX, tileRelationY) * 1.00001f;
                            }
                            else
                            {
                                zoom = Math.Min(tileRelationX, tileRelationY) * 1.00001f;
                            }
                            resultZoomX = zoom * zoomFactor;
                            resultZoomY = zoom * zoomFactor;
                        }
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Names are listed as DirectShow live devices, then UDP streams, then the third provider's
        /// sources; names that occur in more than one provider are kept twice.
        /// </summary>
        public void RefreshSources()
        {
            _sources.Clear();
            _sources.AddRange(_directShowLiveVideoSourceProvider.LiveVideoSources);
            _sources.AddRange(_udpLiveVideoSourceProvider.LiveVideoSources);
            _sources.AddRange(_directShowVideoSourceProvider.LiveVideoSources);

            _sourcesLoaded = true;
        }

        #region events
        /// <summary>
        /// _disposing goes first, so frame handlers stop and the EnsureSelection triggered by
        /// clearing SelectedSource returns at once. Clearing the source detaches its handler and
        /// turns off publishing before the providers are disposed.
        /// </summary>
        public void Dispose()
        {
            _disposing = true;

            // vom EventAggregator abmelden
            EventAggregator.EventAggregator.Instance.Unsubscribe(this);

            lock (_selectionLock)
            {
                DisableTimer();
            }

            // aufräumen (wichtig!)
            SelectedSource = null;
            _directShowVideoSourceProvider.Dispose();
            _directShowLiveVideoSourceProvider.Dispose();
            _udpLiveVideoSourceProvider.Dispose();
            _t.Dispose();
            _font.Dispose();
            _mresScreenshot.Dispose();
        }

        /// <summary>
        /// Acts only under the SURFACE_CAMERA strategy; otherwise the call is ignored.
        /// </summary>
        public void Publish(bool publish)
        {
            if (Strategy == SourceSelectionStrategy.SURFACE_CAMERA)
            {
                if (SelectedSource != null && SelectedSource.Publish != publish)
                {
                    SelectedSource.Publish = publish;
                }
            }
        }

        /// <summary>
        /// Stops the timer while SelectSource runs, so the next tick does not overlap a slow pass;
        /// finally restarts it even when selection throws, unless the timer was disabled meanwhile.
        /// </summary>
        void _t_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_selectionLock)
            {
                if (_disposing)
                {
                    return;
                }
                try
                {
                    _t.Stop();
                    SelectSource();
                }
                finally
                {
                    if (_timerEnabled)
                    {
                        _t.Start();
                    }
                }
            }
        }

        void _selectedSource_ImageReceived(ReceivedImage receivedImage)
        {
            ProcessReceivedImage(receivedImage);
        }

        #endregion
        #region process images

        /// <summary>
        /// A frame of any other type throws on the thread that delivered it.
        /// </summary>
        void ProcessReceivedImage(ReceivedImage receivedImage)
        {
            if (receivedImage is ReceivedUdpImage)
            {
                ProcessUdp((ReceivedUdpImage)receivedImage);
            }
            else if (receivedImage is ReceivedDirectShowImage)
            {
                ProcessDirectShow((ReceivedDirectShowImage)receivedImage);
            }
            else
            {
                throw new InvalidOperationException("unknown imagetype received");
            }
        }
        #endregion
        #region Kameradrehung

        /// <summary>
        /// Only records the angle and its arrival time; ProcessUdp decides per frame whether the
        /// angle is still fresh.
        /// </summary>
        public void OnEventHandler(HDKameraBildRotationCANChanged e)
        {
            _kameraHdBildRotationGrad = e.RotationWinkelGrad;
            _lastKameraHdBildRotation = DateTime.UtcNow;
        }

        #endregion
        #region Linsenkorrektur

        /// <summary>
        /// The values take effect with the next UDP frame; DirectShow frames never use them.
        /// </summary>
        public void OnEventHandler(LensCorrectionChanged e)
        {
            _lensCorrectionActive = e.IsActive;
            _lensCorrectionCoefficient1 = e.LensCoefficient1;
            _lensCorrectionCoefficient2 = e.LensCoefficient2;
            _lensCorrectionCoefficient3 = e.LensCoefficient3;
            _lensCorrectionOffsetX = e.LensOffsetX;
            _lensCorrectionOffsetY = e.LensOffsetY;
            _lensCorrectionZoomFactorX = e.ZoomFactorX;
            _lensCorrectionZoomFactorY = e.ZoomFactorY;
        }

        #endregion
        #region load sources

        /// <summary>
        /// Works out the source that should be active under the current strategy. It raises
        /// DoubleCameraDetected when a switch between a UDP stream and a DirectShow device with
        /// preferred settings happens while the old one is still delivering. It then assigns the
        /// result to SelectedSource. A null result clears the selection, which runs one more
        /// EnsureSelection pass through the setter. Strategies other than AUTO and MANUAL leave the
        /// result null.
        /// </summary>
        void SelectSource()
        {
            ILiveVideoSource selectedSource = null;

            switch (Strategy)
            {
                case SourceSelectionStrategy.AUTO:
                    {
                        // Source objects are fetched for every known name, and sources not yet
                        // running are started, so AUTO can watch all inputs for frames.
                        var udpSources = _udpLiveVideoSourceProvider.LiveVideoSources;
                        var udpLVS = udpSources.Select(lvs => _udpLiveVideoSourceProvider.GetLiveVideoSource(lvs, -1)).ToList();
                        var dsSources = _directShowLiveVideoSourceProvider.LiveVideoSources;
                        var dsLVS = dsSources.Select(lvs => _directShowLiveVideoSourceProvider.GetLiveVideoSource(lvs, _forceInputPinIndex)).ToList();

                        if (dsLVS != null)
                        {
                            // One-shot after EnsureSelection ran under SURFACE_CAMERA: surface
                            // cameras that are running and publishing stop publishing.
                            if (_updateSurface == true)
                            {
                                _updateSurface = false;
                                foreach (var source in dsLVS)
                                {
                                    if (source != null && source.IsSurfaceCamera && source.IsRunning && source.Publish)
                                    {
                                        source.Publish = false;
                                    }
                                }
                            }
                        }

                        // list with all sources ordered by last received date
                        var sources = udpLVS.Union<ILiveVideoSource>(dsLVS).Where(s => s != null).OrderByDescending(s => s.LastReceived).ToList();
                        // start all sources which are not started yet
                        sources.Where(s => s.IsRunning == false).ToList().ForEach(s => { s.Run(false); Thread.Sleep(1); });
                        // ermittle sources mit input signal
                        var sourcesWithInput = sources.Where(s => LiveVideoProvider.IsReallyRunning(s)).ToArray();
                        // ermittle sources ohne input signal
                        var sourcesWithoutInput = sources.Where(s => !LiveVideoProvider.IsReallyRunning(s)).ToArray();

                        // sources, die jetzt input haben und zuvor keinen hatten
                        var selectedWithInput = sourcesWithInput.Where(s => _sourcesWithoutInput != null && _sourcesWithoutInput.Contains(s)).ToArray();

                        // Sources that gained input since the last pass are preferred first. When
                        // name patterns are configured they filter these sources; otherwise
                        // devices with preferred DirectShow settings sort first, then those with
                        // the most recent frame. If patterns are configured but none matches, no
                        // preference is made.
                        ILiveVideoSource[] selectedPreference = null;

                        if (selectedWithInput.Length > 0)
                        {
                            if (PreferredNamePatterns.Length > 0)
                            {
                                selectedPreference = selectedWithInput.Where(s => PreferredNamePatterns.Any(p => p.IsMatch(s.Name))).OrderByDescending(x=>x.LastReceived).ToArray();
                            }
                            else
                            {
                                selectedPreference = selectedWithInput.OrderByDescending(x => DirectShowVideoInputDeviceSettings.PreferredSettingsExistForDevice(x.Name)).ThenByDescending(s => s.LastReceived).ToArray();
                            }
                        }

                        var selectedPreferenceLVS = selectedPreference != null ? selectedPreference.FirstOrDefault() : null;

                        // wenn eine neue Kamera angeschlossen wird, ODER die akutelle Kamrea abgezogen wird
                        if ((_sourcesWithInput != null && sourcesWithInput.Any(s => !_sourcesWithInput.Contains(s))) || (_sourcesWithoutInput != null && sourcesWithoutInput.Any(s => !_sourcesWithoutInput.Contains(s))))
                        {
                            // Fires when a source has entered either list since the last pass. On
                            // the first pass both previous arrays are null, so nothing fires.
                            InputSourcesChanged?.Invoke(sourcesWithInput.Select(s => s.Name).ToArray(), sourcesWithoutInput.Select(s => s.Name).ToArray()); 
                        }

                        _sourcesWithInput = sourcesWithInput;
                        _sourcesWithoutInput = sourcesWithoutInput;

                        // Precedence: a newly live preferred source first, then the current source
                        // while it still has input, then the fallback chain below. The chain tries
                        // matching newly live sources, matching live sources, any newly live
                        // source and any live source, each ordered by latest frame, and yields
                        // null if nothing has input.
                        if (selectedPreferenceLVS != null)
                        {
                            selectedSource = selectedPreferenceLVS;
                        }
                        else if (sourcesWithInput.Contains(SelectedSource))
                        {
                            selectedSource = SelectedSource;
                        }
                        else
                        {
                            if (PreferredNamePatterns.Length > 0)
                            {
                                // das zuletzt eingesteckte device HAT input und korrespondiert zum pattern
                                selectedSource = selectedWithInput
                                .Where(s => PreferredNamePatterns.Any(p => p.IsMatch(s.Name)))
                                .OrderByDescending(s => s.LastReceived).FirstOrDefault();
                            }

                            if (selectedSource == null && PreferredNamePatterns.Length > 0)
                            {
                                selectedSource = sourcesWithInput
                               .Where(s => PreferredNamePatterns.Any(p => p.IsMatch(s.Name)))
                               .OrderByDescending(s => s.LastReceived).FirstOrDefault();
                            }
                            if (selectedSource == null)
                            {
                                selectedSource = selectedWithInput.OrderByDescending(s => s.LastReceived).FirstOrDefault();
                            }
                            if (selectedSource == null)
                            {
                                selectedSource = sourcesWithInput.OrderByDescending(s => s.LastReceived).FirstOrDefault();
                            }
                        }
                        break;
                    }
                // Looks the stored name up in the UDP provider, then the DirectShow live provider,
                // then the third provider; an unknown or null name leaves the result null.
                case SourceSelectionStrategy.MANUAL:
                    {
                        if (UserSelectedSource != null)
                        {
                            var udpSources = _udpLiveVideoSourceProvider.LiveVideoSources;
                            var dsSources = _directShowLiveVideoSourceProvider.LiveVideoSources;
                            var dsvSources = _directShowVideoSourceProvider.LiveVideoSources;

                            if (udpSources.Contains(UserSelectedSource))
                            {
                                selectedSource = _udpLiveVideoSourceProvider.GetLiveVideoSource(UserSelectedSource, -1);
                            }
                            else if (dsSources.Contains(UserSelectedSource))
                            {
                                selectedSource = _directShowLiveVideoSourceProvider.GetLiveVideoSource(UserSelectedSource, _forceInputPinIndex);
                            }
                            else if (dsvSources.Contains(UserSelectedSource))
                            {
                                selectedSource = _directShowVideoSourceProvider.GetLiveVideoSource(UserSelectedSource, -1);
                            }
                        }
                        break;
                    }
            }

            // Compares the current source with the candidate before the switch. A last frame
            // within 10 seconds means the old camera is still delivering, the five-minute gate
            // limits how often the event fires, and surface cameras never trigger it.
            if (SelectedSource is UdpLiveVideoSource && selectedSource is DirectShowLiveVideoSource && DirectShowVideoInputDeviceSettings.PreferredSettingsExistForDevice(selectedSource.Name))
            {
                var lastActive = (DateTime.UtcNow - ((UdpLiveVideoSource)SelectedSource).LastReceived).TotalSeconds;

                if (lastActive < 10)
                {
                    if ((DateTime.UtcNow - _lastDoubleCameraNotification).TotalMinutes > 5)
                    {
                        if (!selectedSource.IsSurfaceCamera)
                        {
                            _lastDoubleCameraNotification = DateTime.UtcNow;
                            DoubleCameraDetected?.Invoke(true);
                        }
                    }
                }
            }
            else if (SelectedSource is DirectShowLiveVideoSource && DirectShowVideoInputDeviceSettings.PreferredSettingsExistForDevice(SelectedSource.Name) && selectedSource is UdpLiveVideoSource)
            {
                var lastActive = (DateTime.UtcNow - ((DirectShowLiveVideoSource)SelectedSource).LastReceived).TotalSeconds;

                if (lastActive < 10)
                {
                    if ((DateTime.UtcNow - _lastDoubleCameraNotification).TotalMinutes > 5)
                    {
                        if (!SelectedSource.IsSurfaceCamera)
                        {
                            _lastDoubleCameraNotification = DateTime.UtcNow;
                            DoubleCameraDetected?.Invoke(true);
                        }
                    }
                }
            }

            // With a debugger attached, a MANUAL pass that found nothing keeps the current source
            // instead of clearing it.
            if (Debugger.IsAttached)
            {
                if (selectedSource != null || Strategy != SourceSelectionStrategy.MANUAL)
                {
                    SelectedSource = selectedSource;
                }
            }
            else
            {
                SelectedSource = selectedSource;
            }
        }
        #endregion

        #region Bildaufnahme
        /// <summary>
        /// Blocks the caller, with no timeout, until a frame handler has rendered a still, then
        /// copies it into a new 32-bit ARGB bitmap. Returns null when the rendered buffer is empty.
        /// The flag is cleared in finally even if the copy throws.
        /// </summary>
        public System.Drawing.Bitmap GetCurrentImage()
        {
            System.Drawing.Bitmap result = null;

            try
            {
                _screenshoting = true;
                _mresScreenshot.Wait();
                // Reset right after waking, so the next call waits for a fresh frame instead of
                // returning at once.
                _mresScreenshot.Reset();

                if (_screenshot != null && _screenshot.BufferPtr != IntPtr.Zero && _screenshot.BufferSize > 0)
                {
                    var bitmap = new System.Drawing.Bitmap(_screenshot.Width, _screenshot.Height, PixelFormat.Format32bppArgb);
                    BitmapData bitmapData = null;

                    try
                    {
                        bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, _screenshot.Width, _screenshot.Height),
                            ImageLockMode.WriteOnly, bitmap.PixelFormat);

                        // Copies BufferSize bytes straight into the bitmap's locked pixel memory.
                        NativeMethods.CopyMemory(bitmapData.Scan0, _screenshot.BufferPtr, (uint)_screenshot.BufferSize);

                        result = bitmap;
                    }
                    finally
                    {
                        if (bitmapData != null)
                        {
                            bitmap.UnlockBits(bitmapData);
                        }
                    }
                }
            }
            finally
            {
                _screenshoting = false;
            }

            return result;
        }

        /// <summary>
        /// Renders the still at native size. UDP frames use only the header's output size and
        /// rotation, and DirectShow frames get no rotation. Zoom, offsets, lens correction and CAN
        /// rotation are not applied, sharpening is fixed at 10 and interpolation at bilinear. Each
        /// branch stores the result, clears the flag so later frames skip this work, and then wakes
        /// GetCurrentImage.
        /// </summary>
        private void DoScreenShot(ReceivedImage receivedImage)
        {
            if (_screenshoting)
            {
                if (receivedImage is ReceivedUdpImage udpImage)
                {
                    bool pal = udpImage.HeaderInfo.Width == 720 && udpImage.HeaderInfo.Height == 576;

                    var config = new PipelineConfig()
                    {
                        ColorSpace = GetColorSpace(udpImage),
                        InputWidth = udpImage.HeaderInfo.Width,
                        InputHeight = udpImage.HeaderInfo.Height,
                        WeaveFieldMode = pal ? WeaveFieldMode.WAVE_FIELD_MODE_CORRECT : WeaveFieldMode.NONE,
                        DeinterlaceMode = pal ? DeinterlaceMode.DEINTERLACE_TO_TOP : DeinterlaceMode.NONE,
                        RotationInDegree = -udpImage.HeaderInfo.RotationInZehntelGrad / SharpenStrength_DEFAULT,
                        OutputWidth = udpImage.HeaderInfo.OutputWidth,
                        OutputHeight = udpImage.HeaderInfo.OutputHeight,
                        InterpolationMode = InterpolationMode.BILINEAR,
                        SharpenStrength = 10,
                        ZoomX = pal ? 1.0667f : 1.0f,
                        ZoomY = pal ? 1.00001f : 1.0f,
                        OffsetX = 0,
                        OffsetY = 0
                    };

                    int bufferSize = 0;
                    var bufferPtr = _clooExecutor.RotateYuv420(udpImage.BufferPtr, (uint)udpImage.BufferLength, config, out bufferSize, AllocateMemory);

                    _screenshot = new RgbaBuffer(() => FreeMemory(bufferPtr, bufferSize))
                    {
                        BufferPtr = bufferPtr,
                        BufferSize = bufferSize,
                        Width = udpImage.HeaderInfo.OutputWidth,
                        Height = udpImage.HeaderInfo.OutputHeight,
                    };

                    // The flag is cleared before signalling, so by the time the waiting caller
                    // resumes, no further still is rendered.
                    _screenshoting = false;
                    _mresScreenshot.Set();
                }
                else if (receivedImage is ReceivedDirectShowImage dsImage)
                {
                    bool pal = dsImage.Width == 720 && dsImage.Height == 576;

                    // Input mode ist PAL -> 768x576 werden erzeugt
                    var zoomX = dsImage.Width == 720 && dsImage.Height == 576 ? 1.0667f : 1.0f;
                    // The same zoom pair that GetZoom uses for PAL input with the 720 by 720
                    // format under ZOOM_IN.
                    var zoomY = dsImage.Width == 720 && dsImage.Height == 576 ? 1.00001f : 1.0f;

                    var config = new PipelineConfig()
                    {
                        ColorSpace = GetColorSpace(dsImage),
                        InputWidth = dsImage.Width, 
                        InputHeight = dsImage.Height, 
                        WeaveFieldMode = WeaveFieldMode.NONE,
                        DeinterlaceMode = pal ? DeinterlaceMode.DEINTERLACE_TO_TOP : DeinterlaceMode.NONE,
                        RotationInDegree = 0, 
                        OutputWidth = pal ? 768 : dsImage.Width,
                        OutputHeight = dsImage.Height,
                        InterpolationMode = InterpolationMode.BILINEAR, 
                        SharpenStrength = 10,
                        ZoomX = zoomX,
                        ZoomY = zoomY,
                        OffsetX = 0,
                        OffsetY = 0,
                        LensCoefficient1 = 0,
                        LensCoefficient2 = 0,
                        LensCoefficient3 = 0,
                        LensOffsetX = 0,
                        LensOffsetY = 0
                    };

                    int bufferSize = 0;
                    var bufferPtr = _clooExecutor.RotateYuv420(dsImage.BufferPtr, (uint)dsImage.BufferLength, config, out bufferSize, AllocateMemory);

                    _screenshot = new RgbaBuffer(() => FreeMemory(bufferPtr, bufferSize))
                    {
                        BufferPtr = bufferPtr,
                        BufferSize = bufferSize,
                        Width = pal ? 768 : dsImage.Width,
                        Height = dsImage.Height
                        
                        
                    };

                    _screenshoting = false;
                    _mresScreenshot.Set();
                }
                else
                {
                    // Reached only from the frame handlers, which already reject other types, so
                    // this mirrors the check in ProcessReceivedImage.
                    throw new InvalidOperationException("unknown imagetype received");
                }
            }
        }
        #endregion

        #region ColorSpace Mapping
        /// <summary>
        /// UDP frames map to I420 or NV12; any other colour space throws.
        /// </summary>
        private OpenCLNET.ColorSpace GetColorSpace(ReceivedUdpImage udpImage)
        {
            if (udpImage == null)
            {
                throw new ArgumentNullException(nameof(udpImage));
            }

            switch (udpImage.ColorSpace)
            {
                case ColorSpace.I420:
                    return OpenCLNET.ColorSpace.I420;
                case ColorSpace.NV12:
                    return OpenCLNET.ColorSpace.NV12;
                default:
                    throw new InvalidOperationException("ColorSpace not supported for Udp");
            }
        }

        /// <summary>
        /// DirectShow frames map to YUY2 or UYVY; any other colour space throws.
        /// </summary>
        private OpenCLNET.ColorSpace GetColorSpace(ReceivedDirectShowImage dsImage)
        {
            if (dsImage == null)
            {
                throw new ArgumentNullException(nameof(dsImage));
            }


            switch (dsImage.ColorSpace)
            {
                case ColorSpace.YUY2:
                    return OpenCLNET.ColorSpace.YUY2;
                case ColorSpace.UYVY:
                    return OpenCLNET.ColorSpace.UYVY;
                default:
                    throw new InvalidOperationException("ColorSpace not supported for DirectShow");
            }
        }
        #endregion
        #region indicate PAL in MiddleCenter location

        /// <summary>
        /// hilfsmethode aufgrund der beobachtung, dass kameras oft sehr kurz inputs ins dshow melden "ich habe einen input", gefolgt von "jetzt aber nicht mehr"
        /// somit sind sie nicht wirklich running.
        /// </summary>
        internal static bool IsReallyRunning(ILiveVideoSource s)
        {
            // A source counts as running only if its last frame is at most 3 seconds old, which
            // filters out brief signal reports.
            return s.LastReceived >= DateTime.UtcNow.AddSeconds(-3);
        }

        bool _zoomBildOben = false;
        #endregion

        #region Aufnahme Entscheiden

        /// <summary>
        /// Result of the previous record decision, which the frame handlers attach to each
        /// published frame. It starts true, so frames before the first decision are marked for
        /// recording.
        /// </summary>
        bool _lastShouldRecord = true;
        float _zoomMultiplikator = 1;

        // immer bestätigen, post-bewegung-time: 240ms dauer
        Stopwatch _timeSinceLastMotion = new Stopwatch();
        /// <summary>
        /// Frames within 240 ms after the last motion frame are still recorded.
        /// </summary>
        TimeSpan _postMotionRecordTime = TimeSpan.FromMilliseconds(240);

        /// <summary>
        /// Called by the executor with the frame's diff factor, and PAL input always records.
        /// Otherwise a frame records when its factor is at least 0.8, which restarts the
        /// post-motion timer. It also records inside the 240 ms after the last motion, or under the
        /// timelapse rule below. The decision is stored for the frame handlers and the overlay.
        /// </summary>
        private bool CustomShouldRecordCalculationMethod(float imageDiffFactor)
        {
            _shouldRecordFrameNo++;

            if (_lastInputWidth == 720 && _lastInputHeight == 576)
            {
                _lastShouldRecord = true;
                return true;
            }
            bool shouldRecord = false;
            bool isTimelapse = false;

            // reset post motion timer ...             
            if (shouldRecord == false && imageDiffFactor >= 0.8)
            {
                _timeSinceLastMotion.Restart();
                shouldRecord = true;
            }

            // ... ggf innerhalb der nachlaufzeit
            if (shouldRecord == false && _timeSinceLastMotion.Elapsed <= _postMotionRecordTime)
            {
                shouldRecord = true;
            }

            // Timelapse rule: while no frame has been recorded yet, a frame records when nothing
            // else chose it. After that, any frame 5 or more frames past the last recorded one
            // records and is marked timelapse. Example: with the last record at frame 10 and
            // frames 11 to 14 idle, frame 15 records; at 20 fps that is 4 frames per second
            // without motion.
            if (shouldRecord == false && _lastShouldRecordFrameNo == 0 || (_lastShouldRecordFrameNo != 0 && (_shouldRecordFrameNo - _lastShouldRecordFrameNo) >= 5))
            {
                shouldRecord = true;
                isTimelapse = true;
            }

            // update wann zuletzt recorded
            if (shouldRecord)
            {
                // Only recorded frames move the timelapse reference, so idle stretches count up
                // from the last recorded frame.
                _lastShouldRecordFrameNo = _shouldRecordFrameNo;
            }

            _lastShouldRecord = shouldRecord;
            // True for any frame that is not recorded or is recorded by the timelapse rule; only
            // the overlay text uses it.
            _timelapse = (shouldRecord == false || (shouldRecord == true && isTimelapse == true));
            return shouldRecord;
        }
        #endregion
    }
}
