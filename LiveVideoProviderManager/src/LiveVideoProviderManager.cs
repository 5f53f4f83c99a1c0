/*
 * Connects a live video provider to the screen. It subscribes to the provider's frame, input and
 * source events, and picks an output format from the detected source type and size. For every
 * frame it draws the laser measurement, autofocus sampling, debug text and OSD overlays directly
 * into the frame's own pixels. The finished frame is copied into the current Map, passed to
 * wireless clients when any are connected, and queued for the UI thread. The UI thread shows only
 * the newest queued frame, through either a WriteableBitmap or an InteropBitmap over the Map's
 * memory section. Init must run before any member that reads the provider, and Dispose detaches
 * the provider events before disposing it.
 */
using EventAggregator;
using EventAggregator.Events.Hardware;
using LiveVideoProvider;
using LiveVideoProvider.UDP;
using Osd;
using PeripherieBus.Contract;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utilities.Imaging;
using Utilities.Performance;
using VideoContract;



namespace LiveVideoProviderManager
{
   
    /// <summary>
    /// Implements both aggregator subscriber interfaces. The subscription itself is posted to the
    /// UI dispatcher in the constructor, so zoom, position and sharpness events arrive only after
    /// the dispatcher has run that call, and stop when Dispose unsubscribes.
    /// </summary>
    public class LiveVideoProviderManager: INotifyPropertyChanged, IDisposable, ISubscriber<VideoBildZoomPositionChanged>, ISubscriber<HDKameraBildSchärfeChanged>
    {
        /// <summary>
        /// Windows memory copy used to move whole frames between unmanaged buffers. It copies
        /// exactly count bytes, so both regions must hold at least that many bytes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

        /// <summary>
        /// Raised once for every handled frame, from the provider's thread, after the frame has
        /// been copied and queued. It is raised even when that copy step throws.
        /// </summary>
        public event Action FrameChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The first argument tells whether a picture is present. The second passes along the
        /// start-record flag set by IgnoreNextBildWeg, and it is always false when the picture is
        /// gone.
        /// </summary>
        public event Action<bool, bool> BildDaChanged;
        public event Action<bool> DoubleCameraDetected;
        /// <summary>
        /// Forwards the value reported by the current HDAutoFokus instance.
        /// </summary>
        public event Action<int> AutoFokusHDChanged;
        public event Action<bool> RemoteKameraAnAus;
        public event Action ZoomChanged;
        public event Action OutputFormatChanged;
        /// <summary>
        /// Raised by the LastInputSize setter, and only when the size really changes.
        /// </summary>
        public event Action<System.Drawing.Size> InputFormatChanged;

        
        /// <summary>
        /// Both start at -1, so the first frame always counts as a size change and sets up the
        /// bitmap and the Map.
        /// </summary>
        private int _lastWidth = -1;
        private int _lastHeight = -1;
        private bool _isLiveBild = true;


        /// <summary>
        /// Draws into every frame, and its MaxRgbValue drives the exposure hints raised through
        /// ChangeBelichtungszeit.
        /// </summary>
        public Lasermessung Lasermessung { get; } = new Lasermessung();

        /// <summary>
        /// Both formats use 32 bits, four bytes per pixel, which matches the Width * 4 stride used
        /// to wrap incoming frames. Frames are opaque (alpha 255), so premultiplied drawing gives the
        /// same pixels; unlike Format32bppArgb, libgdiplus (Mono) draws it straight into the frame.
        /// </summary>
        private System.Windows.Media.PixelFormat _pixelFormatWpf = PixelFormats.Bgra32;
        private System.Drawing.Imaging.PixelFormat _pixelFormatDrawing = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
        private Font _fontDebugVideoSource = new Font("Arial", 16f);

        private IPeripherie _peripherie;

        /// <summary>
        /// Null until Init runs, and most properties read it without a null check.
        /// </summary>
        protected ILiveVideoProvider _iLiveVideoProvider;

        /// <summary>
        /// Hole den Provider
        /// </summary>
        public ILiveVideoProvider ILiveVideoProvider
        {
            get { return _iLiveVideoProvider; }
        }

        private IOsd _osd = null;

        // Aktueller Frame bevor er in die Datei aufgenommen wird
        public long AktRecordFrameNr { get; private set; }

        public IRecord Record { get; set; }

        // To broadcast the Live Video to the WLAN
        private LiveVideoSender _liveVideoSender;

        /// <summary>
        /// Null before Init and after DisableWlanBild.
        /// </summary>
        public LiveVideoSender LiveVideoSender
        {
            get { return _liveVideoSender; }
        }

        // Size des Videos, was vom Grabber gelierfert wird, was wir intern verarbeiten
        protected System.Drawing.Size _lastInputSize;

        /// <summary>
        /// Assigned only from the InputChanged handler. The setter raises no events when the size
        /// is unchanged.
        /// </summary>
        public System.Drawing.Size LastInputSize
        {
            get { return _lastInputSize; }
            private set
            {
                if (_lastInputSize != value)
                {
                    _lastInputSize = value;
                    InputFormatChanged?.Invoke(value);
                    OnPropertyChanged(nameof(LastInputSize));
                }
            }
        }

        // Das Video kommt im RGB32 Format rein.
        public IOsd Osd
        {
            get { return _osd; }
        }

        private System.Drawing.Brush _backgroundBrushOSD;

        /// <summary>
        /// Both brushes are handed to the OSD when Init constructs it, so they must be assigned
        /// before Init. Later assignments only change the stored field.
        /// </summary>
        public System.Drawing.Brush BackgroundBrushOSD
        {
            set { _backgroundBrushOSD = value; }
            get { return _backgroundBrushOSD; }
        }

        private System.Drawing.Brush _foregroundBrushOSD;

        public System.Drawing.Brush ForegroundBrushOSD
        {
            set { _foregroundBrushOSD = value; }
            get { return _foregroundBrushOSD; }
        }

        /// <summary>
        /// Used when _useWriteableBitmap is false. It is a view onto Map.Section, so copying into
        /// Map.BufferPtr and calling Invalidate is enough to refresh it.
        /// </summary>
        private InteropBitmap _interopBitmap;
        /// <summary>
        /// Points at one of the four fixed-size bitmaps below, chosen by frame height in the frame
        /// handler. It stays null until the first frame arrives.
        /// </summary>
        private WriteableBitmap _writeableBitmap;
        private WriteableBitmap _writeableBitmapHd;
        private WriteableBitmap _writeableBitmapHd1440;
        private WriteableBitmap _writeableBitmapPal;
        private WriteableBitmap _writeableBitmapSurfaceCamera;

        /// <summary>
        /// Signalled by the frame handler once a frame's height matches the selected output format.
        /// WaitOneMapSize blocks on it and ResetMapSizeEvent rearms it.
        /// </summary>
        private ManualResetEvent _resetEventMapSize = new ManualResetEvent(false);

        private OutputFormat? _forceOutputFormat = null;

        /// <summary>
        /// Returns whichever bitmap the current mode uses. PropertyChanged for ImageSource is
        /// raised whenever the frame size changes and a new bitmap is chosen.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {

                if (_useWriteableBitmap)
                {
                    return _writeableBitmap;
                }
                else
                {
                    return _interopBitmap;
                }
            }
        }

        /// <summary>
        /// Set only by Publish, and the setter raises no change notification.
        /// </summary>
        public bool IsLiveBild
        {
            get { return _isLiveBild; }
            private set
            {
                if (_isLiveBild != value)
                {
                    _isLiveBild = value;
                }
            }
        }

        /// <summary>
        /// Both sizes come straight from the provider and are announced as changed after every
        /// SetOutputFormat. Reading them before Init fails because the provider is still null.
        /// </summary>
        public int VideoOutputWidth
        {
            get
            {
                return _iLiveVideoProvider.OutputWidth;

            }
        }

        public int VideoOutputHeight
        {
            get
            {
                return _iLiveVideoProvider.OutputHeight;

            }
        }

        public int FramesPerSecond
        {
            get { return _iLiveVideoProvider.FramesPerSecond; }
        }

        /// <summary>
        /// Maps the provider's OutputFormat to the contract's frame format and back. HD_Kamera_16_9
        /// pairs with FormatYUV420, HD_Kamera_4_3 with FormatYUV420HD, PAL with FormatYUV420SD and
        /// Hd1440 with FormatYUV420HD1440. Any other provider format reads as Unknown.
        /// </summary>
        public VideoContract.VideoFrameFormat VideoOutputFormat
        {
            get
            {
                switch (_iLiveVideoProvider.OutputFormat)
                {
                    case OutputFormat.HD_Kamera_16_9:
                        return VideoFrameFormat.FormatYUV420;
                    case OutputFormat.HD_Kamera_4_3:
                        return VideoFrameFormat.FormatYUV420HD;
                    case OutputFormat.PAL:
                        return VideoFrameFormat.FormatYUV420SD;
                    case OutputFormat.Hd1440:
                        return VideoFrameFormat.FormatYUV420HD1440;

                    default:
                        return VideoFrameFormat.Unknown;
                }
            }
            // An unmapped value leaves the provider's format unchanged, but the OSD scale is still
            // recomputed and OutputFormatChanged still fires.
            set
            {
                switch (value)
                {
                    case VideoFrameFormat.FormatYUV420SD:
                        _iLiveVideoProvider.OutputFormat = OutputFormat.PAL;
                        break;
                    case VideoFrameFormat.FormatYUV420:
                        _iLiveVideoProvider.OutputFormat = OutputFormat.HD_Kamera_16_9;
                        break;
                    case VideoFrameFormat.FormatYUV420HD:
                        _iLiveVideoProvider.OutputFormat = OutputFormat.HD_Kamera_4_3;
                        break;
                    case VideoFrameFormat.FormatYUV420HD1440:
                        _iLiveVideoProvider.OutputFormat = OutputFormat.Hd1440;
                        break;
                    default:
                        break;
                }
                UpdateScale_OSD();
                OutputFormatChanged?.Invoke();
            }
        }

        public double ScaleFaktorBildGröße { get; set; }

        // Alles ist initialisiert. Ab jetzt landen die Bilder nicht im Video,
        // sondern in den Einzelbildern
        public bool IsInitialized { get; set; }

        /// <summary>
        /// Video-Einstellungen dürfen angezeigt werden
        /// (Kontrast / Helligkeit)
        /// </summary>
        public bool ShowVideoSettings { get; set; }
               

        // Helligkeit des Video
        public int VideoBrightness { get; set; }

        // Kontrast des Videos
        public int VideoContrast { get; set; }

        /// <summary>
        /// Notifies only on real changes. It is set true when a source with input appears and false
        /// when none remain. StoppeResetIgnoreNextBildWegTimer reads it to decide whether to report
        /// the lost picture.
        /// </summary>
        private bool _anyLiveBild = false;
        public bool AnyLiveBild
        {
            get { return _anyLiveBild; }
            private set
            {
                if (_anyLiveBild != value)
                {
                    _anyLiveBild = value;
                    OnPropertyChanged(nameof(AnyLiveBild));
                }
            }
        }

        /// <summary>
        /// Reads as false before Init, and setting it before Init fails.
        /// </summary>
        public bool InterneKameraVerwenden
        {
            get { return _iLiveVideoProvider != null ? _iLiveVideoProvider.UseSurfaceCamera : false; }
            set { _iLiveVideoProvider.UseSurfaceCamera = value; }
        }

        // To detect if the camera has HD attached
        public bool IsHD
        {
            // Only S-Video and generic video input can be HD, and any input size other than
            // 720x576 counts. So a VideoInput at 1280x720 is HD, while one at 720x576 is not. A
            // PAL source is never HD.
            get
            {
                bool isHD = false;

                // HD Kamera immer im S-Video Modus
                if (_aktSourceType == SourceType.SVideo || _aktSourceType == SourceType.VideoInput)
                {
                    if (_lastInputSize.Width != 720 || _lastInputSize.Height != 576)
                    {
                        isHD = true;
                    }
                }

                return isHD;
            }
        }

        // To detect if the camera has HD attached
        public bool IsPAL
        {
            // A PAL source is always PAL, a generic video input only at exactly 720x576, and
            // S-Video never. FreezeStationierung and CancelFreezeStationierung act only when this
            // is true.
            get
            {
                bool isPAL = false;

                // HD Kamera immer im S-Video Modus
                if (_aktSourceType == SourceType.PAL)
                {
                    isPAL = true;
                }
                else if (_aktSourceType == SourceType.VideoInput)
                {
                    if (_lastInputSize.Width == 720 && _lastInputSize.Height == 576)
                    {
                        isPAL = true;
                    }
                }

                return isPAL;
            }
        }

        // Die aktuelle Sourcee
        protected SourceType _aktSourceType;


        /// <summary>
        /// The getter needs Init to have run. The setter does nothing before Init; otherwise it
        /// forwards the value and raises both PropertyChanged and ZoomChanged.
        /// </summary>
        public float Zoom
        {
            get
            {
                return _iLiveVideoProvider.Zoom;
            }
            set
            {
                if (_iLiveVideoProvider != null)
                {
                    _iLiveVideoProvider.Zoom = value;
                    OnPropertyChanged(nameof(Zoom));
                    ZoomChanged?.Invoke();
                }
            }
        }

        public float OffsetX
        {
            get
            {
                return _iLiveVideoProvider.OffsetX;
            }
            // Clamps to a quarter of the output width on either side of centre. With a 720-wide
            // output, maxPos is 720 / 2 / 2 = 180, so 250 becomes 180 and -300 becomes -180. The
            // limit does not depend on the current Zoom value.
            set
            {
                float offsetX = value;

                // Maximal so verschieben, dass Aussenrand vom Video nicht verdeckt wird
                int maxPos = VideoOutputWidth / 2 / 2; // Breite / Zoom / zwei nach links und rechts
                int maxNeg = -maxPos;

                if (offsetX > maxPos)
                {
                    offsetX = maxPos;
                }

                if (offsetX < maxNeg)
                {
                    offsetX = maxNeg;
                }

                _iLiveVideoProvider.OffsetX = offsetX;
            }
        }

        public float OffsetY
        {
            get
            {
                return _iLiveVideoProvider.OffsetY;
            }
            // Same clamp on the height: a 576-high PAL output allows offsets from -144 to 144.
            set
            {
                float offsetY = value;

                // Maximal so verschieben, dass Aussenrand vom Video nicht verdeckt wird
                int maxPos = VideoOutputHeight / 2 / 2; // Breite / Zoom / zwei nach links und rechts
                int maxNeg = -maxPos;

                if (offsetY > maxPos)
                {
                    offsetY = maxPos;
                }

                if (offsetY < maxNeg)
                {
                    offsetY = maxNeg;
                }

                _iLiveVideoProvider.OffsetY = offsetY;
            }
        }

        // Map, um den das Video zu organisieren
        private VideoContract.Map _map;
        /// <summary>
        /// Preallocated Maps for WriteableBitmap mode, one per bitmap size. The frame handler
        /// switches _map between them, while InteropBitmap mode uses the fresh Map created in Init.
        /// </summary>
        private VideoContract.Map _mapHd;
        private VideoContract.Map _mapHd1440;
        private VideoContract.Map _mapPal;
        private VideoContract.Map _mapSurfaceCamera;

        /// <summary>
        /// Exposes whichever Map is current. It can change on any frame whose size differs from the
        /// previous one.
        /// </summary>
        public VideoContract.Map Map => _map;

        // Debug
        private readonly bool _useWriteableBitmap;
        /// <summary>
        /// Counts frame handlers that are currently running. Dispose waits for it to reach zero
        /// before disposing the provider.
        /// </summary>
        private int _counter = 0;
        /// <summary>
        /// Frames waiting for the UI thread. The provider thread enqueues each frame, and the UI
        /// callback drains the queue and disposes every buffer except the newest.
        /// </summary>
        private readonly ConcurrentQueue<RgbaBuffer> _backBufferQueue = new ConcurrentQueue<RgbaBuffer>();

        /// <summary>
        /// -1 lets the provider choose the input pin. It is passed to the provider only when Init
        /// creates a new one.
        /// </summary>
        private int _forceInputPinIndex = -1;
        private Action<string> _log;
        /// <summary>
        /// Source lists from the previous InputSourcesChanged call. The list without input is
        /// compared with the next call to detect a newly lost source.
        /// </summary>
        private string[] _lastSourcesWithInput;
        private string[] _lastSourcesWithoutInput;


        /// <summary>
        /// Overridable hooks. Init passes the zoom strategy to a provider it creates, and passes
        /// the position scales to the OSD constructor. The frame handler turns the OSD offsets into
        /// a translate on every frame before the OSD draws.
        /// </summary>
        protected virtual LiveVideoProvider.LiveVideoProvider.ZoomStrategy ZoomStrategy
        {
            get { return LiveVideoProvider.LiveVideoProvider.ZoomStrategy.InputImage; }
        }

        protected virtual int OsdOffsetX
        {
            get { return 0; }
        }

        protected virtual int OsdOffsetY
        {
            get { return 0; }
        }

        protected virtual double OsdPosScaleX
        {
            get { return 1.0; }
        }

        protected virtual double OsdPosScaleY
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Needs a running WPF Application, because the aggregator subscription is posted to its
        /// dispatcher and only happens once the UI thread processes it. The four bitmaps and their
        /// Maps are created up front, while _map itself stays null until Init.
        /// </summary>
        public LiveVideoProviderManager(bool useWriteableBitmap = false, int forceInputPinIndex = -1, Action<string> log = null)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
           {
               EventAggregator.EventAggregator.Instance.Subscribe(this);
           }));

            // Maximale Größe eines WriteableBitmap ist 720
            _writeableBitmapHd = new WriteableBitmap(720, 720, 96.0, 96.0, _pixelFormatWpf, null);
            _writeableBitmapPal = new WriteableBitmap(720, 576, 96.0, 96.0, _pixelFormatWpf, null);
            _writeableBitmapSurfaceCamera = new WriteableBitmap(1080, 1080, 96.0, 96.0, _pixelFormatWpf, null);
            _writeableBitmapHd1440 = new WriteableBitmap(1440, 1440, 96.0, 96.0, _pixelFormatWpf, null);

            _mapHd = CreateFakeMap(_writeableBitmapHd);
            _mapPal = CreateFakeMap(_writeableBitmapPal);
            _mapSurfaceCamera = CreateFakeMap(_writeableBitmapSurfaceCamera);
            _mapHd1440 = CreateFakeMap(_writeableBitmapHd1440);

            _forceInputPinIndex = forceInputPinIndex;
            _log = log;
            _useWriteableBitmap = useWriteableBitmap;
        }

        /// <summary>
        /// Allocates unmanaged memory of exactly BackBufferStride * PixelHeight bytes and wraps it
        /// in a FakeMap, so frames can be copied into it before the UI thread moves them to the
        /// bitmap. For example, the PAL bitmap has a stride of 2880 bytes over 576 rows, giving
        /// 1,658,880 bytes.
        /// </summary>
        private VideoContract.FakeMap CreateFakeMap(WriteableBitmap writeableBitmap)
        {
            var stride = writeableBitmap.BackBufferStride;
            var size = stride * writeableBitmap.PixelHeight;

            var ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);

            return new VideoContract.FakeMap((uint)size, (uint)stride, ptr);
        }


        /// <summary>
        /// Must run before most other members. It reuses an asynchronously initialised provider if
        /// one exists, and otherwise creates one with this class's zoom strategy, forced input pin
        /// and log. Handlers are attached before the OSD and sender exist; the frame handler checks
        /// both for null.
        /// </summary>
        public virtual void Init()
        {
            _map = new Map();
            _iLiveVideoProvider = LiveVideoProvider.LiveVideoProvider.GetAsyncInitializedInstance();

            if (_iLiveVideoProvider == null)
            {
                _iLiveVideoProvider = new LiveVideoProvider.LiveVideoProvider(ZoomStrategy, _forceInputPinIndex, _log);
            }

            _iLiveVideoProvider.ImageReceived += _iLiveVideoProvider_ImageReceived;
            _iLiveVideoProvider.InputChanged += _iLiveVideoProvider_InputChanged;
            _iLiveVideoProvider.InputSourcesChanged += _iLiveVideoProvider_InputSourcesChanged;
            _iLiveVideoProvider.OutputFormatChanged += _iLiveVideoProvider_OutputFormatChanged;
            _iLiveVideoProvider.DoubleCameraDetected += _iLiveVideoProvider_DoubleCameraDetected;

            _osd = new OSD(BackgroundBrushOSD, ForegroundBrushOSD, OsdPosScaleX, OsdPosScaleY);
            _osd.SetFramesPerSecond(_iLiveVideoProvider.FramesPerSecond);
            // Pushes the stored sharpen value, 10 unless an aggregator event already changed it,
            // because changes made before Init could not reach a provider.
            _iLiveVideoProvider.SharpenStrength = SharpenStrength;

            // Für die Wlanbildübertragung
            _liveVideoSender = new LiveVideoSender(this);

            // Falls es vorher noch nicht gesetzt wurde... 
            if (Peripherie != null)
            {
                // A Peripherie assigned before Init is only stored, so it is handed to the new
                // sender here.
                _liveVideoSender.Peripherie = Peripherie;
            }

            // The provider only selects once on construction; the 500 ms selection that finds a
            // camera starting to send later runs on its timer, which nothing else starts.
            Restart();
        }

        /// <summary>
        /// Blocks for at most 5 seconds until a frame matching the output format has arrived. It
        /// returns nothing, so a timeout and a signal look the same to the caller.
        /// </summary>
        public void WaitOneMapSize()
        {
            _resetEventMapSize.WaitOne(5000);
        }

        /// <summary>
        /// Rearm this before changing the format, so the next WaitOneMapSize waits for a new
        /// matching frame instead of returning at once on the old signal.
        /// </summary>
        public void ResetMapSizeEvent()
        {
            _resetEventMapSize.Reset();
        }

        public void Restart()
        {
            _iLiveVideoProvider?.Restart();
        }

        /// <summary>
        /// Any source with input means a picture is present, which clears the ignore flag. With no
        /// source, only the start-record flag is cleared, and reporting the loss is left to the
        /// lost-source check below.
        /// </summary>
        private void _iLiveVideoProvider_InputSourcesChanged(string[] sourcesWithInput, string[] sourcesWithoutInput)
        {
            // Wenn mindestens eine Kamera auf einen anderen Anschluss umgesteckt wird, 
            // dann wird das Video aktualiseiert
            if (sourcesWithInput.Any())
            {
                AnyLiveBild = true;
                _ignoreNextBildWeg = false;
                BildDaChanged?.Invoke(true, _startRecordAfterIgnoreNextBildWeg);
            }
            else
            {
                AnyLiveBild = false;
                _startRecordAfterIgnoreNextBildWeg = false;
            }

            // True only when some source without input was not in the previous list, meaning a
            // source has just lost its signal. On the very first call the previous list is null,
            // so nothing counts as changed. Example: previous [B] and now [A, B] gives true
            // because of A.
            var changed = sourcesWithoutInput.Any(s => _lastSourcesWithoutInput != null && !_lastSourcesWithoutInput.Contains(s));

            if (changed)
            {
                if (!_ignoreNextBildWeg)
                {
                    BildDaChanged?.Invoke(false, false);
                }

                // Clears the current Map. In InteropBitmap mode the bitmap is then invalidated on
                // the UI thread, so it redraws from that memory.
                Map.Clear();
                if (!_useWriteableBitmap)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _interopBitmap?.Invalidate();
                    }));
                }

                // Wird eine Kamera abgesteckt...
                if (sourcesWithInput?.Length <= 1)
                {
                    // With one source or none still delivering, the double-camera state is
                    // cleared.
                    DoubleCameraDetected?.Invoke(false);
                }
            }

            // Wird eine Kamera angesteckt...
            if (sourcesWithInput.Any() && sourcesWithInput.Length > 1)
            {
                // Two or more sources with input count as a double camera only if none of their
                // names starts with either of the two built-in camera prefixes. For example, two
                // external grabbers raise true, while one external grabber plus a built-in camera
                // raises nothing.
                if (sourcesWithInput.Length >= 2)
                {
                    int countMicrosoftCam = sourcesWithInput.Count(c1 => c1.StartsWith("Microsoft Camera") || c1.StartsWith("Surface Camera"));
                    if (countMicrosoftCam < 1)
                    {
                        DoubleCameraDetected?.Invoke(true);
                    }
                }
                else
                {
                    DoubleCameraDetected?.Invoke(true);
                }
            }

            // Stored after the comparison, so the next call compares against this one.
            _lastSourcesWithInput = sourcesWithInput;
            _lastSourcesWithoutInput = sourcesWithoutInput;
        }

        /// <summary>
        /// Records the state locally and forwards it to the provider. Before Init, only the local
        /// flag changes.
        /// </summary>
        public void Publish(bool publish)
        {
            IsLiveBild = publish;
            _iLiveVideoProvider?.Publish(publish);
        }

        private void _iLiveVideoProvider_DoubleCameraDetected(bool isDoubleCamera)
        {
            DoubleCameraDetected?.Invoke(isDoubleCamera);
        }

        /// <summary>
        /// The source type and size are stored before SetOutputFormat, because IsHD, IsPAL and
        /// later SetExistingVideoSize calls read these fields.
        /// </summary>
        private void _iLiveVideoProvider_InputChanged(SourceType sourceType, System.Drawing.Size inputSize)
        {
            _aktSourceType = sourceType;

            LastInputSize = inputSize;

            SetOutputFormat(sourceType, inputSize);

            // A selected source means the picture is back, so the ignore flag is cleared and
            // presence is reported with the pending start-record flag. Otherwise the loss is
            // reported unless it is being ignored.
            if (_iLiveVideoProvider.SelectedSource != null)
            {
                _ignoreNextBildWeg = false;
                BildDaChanged?.Invoke(true, _startRecordAfterIgnoreNextBildWeg);
                AnyLiveBild = true;
            }
            else
            {
                if (!_ignoreNextBildWeg)
                {
                    BildDaChanged?.Invoke(false, false);
                }
            }
        }

        private void _iLiveVideoProvider_SourceChanged(string sourceName)
        {
            if (sourceName == null)
            {
                if (!_ignoreNextBildWeg)
                {
                    BildDaChanged?.Invoke(false, false);
                }
            }
        }

        /// <summary>
        /// Size of an existing video that the picture must match. Both values must be set for it to
        /// override the source-based choice in SetOutputFormat and the crop size in GetBitmapFrame.
        /// </summary>
        protected int? _existingVideoWidth = null;
        protected int? _existingVideoHeight = null;

        /// <summary>
        /// Stores the size, or clears it when given nulls, and reapplies the output format at once.
        /// It returns false when a set size is not 720x576, 720x720 or 1080x1080.
        /// </summary>
        public bool SetExistingVideoSize(int? videoWidth, int? videoHeight)
        {
            _existingVideoWidth = videoWidth;
            _existingVideoHeight = videoHeight;

            // Format aktualisieren
            return SetOutputFormat(_aktSourceType, _lastInputSize);
        }

        /// <summary>
        /// An existing video size wins over the live source: 720x576 selects PAL, 720x720
        /// HD_Kamera_16_9 and 1080x1080 HD_Kamera_4_3, each set only if it differs. Any other size
        /// keeps the current format and makes the result false. Without such a size, the format
        /// follows the source. The notifications below are raised in every case.
        /// </summary>
        protected virtual bool SetOutputFormat(SourceType inputSourceType, System.Drawing.Size inputSize)
        {
            var videoSizeMatches = true;

            if (_existingVideoWidth != null && _existingVideoHeight != null)
            {
                if (_existingVideoWidth == 720 && _existingVideoHeight == 576)
                {
                    if (_iLiveVideoProvider.OutputFormat != OutputFormat.PAL)
                    {
                        _iLiveVideoProvider.OutputFormat = OutputFormat.PAL;
                    }
                }
                else if (_existingVideoWidth == 720 && _existingVideoHeight == 720)
                {
                    if (_iLiveVideoProvider.OutputFormat != OutputFormat.HD_Kamera_16_9)
                    {
                        _iLiveVideoProvider.OutputFormat = OutputFormat.HD_Kamera_16_9;
                    }
                }
                else if (_existingVideoWidth == 1080 && _existingVideoHeight == 1080)
                {
                    if (_iLiveVideoProvider.OutputFormat != OutputFormat.HD_Kamera_4_3)
                    {
                        _iLiveVideoProvider.OutputFormat = OutputFormat.HD_Kamera_4_3;
                    }
                }
                else
                {
                    videoSizeMatches = false;
                }

            }
            else
            {
                // Lieber 720x720, weil beim Einmessvorgang es sonst zu Verschiebungen kommen kann
                // Verschiebung kommt von FFM-Benchstreaming
                // Bei HD-Normuntersuchung wäre 4:3 dann angesagt
                switch (inputSourceType)
                {
                    case SourceType.PAL:
                        _iLiveVideoProvider.OutputFormat = OutputFormat.PAL;
                        break;
                    // Generic input picks by exact size: 720x576 gives PAL, 1080x1080
                    // HD_Kamera_4_3, 1440x1440 Hd1440, and everything else, such as 1280x720,
                    // HD_Kamera_16_9. Source types not listed leave the format unchanged.
                    case SourceType.VideoInput:
                        if (inputSize.Width == 720 && inputSize.Height == 576)
                        {
                            _iLiveVideoProvider.OutputFormat = OutputFormat.PAL;
                        }
                        else if (inputSize.Width == 1080 && inputSize.Height == 1080)
                        {
                            _iLiveVideoProvider.OutputFormat = OutputFormat.HD_Kamera_4_3;
                        }
                        else if (inputSize.Width == 1440 && inputSize.Height == 1440)
                        {
                            _iLiveVideoProvider.OutputFormat = OutputFormat.Hd1440;
                        }
                        else
                        {
                            _iLiveVideoProvider.OutputFormat = OutputFormat.HD_Kamera_16_9;
                        }
                        break;
                    case SourceType.SVideo:
                        _iLiveVideoProvider.OutputFormat = OutputFormat.HD_Kamera_16_9;
                        break;
                }
            }


            OnPropertyChanged(nameof(VideoOutputWidth));
            OnPropertyChanged(nameof(VideoOutputHeight));

            UpdateScale_OSD();

            OutputFormatChanged?.Invoke();

            return videoSizeMatches;
        }

        /// <summary>
        /// HD_Kamera_4_3 frames are 1080 pixels high, against 720 for HD_Kamera_16_9, so the OSD is
        /// scaled by 1080 / 720 = 1.5. All other formats, including Hd1440, use 1.0.
        /// </summary>
        private void UpdateScale_OSD()
        {
            if (_iLiveVideoProvider.OutputFormat == OutputFormat.HD_Kamera_4_3)
            {
                Osd?.UpdateScale_OSD(1.5, 1.5);
            }
            else
            {
                Osd?.UpdateScale_OSD(1.0, 1.0);
            }
        }

        /// <summary>
        /// While set, losing the picture is not reported through BildDaChanged. Any report that the
        /// picture is present clears it.
        /// </summary>
        private bool _ignoreNextBildWeg = false;
        /// <summary>
        /// Passed as the second BildDaChanged argument when the picture returns, and cleared when
        /// no source has input.
        /// </summary>
        private bool _startRecordAfterIgnoreNextBildWeg = false;
        private System.Timers.Timer _resetIgnoreNextBildWegTimer = null;

        /// <summary>
        /// Bild ist gleich wieder da...
        /// </summary>
        /// <param name="resetIgnoreNextBildWeg"></param>
        public void IgnoreNextBildWeg(bool resetIgnoreNextBildWeg = true, bool startRecordAfterIgnoreNextBildWeg = false)
        {
            // With resetIgnoreNextBildWeg set, the flag clears itself after 10 seconds through the
            // timer. A timer that is already running is not restarted, so a second call within
            // those seconds does not extend the time.
            _ignoreNextBildWeg = true;
            _startRecordAfterIgnoreNextBildWeg = startRecordAfterIgnoreNextBildWeg;

            if (resetIgnoreNextBildWeg)
            {
                if (_resetIgnoreNextBildWegTimer == null)
                {
                    _resetIgnoreNextBildWegTimer = new System.Timers.Timer();
                    _resetIgnoreNextBildWegTimer.Interval = 10000;
                    _resetIgnoreNextBildWegTimer.Elapsed += _resetIgnoreNextBildWegTimer_Elapsed;
                    _resetIgnoreNextBildWegTimer.Start();
                }
            }
        }

        /// <summary>
        /// Clears the ignore flag and reports the picture as lost if no source has input, so a loss
        /// hidden during the ignore period is still reported. It expects the timer to exist.
        /// </summary>
        public void StoppeResetIgnoreNextBildWegTimer()
        {
            _resetIgnoreNextBildWegTimer.Stop();
            _resetIgnoreNextBildWegTimer.Elapsed -= _resetIgnoreNextBildWegTimer_Elapsed;
            _resetIgnoreNextBildWegTimer = null;
            _ignoreNextBildWeg = false;

            // Reagiere auf die Änderung...
            if (!_anyLiveBild)
            {
                BildDaChanged?.Invoke(false, false);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so BildDaChanged can be
        /// raised from there.
        /// </summary>
        private void _resetIgnoreNextBildWegTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StoppeResetIgnoreNextBildWegTimer();
        }

        /// <summary>
        /// A new output format can change the frame rate, so the OSD's rate is refreshed.
        /// </summary>
        private void _iLiveVideoProvider_OutputFormatChanged(OutputFormat outputFormat)
        {
            _osd.SetFramesPerSecond(_iLiveVideoProvider.FramesPerSecond);
        }

        /// <summary>
        /// Show the missing permission
        /// </summary>
        private bool _showZalvoDorClientZugriffFrage;

        /// <summary>
        /// Focus position of the most recent frame, written on the provider's thread.
        /// </summary>
        public int LastFocusAbsolute { get; private set; }

        /// <summary>
        /// Always raises PropertyChanged, even when the value is unchanged.
        /// </summary>
        public bool ShowZalvoDorClientZugriffFrage
        {
            get { return _showZalvoDorClientZugriffFrage; }
            set
            {
                _showZalvoDorClientZugriffFrage = value;
                OnPropertyChanged(nameof(ShowZalvoDorClientZugriffFrage));
            }
        }

        /// <summary>
        /// Grants the sender access for the address currently held in
        /// ZalvoDorClientZugriffFrageIpAddress. It requires the sender to exist.
        /// </summary>
        public void ZalvoDorClientZugriffGewähren()
        {
            _liveVideoSender.AllowedIpAddress = ZalvoDorClientZugriffFrageIpAddress;
        }

        private IPAddress _zalvoDorClientZugriffFrageIpAddress;


        public IPAddress ZalvoDorClientZugriffFrageIpAddress
        {
            get { return _zalvoDorClientZugriffFrageIpAddress; }
            // Settable only inside this assembly, and raises change notification on every
            // assignment.
            internal set
            {
                _zalvoDorClientZugriffFrageIpAddress = value;
                OnPropertyChanged(nameof(ZalvoDorClientZugriffFrageIpAddress));
            }
        }

        /// <summary>
        /// Raised by the frame handler with -1 when Lasermessung.MaxRgbValue is above 230, and with
        /// +1 when it is below 210.
        /// </summary>
        public event Action<int> ChangeBelichtungszeit;
        

        /// <summary>
        /// Runs on the provider's thread for every frame. It rebinds the display target if the size
        /// changed, signals a matching map size, and draws all overlays into the frame buffer
        /// itself. It then copies the result into the Map, hands it to the wireless sender, and
        /// queues the buffer for the UI thread, which then owns and disposes it. The counter
        /// brackets the whole handler for Dispose.
        /// </summary>
        private void _iLiveVideoProvider_ImageReceived(RgbaBuffer rgbaBuffer, JpgHelper.HeaderInfo? headerInfo)
        {
            try
            {
                LastFocusAbsolute = rgbaBuffer.FocusAbsolute;

                Interlocked.Increment(ref _counter);

                // Only a size change triggers rebinding. In WriteableBitmap mode the target is
                // picked by height alone: 720, 1080 and 1440 have their own bitmaps, and anything
                // else, such as 576, falls back to the PAL bitmap.
                if (_lastWidth != rgbaBuffer.Width || _lastHeight != rgbaBuffer.Height)
                {
                    if (_useWriteableBitmap)
                    {
                        // Compare with map-height
                        if (rgbaBuffer.Height == 720)
                        {
                            _writeableBitmap = _writeableBitmapHd;
                            _map = _mapHd;
                        }
                        else if (rgbaBuffer.Height == 1080)
                        {
                            _writeableBitmap = _writeableBitmapSurfaceCamera;
                            _map = _mapSurfaceCamera;
                        }
                        else if (rgbaBuffer.Height == 1440)
                        {
                            _writeableBitmap = _writeableBitmapHd1440;
                            _map = _mapHd1440;
                        }
                        else
                        {
                            _writeableBitmap = _writeableBitmapPal;
                            _map = _mapPal;
                        }
                    }
                    else
                    {
                        // InteropBitmap mode rebuilds the mapping for the new size and creates the
                        // bitmap over its section synchronously on the UI thread, so the bitmap
                        // exists before this frame is copied into the Map.
                        Map.CreateMapping(rgbaBuffer.Width, rgbaBuffer.Height, _pixelFormatWpf.BitsPerPixel);
                        CreateInteropBitmap(rgbaBuffer);
                    }

                    OnPropertyChanged(nameof(ImageSource));

                    _lastWidth = rgbaBuffer.Width;
                    _lastHeight = rgbaBuffer.Height;
                }

                // Wenn das Format und die ausgehende Höhe übereinstimmen, werden die MapSize-Einstellungen als gültig anerkannt
                // Das kommt im ClientApplicationV2 zum Einsatz wegem Low-Resolution

                if ((_iLiveVideoProvider.OutputFormat == OutputFormat.HD_Kamera_16_9 && rgbaBuffer.Height == 720) ||
                    (_iLiveVideoProvider.OutputFormat == OutputFormat.PAL && rgbaBuffer.Height == 576) ||
                    (_iLiveVideoProvider.OutputFormat == OutputFormat.HD_Kamera_4_3 && rgbaBuffer.Height == 1080) ||
                    (_iLiveVideoProvider.OutputFormat == OutputFormat.Hd1440 && rgbaBuffer.Height == 1440))
                {
                    // Only a frame whose height fits the selected format releases WaitOneMapSize;
                    // for example, HD_Kamera_4_3 needs 1080. Frames of an old size that arrive
                    // after a format switch do not release it.
                    _resetEventMapSize.Set();
                }
                
                using (DecodePipelineBenchmark.Instance.Measure(rgbaBuffer.FrameNo, "Writing OSD into image"))
                {
                    // Wraps the frame's own memory without copying, using a stride of Width * 4.
                    // Everything drawn with g changes the frame's pixels, and those pixels later
                    // go to the Map, the sender and the screen.
                    using (var bitmapInfoHeader = new Bitmap(rgbaBuffer.Width, rgbaBuffer.Height, rgbaBuffer.Width * 4, _pixelFormatDrawing, rgbaBuffer.BufferPtr))
                    using (var g = Graphics.FromImage(bitmapInfoHeader))
                    {
                        if (_iLiveVideoProvider.OutputFormat == OutputFormat.PAL)
                        {
                            // In PAL output all later drawing is compressed horizontally by 15/16,
                            // so an x of 768 lands at 720.
                            g.ScaleTransform(15f / 16, 1);
                        }

                        // Brightness control: above 230 requests -1, below 210 requests +1, and
                        // 210 to 230 requests nothing. This check runs before Lasermessung.Update
                        // for the current frame.
                        if (Lasermessung.DetectMaxRgbValue)
                        {
                            if (Lasermessung.MaxRgbValue > 230)
                            {
                                ChangeBelichtungszeit?.Invoke(-1);
                            }
                            else if (Lasermessung.MaxRgbValue < 210)
                            {
                                ChangeBelichtungszeit?.Invoke(1);
                            }

                        }

                        Lasermessung.Update(rgbaBuffer, g, headerInfo);

                        // Autofocus sees the frame after the laser drawing, but before the OSD
                        // translate, the debug text and the OSD.
                        if (_hdAutoFokus != null)
                        {
                            _hdAutoFokus.AddFrame(bitmapInfoHeader, rgbaBuffer.FocusAbsolute);
                        }

                        g.SmoothingMode = SmoothingMode.HighQuality;
                        // The translate affects only what is drawn after it, which is the debug
                        // text and the OSD.
                        if (OsdOffsetX != 0 || OsdOffsetY != 0)
                        {
                            g.TranslateTransform(OsdOffsetX, OsdOffsetY);
                        }

                        // Image diff factor (only debug)
                        if (FeatureToggles.WriteImageDiffIntoLiveVideo && rgbaBuffer.ImgDiffFactor != null)
                        {
                            // ImgDiffFactor is a fraction, shown as a percentage with two
                            // decimals; for example, 0.0123 becomes 1.23%.
                            var imageDiffText = $"{rgbaBuffer.ImgDiffFactor * 100:F2}%";

                            using (var font = new Font("Arial", 16f))
                            {
                                // Drawn at the frame centre, with the UTC time 50 pixels above it.
                                g.DrawString(imageDiffText, font, System.Drawing.Brushes.Aqua, new PointF(bitmapInfoHeader.Width / 2f, bitmapInfoHeader.Height / 2f));
                                g.DrawString(DateTime.UtcNow.ToString("HH:mm:ss.fff"), font, System.Drawing.Brushes.Aqua, new PointF(bitmapInfoHeader.Width / 2f, (bitmapInfoHeader.Height / 2f) - 50));
                            }
                        }



                        if (_osd != null)
                        {
                            // Draws with the frame number last passed to SetFrameNr.
                            _osd.DrawOsdObjects(g, AktRecordFrameNr, VideoContract.SampleGrabberOSD.SampleGrabberModus.Live, null);
                        }

                    }
                }

                try
                {
                    // Copies Map.BufferSize bytes, the size of the current Map, from the frame
                    // into the Map. In InteropBitmap mode this is the memory the screen shows.
                    CopyMemory(Map.BufferPtr, rgbaBuffer.BufferPtr, Map.BufferSize);
                    Map.ImageDiffFactor = rgbaBuffer.ImgDiffFactor;
                    Map.ShouldRecord = rgbaBuffer.ShouldRecord;
                    // Frames go to the sender only while it exists and reports clients. It is null
                    // after DisableWlanBild.
                    if (_liveVideoSender != null && _liveVideoSender.HasClients)
                    {
                        using (DecodePipelineBenchmark.Instance.Measure(rgbaBuffer.FrameNo, "LiveVideoSender.SetData"))
                        {
                            _liveVideoSender.SetData(rgbaBuffer.BufferPtr, Map.BufferSize, rgbaBuffer.Width, rgbaBuffer.Height);
                        }
                    }
                    // From here the buffer belongs to the UI callback below, which disposes it, so
                    // it must not be disposed on this path.
                    _backBufferQueue.Enqueue(rgbaBuffer);

                    // No UI work is posted once the dispatcher is shutting down. The check is
                    // repeated inside the callback because shutdown can start in between.
                    if (Application.Current?.Dispatcher.HasShutdownStarted == false)
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            // Drains under a lock. Several frames can pile up before one callback
                            // runs; that callback shows only the newest frame it finds and
                            // disposes the rest. A later callback that finds the queue empty does
                            // nothing.
                            lock (_backBufferQueue)
                            {
                                if (!Application.Current.Dispatcher.HasShutdownStarted)
                                {
                                    Queue<RgbaBuffer> usedBuffers = new Queue<RgbaBuffer>();

                                    // Dequeue everything except the most recent, so we display the latest.
                                    while (_backBufferQueue.TryDequeue(out var buffer))
                                    {
                                        usedBuffers.Enqueue(buffer);
                                    }
                                    while (usedBuffers.Count > 1)
                                    {
                                        usedBuffers.Dequeue().Dispose();

                                    }

                                    if (usedBuffers.Count > 0)
                                    {
                                        RgbaBuffer buffer = usedBuffers.Dequeue();
                                        if (buffer != null)
                                        {
                                            using (DecodePipelineBenchmark.Instance.Measure(buffer.FrameNo, "Invalidating WPF-ImageSource"))
                                            {
                                                try
                                                {
                                                    // WriteableBitmap mode copies the newest buffer into
                                                    // the back buffer between Lock and Unlock and marks
                                                    // the whole bitmap dirty. InteropBitmap mode only
                                                    // needs Invalidate, because its memory was already
                                                    // filled from the Map.
                                                    if (_useWriteableBitmap)
                                                    {
                                                        _writeableBitmap?.Lock();
                                                        CopyMemory(_writeableBitmap.BackBuffer, buffer.BufferPtr, (uint)Math.Min((long)buffer.BufferSize, (long)_writeableBitmap.BackBufferStride * _writeableBitmap.PixelHeight));
                                                        _writeableBitmap?.AddDirtyRect(new Int32Rect(0, 0, _writeableBitmap.PixelWidth, _writeableBitmap.PixelHeight));
                                                    }
                                                    else
                                                    {
                                                        _interopBitmap?.Invalidate();
                                                    }
                                                }
                                                finally
                                                {
                                                    // Runs even if copying throws, so the back buffer is
                                                    // unlocked and the buffer is disposed in every case.
                                                    _writeableBitmap?.Unlock();
                                                    buffer.Dispose();

                                                    
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }));
                    }
                }
                finally
                {
                    // Raised in a finally block, so listeners hear about every frame, including
                    // one whose copy failed.
                    FrameChanged?.Invoke();
                }

            }
            finally
            {
                Interlocked.Decrement(ref _counter);
            }
        }

        /// <summary>
        /// Creates the InteropBitmap over the Map's section synchronously on the UI thread. In its
        /// own method because Mono's WindowsBase has no Dispatcher.Invoke(Action) and Mono cannot
        /// compile a method that names it (the frame handler would fail as a whole).
        /// </summary>
        private void CreateInteropBitmap(RgbaBuffer rgbaBuffer)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                _interopBitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(Map.Section, rgbaBuffer.Width, rgbaBuffer.Height, _pixelFormatWpf, (int)Map.BufferStride, 0);
            });
        }
     
        public void SetVideoSettingsDefaultValues()
        {
            
        }

        /// <summary>
        /// Sets the frame number that the OSD draws on the following frames.
        /// </summary>
        public void SetFrameNr(long aktFrameNr)
        {
            AktRecordFrameNr = aktFrameNr;
        }


        /// <summary>
        /// Returns null until the first frame has created a bitmap. The crop size comes from the
        /// existing video size if one is set, otherwise from the output format, otherwise from the
        /// arguments (768x576 by default). Hd1440 has no case and keeps the arguments.
        /// </summary>
        public CroppedBitmap GetBitmapFrame(int width = 768, int height = 576)
        {
            CroppedBitmap croppedBitmap = null;

            if (_interopBitmap != null || _writeableBitmap != null)
            {
                var croppedWidth = width;
                var croppedHeight = height;

                bool quadratic = false;

                if (_existingVideoWidth != null && _existingVideoHeight != null)
                {
                    croppedWidth = _existingVideoWidth.Value;
                    croppedHeight = _existingVideoHeight.Value;
                }
                else
                {
                    switch (_iLiveVideoProvider.OutputFormat)
                    {
                        case OutputFormat.HD_Kamera_4_3:
                            croppedWidth = 1080;
                            croppedHeight = 1080;
                            break;
                        case OutputFormat.HD_Kamera_16_9:
                            croppedWidth = 720;
                            croppedHeight = 720;
                            break;
                        case OutputFormat.PAL:
                            croppedWidth = 768;
                            croppedHeight = 576;
                            break;
                        default:
                            break;
                    }
                }

                // Square crops are scaled exactly and taken from the origin; others are scaled 3%
                // larger and taken from (10, 7). Example, PAL in WriteableBitmap mode: 768/720 *
                // 1.03 is about 1.099 and 576/576 * 1.03 is 1.03. The 720x576 bitmap grows to
                // about 791x593, and the 768x576 crop at (10, 7) ends at 778 and 583, inside it.
                if ((double)croppedWidth / croppedHeight == 1)
                {
                    quadratic = true;
                }
                
                DpiChanger dpiChanger = new DpiChanger();

                BitmapSource bitmapSource;
                if (_useWriteableBitmap)
                {
                    // Passes the current bitmap and 200 to DpiChanger.GetBitmapSource. The scale
                    // factors below still use the bitmap's own pixel size.
                    bitmapSource = dpiChanger.GetBitmapSource(_writeableBitmap, 200);
                }
                else
                {
                    bitmapSource = dpiChanger.GetBitmapSource(_interopBitmap, 200);
                }

                TransformGroup transformGroup = new TransformGroup();

                double scaleX, scaleY;

                if (_useWriteableBitmap)
                {
                    scaleX = (double)croppedWidth / _writeableBitmap.PixelWidth;
                    scaleY = (double)croppedHeight / _writeableBitmap.PixelHeight;
                }
                else
                {
                    scaleX = (double)croppedWidth / _interopBitmap.PixelWidth;
                    scaleY = (double)croppedHeight / _interopBitmap.PixelHeight;
                }

                ScaleTransform scaleTransform = null;

                int xPos = 10;
                int yPos = 7;

                if (quadratic)
                {
                    scaleTransform = new ScaleTransform(scaleX, scaleY);

                    xPos = yPos = 0;
                }
                else
                {
                    scaleTransform = new ScaleTransform(scaleX * 1.03, scaleY * 1.03);
                }

                transformGroup.Children.Add(scaleTransform);

                croppedBitmap = new CroppedBitmap(new TransformedBitmap(bitmapSource, transformGroup), new Int32Rect(xPos, yPos, croppedWidth, croppedHeight));
            }

            return croppedBitmap;
        }


        



        /// <summary>
        /// Exists only between InitHDAutoFokus and DisposeHDAutoFokus. While set, every frame is
        /// handed to it together with the frame's focus position.
        /// </summary>
        private HDAutoFokus _hdAutoFokus;

        /// <summary>
        /// Replaces any running autofocus, passing the chosen point and the current output size.
        /// The size is read now, so a later format change does not reach this instance.
        /// </summary>
        public void InitHDAutoFokus(int posX, int posY)
        {
            DisposeHDAutoFokus(true);

            _hdAutoFokus = new HDAutoFokus(posX, posY, VideoOutputWidth, VideoOutputHeight);
            _hdAutoFokus.AutoFokusHDChanged += _hdAutoFokus_AutoFokusHDChanged;
        }

        private void _hdAutoFokus_AutoFokusHDChanged(int autoFokusWert)
        {
            AutoFokusHDChanged?.Invoke(autoFokusWert);
        }

        private bool _isAutoFokusHDActive;

        /// <summary>
        /// Detaches and disposes the current autofocus if there is one. Without one, it only stores
        /// the flag.
        /// </summary>
        public void DisposeHDAutoFokus(bool isAutoFokusHDActive = false)
        {
            _isAutoFokusHDActive = isAutoFokusHDActive;
            if (_hdAutoFokus != null)
            {
                _hdAutoFokus.AutoFokusHDChanged -= _hdAutoFokus_AutoFokusHDChanged;
                _hdAutoFokus.Dispose();
                _hdAutoFokus = null;
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Unsubscribes, disposes the sender, and detaches every provider handler. It then waits
        /// until no frame handler is still running, so the provider is disposed only after the last
        /// in-flight frame has left this class.
        /// </summary>
        public void Dispose()
        {
            EventAggregator.EventAggregator.Instance.Unsubscribe(this);

            if (_liveVideoSender != null)
            {
                _liveVideoSender.Dispose();
            }

            if (_iLiveVideoProvider != null)
            {
                _iLiveVideoProvider.ImageReceived -= _iLiveVideoProvider_ImageReceived;
                _iLiveVideoProvider.InputChanged -= _iLiveVideoProvider_InputChanged;
                _iLiveVideoProvider.InputSourcesChanged -= _iLiveVideoProvider_InputSourcesChanged;
                _iLiveVideoProvider.OutputFormatChanged -= _iLiveVideoProvider_OutputFormatChanged;
                _iLiveVideoProvider.DoubleCameraDetected -= _iLiveVideoProvider_DoubleCameraDetected;

                while (_counter > 0)
                {
                    Thread.Sleep(1);
                }

                _iLiveVideoProvider.Dispose();
            }

            FreeFakeMap(ref _mapHd);
            FreeFakeMap(ref _mapHd1440);
            FreeFakeMap(ref _mapPal);
            FreeFakeMap(ref _mapSurfaceCamera);
        }

        private static void FreeFakeMap(ref VideoContract.Map map)
        {
            if (map != null)
            {
                Marshal.FreeHGlobal(map.BufferPtr);
                map = null;
            }
        }

        /// <summary>
        /// Zoom is applied before the offsets. The offsets are clamped in their setters by the
        /// output size, not by the zoom.
        /// </summary>
        public void OnEventHandler(VideoBildZoomPositionChanged e)
        {
            Zoom = e.Zoom;
            OffsetX = e.OffsetX;
            OffsetY = e.OffsetY;
        }


        private float _sharpenStrength = 10;
        /// <summary>
        /// Changed only through the aggregator event. It forwards to the provider only when the
        /// value differs and a provider exists.
        /// </summary>
        private float SharpenStrength
        {
            get { return _sharpenStrength; }
            set
            {
                if (value != _sharpenStrength)
                {
                    _sharpenStrength = value;
                    if (_iLiveVideoProvider != null)
                    {
                        _iLiveVideoProvider.SharpenStrength = _sharpenStrength;
                    }
                }
            }
        }

        public void OnEventHandler(HDKameraBildSchärfeChanged e)
        {
            SharpenStrength = e.SharpenStrength;
        }

       


        /// <summary>
        /// False before Init.
        /// </summary>
        public bool IsSurfaceCamera { get { return _iLiveVideoProvider != null ? _iLiveVideoProvider.IsSurfaceCamera : false; } }

        /// <summary>
        /// Can be set before or after Init. Before Init, Init hands it to the sender; after Init,
        /// it goes to the current sender at once.
        /// </summary>
        public IPeripherie Peripherie
        {
            get { return _peripherie; }
            set
            {
                _peripherie = value;

                if (LiveVideoSender != null)
                {
                    LiveVideoSender.Peripherie = value;
                }
            }
        }

        /// <summary>
        /// Enables WLAN-Video-Sender
        /// </summary>
        public void EnableWlanBild()
        {
            // Replaces any existing sender with a new one bound to this manager.
            _liveVideoSender?.Dispose();
            _liveVideoSender = new LiveVideoSender(this);
            if (Peripherie != null)
            {
                _liveVideoSender.Peripherie = Peripherie;
            }
        }

        /// <summary>
        /// Only raises RemoteKameraAnAus with the given value; what happens next is up to the
        /// listeners.
        /// </summary>
        public void SetRemoteKameraAnAus(bool stromAn)
        {
            RemoteKameraAnAus?.Invoke(stromAn);
        }

        /// <summary>
        /// Disable WLAN-Video-Sender
        /// </summary>
        public void DisableWlanBild()
        {
            // After this, LiveVideoSender is null and the frame handler stops sending.
            _liveVideoSender?.Dispose();
            _liveVideoSender = null;
        }

        /// <summary>
        /// Write-only pass-throughs to the provider that fail before Init.
        /// </summary>
        public float ZoomMultiplikator
        {
            set
            {
                _iLiveVideoProvider.ZoomMultiplikator = value;
            }
        }

        public bool ZoomBildOben
        {
            set
            {
                _iLiveVideoProvider.ZoomBildOben = value;
            }
        }

        /// <summary>
        /// Forwards to the provider. The frame handler copies each frame's ImgDiffFactor into the
        /// Map and may draw it as debug text.
        /// </summary>
        public bool CalculateImageDiff
        {
            get { return _iLiveVideoProvider.CalculateImageDiff; }
            set { _iLiveVideoProvider.CalculateImageDiff = value; }
        }

        /// <summary>
        /// Freezes the OSD's Stationierung display only for PAL pictures and only once Init has
        /// created the OSD; otherwise the call is ignored.
        /// </summary>
        public void FreezeStationierung(bool freeze)
        {
            if (IsPAL && Osd != null)
            {
                Osd.FreezeStationierung = freeze;
            }
        }

        public void CancelFreezeStationierung()
        {
            if (IsPAL && Osd != null)
            {
                Osd.CancelFreezeStationierung();
            }
        }
    }
}
