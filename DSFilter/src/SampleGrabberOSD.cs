/*
 * Draws on-screen-display objects into each RGB32 video frame delivered by a DirectShow sample
 * grabber and shows the frames in a WPF Image through a shared memory section. SaveSizeInfo must
 * run once the grabber is connected, because width, height, stride and frame rate come from it,
 * and the LiveImage setter sizes its section from them. BufferCB runs for each frame on the
 * streaming thread: it draws the OSD in place, copies the selected frames into the mapped view,
 * signals _mreRender, raises FrameChanged and queues a bitmap refresh on the Image's dispatcher.
 * Dispose unregisters the callback and then releases the COM objects, the events and the section.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using DirectShowLib;
using Osd;
using VideoContract;
using Brush = System.Drawing.Brush;
using Image = System.Windows.Controls.Image;

namespace DSFilter
{
    public class SampleGrabberOSD : FilterBase, ISampleGrabberCB
    {
        private bool _disposed;
        private readonly ManualResetEvent _pictureReady;
        protected ISampleGrabber sampGrabber;
        protected IMediaSeeking aMediaSeeking;
        private Image _image;
        private int _videoWidth;
        private int _videoHeight;
        private int _stride;
        /// <summary>
        /// Used as a modulus on the frame number in BufferCB. It is not a speed factor here.
        /// </summary>
        private double _playRate = 1;
        /// <summary>
        /// Holds the last buffer handed out by Click. On a timeout, Click frees it and sets it back
        /// to zero.
        /// </summary>
        private IntPtr _ipBuffer = IntPtr.Zero;
        private IntPtr _section;
        private IntPtr _map;
        private InteropBitmap _interopBitmap;
        private const double EPSILON = 1E-08;
        /// <summary>
        /// Stays at 25 until SaveSizeInfo reads the real rate from the connected media type.
        /// </summary>
        private double _framesPerSecond = 25;
        private readonly OSD _osd;
        private long _aktFrameNr;
        private readonly VideoContract.SampleGrabberOSD.SampleGrabberModus _modus;
        private readonly string _infoText;
        private int _bufferLen;
        private readonly ManualResetEvent _mreRender = new ManualResetEvent(false);
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr destination, IntPtr source,
            [MarshalAs(UnmanagedType.U4)] int length);


        [DllImport("gdi32.dll", EntryPoint = "CreateBitmap", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr CreateBitmap(
            int width, int height, int planes, int bitsPerPixel, IntPtr bits);


        public double PlayRate
        {
            set { _playRate = value; }
            get { return _playRate; }
        }


        public OSD Osd => _osd;


        public long AktFrameNr
        {
            set { _aktFrameNr = value; }
            get { return _aktFrameNr; }
        }


        [DllImport("kernel32.dll", EntryPoint = "CreateFileMapping", SetLastError = true)]
        private static extern IntPtr CreateFileMapping(
            IntPtr hFile, IntPtr lpFileMappingAttributes,
            uint flProtect, uint dwMaximumSizeHigh,
            uint dwMaximumSizeLow,
            string lpName);


        [DllImport("kernel32.dll", EntryPoint = "MapViewOfFile", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(
            IntPtr hFileMappingObject,
            uint dwDesiredAccess,
            uint dwFileOffsetHigh,
            uint dwFileOffsetLow,
            uint dwNumberOfBytesToMap);


        [DllImport("kernel32.dll", EntryPoint = "UnmapViewOfFile", SetLastError = true)]
        private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);


        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);


        /// <summary>
        /// Unmaps the view before closing the section handle and zeroes both fields, so repeated
        /// calls do nothing.
        /// </summary>
        private void ReleaseSection()
        {
            if (_map != IntPtr.Zero) { UnmapViewOfFile(_map); _map = IntPtr.Zero; }
            if (_section != IntPtr.Zero) { CloseHandle(_section); _section = IntPtr.Zero; }
        }


        public Image LiveImage
        {
            get { return _image; }
            set
            {
                _image = value;
                // Flips the image vertically. The frame rows are copied unchanged, and BufferCB
                // applies the matching flip when it draws the OSD.
                _image.LayoutTransform = new ScaleTransform(1.0, -1.0);
                // Four bytes per pixel, for example 720 x 576 x 4 = 1,658,880 bytes. This is zero
                // if SaveSizeInfo has not run yet.
                uint buffersize = (uint)(_videoWidth * _videoHeight *
                                         PixelFormats.Bgr32.BitsPerPixel / 8);
                // Frees any earlier section, so that setting the Image again does not leave the
                // old mapping open.
                ReleaseSection();
                // A handle of -1 requests a section backed by the paging file. 0x04 requests
                // read/write pages.
                _section = CreateFileMapping((IntPtr)(-1), IntPtr.Zero,
                    0x04, 0, buffersize, null);

                // 0xF001F is full map access. BufferCB writes frames through this view.
                _map = MapViewOfFile(_section, 0xF001F, 0, 0,
                    buffersize);

                // The stride (w x 32 + 7) / 8 works out to w x 4 bytes, with no padding. It
                // matches the byte count that BufferCB copies.
                _interopBitmap = Imaging.CreateBitmapSourceFromMemorySection(_section, _videoWidth, _videoHeight,
                    PixelFormats.Bgr32, (_videoWidth * PixelFormats.Bgr32.BitsPerPixel + 7) / 8, 0) as InteropBitmap;
                _image.Source = _interopBitmap;
            }
        }


        public int VideoWidth => _videoWidth;


        public int VideoHeight => _videoHeight;


        // ReSharper disable once InconsistentNaming
        public int Stride => _stride;


        public double FramesPerSecond => _framesPerSecond;


        public SampleGrabberOSD(Brush backgroundBrush, Brush foregroundBrush, double scaleX_OSD=1.0, double scaleY_OSD=1.0) : base(true)
        {
            _osd = new OSD(backgroundBrush, foregroundBrush, scaleX_OSD, scaleY_OSD);

            sampGrabber = new SampleGrabber() as ISampleGrabber;
            ConfigureSampleGrabber(sampGrabber);

            aBaseFilter = sampGrabber as IBaseFilter;
            aName = "OSD";
            // If a pin cannot be found, its field is left unset and construction continues.
            try { aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0); }
            catch { aName = "OSD"; }
            try { aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0); }
            catch { aName = "OSD"; }
            _pictureReady = new ManualResetEvent(false);
        }


        /// <summary>
        /// Only this constructor sets the mode and info text. The other one leaves the mode at its
        /// enum default and the text at null.
        /// </summary>
        public SampleGrabberOSD(VideoContract.SampleGrabberOSD.SampleGrabberModus modus, string infoText, Brush backgroundBrush, Brush foregroundBrush, double scaleX_OSD=1.0, double scaleY_OSD=1.0) :this(backgroundBrush,foregroundBrush, scaleX_OSD, scaleY_OSD)
        {
            _modus = modus;
            _infoText = infoText;
        }


        ~SampleGrabberOSD()
        {
            Dispose();
        }


        public override void Dispose()
        {
            // base.Dispose runs on every call. The guard below only protects this class's own
            // cleanup.
            base.Dispose();
            if (!_disposed)
            {
                // Must come before _disposed is set, because UnregisterCallback returns at once
                // when the object is already disposed.
                UnregisterCallback();
                _disposed = true;

                _interopBitmap = null;
                if (_image != null)
                    _image = null;

                if (_pictureReady != null) _pictureReady.Close();

                if (sampGrabber != null)
                {
                    Marshal.ReleaseComObject(sampGrabber); sampGrabber = null;
                }
                if (aBaseFilter != null)
                {
                    Marshal.ReleaseComObject(aBaseFilter); aBaseFilter = null;
                }
                // ReSharper disable once MergeIntoPattern
                if (aMediaSeeking != null)
                {
                    Marshal.ReleaseComObject(aMediaSeeking); aMediaSeeking = null;
                }
                _mreRender.Dispose();
                ReleaseSection();
            }
        }


        /// <summary>
        /// Callback type 1 is registered, so the grabber calls BufferCB and not this method. This
        /// method only releases the sample it gets.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double sampleTime, IMediaSample sample)
        {
            Marshal.ReleaseComObject(sample);
            return 0;
        }


        int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr buffer, int bufferLen)
        {
            _bufferLen = bufferLen;
            // Turns seconds into a frame index, for example 2.0 s x 25 fps = frame 50.
            _aktFrameNr = (long)(sampleTime * _framesPerSecond);
            // The Bitmap wraps the frame memory directly, so the OSD is drawn into the frame
            // buffer itself.
            using (Bitmap b = new Bitmap(VideoWidth, VideoHeight, Stride, System.Drawing.Imaging.PixelFormat.Format32bppRgb, buffer))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    // Maps y to VideoHeight - y, so OSD objects placed top-down land on the right
                    // rows of the bottom-up frame.
                    g.ScaleTransform(1, -1);
                    g.TranslateTransform(0, -VideoHeight);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                    _osd.DrawOsdObjects(g, _aktFrameNr, _modus, _infoText);
                }
            }


            if (_image != null)
            {
                // Sync, Video and Audio show frames whose number is a multiple of PlayRate. With a
                // rate of 2, only even frames are shown; with a rate of 1, every frame is. Full
                // shows every frame, and Preview shows every 100th frame.
                if ((_modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.Sync && Math.Abs(_aktFrameNr % (_playRate)) < EPSILON) ||
                    (_modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.Video && Math.Abs(_aktFrameNr % (_playRate)) < EPSILON) ||
                    (_modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.Audio && Math.Abs(_aktFrameNr % (_playRate)) < EPSILON) ||
                    ((_modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.Full || (_modus == VideoContract.SampleGrabberOSD.SampleGrabberModus.Preview && _aktFrameNr % 100 == 0))))
                {
                    if (_map != IntPtr.Zero)
                    {
                        // Copies width x 4 x height bytes, the same size the section was created
                        // with.
                        CopyMemory(_map, buffer, Math.Abs(VideoWidth * 4 * _videoHeight));

                        _mreRender.Set();

                        // Falls man per Event fortfahren will...
                        FrameChanged?.Invoke(sampleTime);

                        // The InteropBitmap keeps showing stale pixels until it is invalidated on
                        // its own dispatcher. BeginInvoke lets the streaming thread go on without
                        // waiting.
                        _image.Dispatcher.BeginInvoke(
                            DispatcherPriority.Normal,
                            (DispatcherOperationCallback) (d =>
                            {
                                _interopBitmap?.Invalidate();
                                return null;
                            }), null);
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// Resets first, so the wait only ends on a frame displayed after this call, or at the
        /// timeout. The caller cannot tell which of the two happened.
        /// </summary>
        public void WaitForRender(int millisecondsTimeout)
        {
            _mreRender.Reset();
            _mreRender.WaitOne(millisecondsTimeout);
        }


        public event Action<double> FrameChanged;


        public void SaveSizeInfo()
        {
            var mediaType = new AMMediaType();
            // Get the media type from the SampleGrabber
            DsError.ThrowExceptionForHR(sampGrabber.GetConnectedMediaType(mediaType));

            if ((mediaType.formatType != FormatType.VideoInfo) || (mediaType.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            // Width, height and bit count come from BmiHeader. For RGB32 the stride is width x 4,
            // for example 720 x 4 = 2880.
            var videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
            _videoWidth = videoInfoHeader.BmiHeader.Width;
            _videoHeight = videoInfoHeader.BmiHeader.Height;
            _stride = _videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);
            // AvgTimePerFrame is in 100-ns units, so 400,000 gives 25 fps. A value of zero gives
            // infinity.
            _framesPerSecond = (double)10000000 / videoInfoHeader.AvgTimePerFrame;
            _osd.SetFramesPerSecond(_framesPerSecond);

            // The media type's format block is freed once the needed values have been copied out.
            DsUtils.FreeAMMediaType(mediaType);
        }


        /// <summary>
        /// Requires RGB32 video, which the four-bytes-per-pixel sizes elsewhere depend on. The
        /// final argument 1 selects BufferCB as the callback.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampleGrabber)
        {
            var media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB32;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(sampleGrabber.SetMediaType(media));
            DsUtils.FreeAMMediaType(media);
            DsError.ThrowExceptionForHR(sampleGrabber.SetCallback(this, 1));
        }


        /// <summary>
        /// Allocates a buffer of |stride| x height bytes and waits up to 9 s for _pictureReady. On
        /// a timeout, it frees the buffer and rethrows. On success, the caller receives the buffer
        /// pointer.
        /// </summary>
        public IntPtr Click()
        {
            _pictureReady.Reset();
            _ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(_stride) * _videoHeight);

            try
            {
                if (!_pictureReady.WaitOne(9000, false))
                {
                    throw new Exception("Timeout waiting to get picture");
                }
            }
            catch
            {
                Marshal.FreeCoTaskMem(_ipBuffer);
                _ipBuffer = IntPtr.Zero;
                throw;
            }
            return _ipBuffer;
        }


        /// <summary>
        /// This and the next three methods only pass their arguments to the OSD that BufferCB draws
        /// from.
        /// </summary>
        public void SetFeststellungen(System.Collections.Generic.List<System.Collections.DictionaryEntry> feststellungen)
        {
            _osd.SetFeststellungen(feststellungen);
        }


        public void SetSondereigenschaftFeststellungen(
            System.Collections.Generic.List<System.Collections.DictionaryEntry> feststellungen)
        {
            _osd.SetSondereigenschaftFeststellungen(feststellungen);
        }


        public void UpdateFeststellungstext(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText)
        {
            _osd.UpdateFeststellungstext(text, frameNr, sonderEigenschaftNr, sonderEigenschaftText);
        }


        public void AddOrRemoveFeststellungstext(string text, long frameNr, int sonderEigenschaftNr, string sonderEigenschaftText, bool remove)
        {
            _osd.AddOrRemoveFeststellungstext(text, frameNr, sonderEigenschaftNr, sonderEigenschaftText, remove);
        }


        /// <summary>
        /// Clears the callback for both types, 1 (buffer) and 0 (sample).
        /// </summary>
        public void UnregisterCallback()
        {
            if (_disposed) return;
            if (sampGrabber != null)
            {
                sampGrabber.SetCallback(null, 1);
                sampGrabber.SetCallback(null, 0);
            }
        }
    }
}
