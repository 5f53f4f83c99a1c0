/*
 * Wraps a DirectShow Sample Grabber set to RGB32 video. In its buffer callback, it overwrites each
 * passing frame with the image in a shared Map buffer when one is present, and it counts frames.
 * The constructor sets the media type and registers the object as buffer callback. SaveSizeInfo
 * must run once the grabber is connected, so that BufferCB knows the frame size. SetEndOfStream
 * makes the next callback send end-of-stream instead of a frame, and UnregisterCallback and
 * Dispose detach and release the COM objects.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using EventAggregator;
using Osd;
using VideoContract;

namespace DSFilter
{
    public class SampleGrabberRecord : FilterBase, ISampleGrabberCB
    {

        private bool _disposed;
        private readonly ManualResetEvent _pictureReady;
        private int _videoWidth;
        private int _videoHeight;
        private int _stride;
        private readonly Osd.OSD _osd;
        /// <summary>
        /// Incremented on each BufferCB call that gets past the disposed and end-of-stream checks;
        /// set from outside when a recording continues a file.
        /// </summary>
        private long _aktFrameNr;
        public enum SampleGrabberModus
        {
            NONE,
            RECORD,
            TRANSFORM,
            PLAY
        }


        public OSD Osd

        {
            get { return _osd; }
        }

        public long AktFrameNr
        {
            get { return _aktFrameNr; }
            set
            {
                _aktFrameNr = value;
            }
        }

        protected ISampleGrabber sampGrabber;
        protected IMediaSeeking aMediaSeeking;

        IntPtr _ipBuffer = IntPtr.Zero;
        private Map _map;
        private bool _isNewFrame;
        /// <summary>
        /// Set by SetEndOfStream and cleared by the next BufferCB once it has sent end-of-stream.
        /// </summary>
        private bool _sendEndOfStream;
        /// <summary>
        /// True while BufferCB runs; SetEndOfStream spins on it.
        /// </summary>
        private bool _currentlyProcessing;
        /// <summary>
        /// Runs from the first copied frame until end-of-stream is sent.
        /// </summary>
        private Stopwatch _sw = new Stopwatch();
        private long _recordedFrames;
        public double? ImageDiffFactor { get; private set; }

        /// <summary>
        /// Requests RGB32 video and registers the buffer callback before the pins are looked up; if
        /// a pin lookup throws, that pin stays unset.
        /// </summary>
        public SampleGrabberRecord(Brush backgroundBrush, Brush foregroundBrush, Map map)
            : base(true)
        {
            _osd = new Osd.OSD(backgroundBrush, foregroundBrush, 1.0, 1.0);
            sampGrabber = new SampleGrabber() as ISampleGrabber;
            ConfigureSampleGrabber(sampGrabber);
            aBaseFilter = sampGrabber as IBaseFilter;
            aName = "OSD";

            try
            {
                aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0);
            }
            catch
            {
                aName = "OSD";
            }

            try
            {
                aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0);
            }
            catch
            {
                aName = "OSD";
            }


            _pictureReady = new ManualResetEvent(false);
            _map = map;
        }

        /// <summary>
        /// Runs the same Dispose; the _disposed flag limits this class's own release steps to one
        /// run.
        /// </summary>
        ~SampleGrabberRecord()
        {

            Dispose();
        }

        #region unmanaged messagelock

        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr destination, IntPtr source,
            [MarshalAs(UnmanagedType.U4)] int length);

        #endregion

        [DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr CreateBitmap(
            int width,
            int height,
            int planes,
            int bitsPerPixel,
            IntPtr bits
        );

        /// <summary>
        /// base.Dispose always runs. UnregisterCallback is called before _disposed is set, because
        /// it returns early once the flag is true.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (!_disposed)
            {
                UnregisterCallback();
                _disposed = true;
                if (_pictureReady != null)
                {
                    _pictureReady.Close();
                }

                if (sampGrabber != null)
                {
                    Marshal.ReleaseComObject(sampGrabber);
                    this.sampGrabber = null;
                }


                if (aBaseFilter != null)
                {
                    Marshal.ReleaseComObject(aBaseFilter);
                    this.aBaseFilter = null;
                }

                if (aMediaSeeking != null)
                {
                    Marshal.ReleaseComObject(aMediaSeeking);
                    this.aMediaSeeking = null;
                }
            }
        }

        #region ISampleGrabberCB Members

        /// <summary>
        /// The grabber is registered for BufferCB (mode 1); if this is called, it just releases the
        /// sample.
        /// </summary>
        int ISampleGrabberCB.SampleCB(double sampleTime, IMediaSample sample)
        {
            Marshal.ReleaseComObject(sample);
            return 0;
        }

        /// <summary>
        /// Write-only; BufferCB waits for it and clears it after each frame.
        /// </summary>
        public bool IsNewFrame
        {
            set
            {
                if (_isNewFrame != value)
                {
                    _isNewFrame = value;
                }

            }
        }

        /// <summary>
        /// Always returns 0, and keeps _currentlyProcessing true for its whole run so
        /// SetEndOfStream can wait it out.
        /// </summary>
        int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr buffer, int bufferLen)
        {
            try
            {
                _currentlyProcessing = true;
                if (_disposed)
                {
                    return 0;
                }

                // End-of-stream is sent on the grabber's input pin in place of this sample:
                // nothing is copied and the frame counter is not advanced.
                if (_sendEndOfStream)
                {
                    var hr = PinIn.EndOfStream();
                    DsError.ThrowExceptionForHR(hr);
                    _sendEndOfStream = false;
                    _sw.Stop();

                    return 0;
                }

                var wait = 0;

                // True for 720x576 frames, judged by buffer size (720*4*576 = 1,658,880 bytes) or
                // by the stored size; such frames skip the map's ShouldRecord check.
                bool is2016 = (bufferLen == 720 * 576 * 4) ||
                              (_videoWidth == 720 && _videoHeight == 576);


                // Waits in 10 ms steps, at most 80 times (about 800 ms), until a new frame is
                // flagged and recording is allowed (no map, or ShouldRecord not false). After the
                // limit, the frame goes through anyway.
                while (!(_isNewFrame
                         && (is2016 || _map?.ShouldRecord != false))
                       && wait < 80)
                {
                    Thread.Sleep(10);
                    wait++;
                }

                // Cleared whether or not the wait succeeded, so each flag releases one sample.
                _isNewFrame = false;

                // Dispose may have run during the wait.
                if (_disposed)
                {
                    return 0;
                }

                // Counted even when no map buffer exists to copy below.
                AktFrameNr++;

                if (_map != null && _map.BufferPtr != IntPtr.Zero)
                {
                    

                    // Draws the previous frame number and the sample time onto the map buffer,
                    // treated as 720x720 with 2880-byte rows, at x 360 and y 110 and 135.
                    if (FeatureToggles.WriteRecordFrameNrInVideo)
                    {
                        using (var image = new Bitmap(720,
                            720,
                            720 * 4, PixelFormat.Format32bppArgb, _map.BufferPtr))
                        using (var graphics = Graphics.FromImage(image))
                        using (var font = new Font("Arial", 16))
                        {
                            graphics.DrawString($"{AktFrameNr - 1}", font, Brushes.Aqua,
                                new PointF(image.Width / 2, image.Height / 2 - 250));
                            graphics.DrawString($"{sampleTime}", font, Brushes.Aqua,
                                new PointF(image.Width / 2, image.Height / 2 - 225));
                        }
                    }


                    // CopyMemory takes destination first, so each sample row from the top receives
                    // a map row from the bottom up, flipping the image vertically. For 720x576,
                    // rows are 2880 bytes and the first map row read starts at offset 575*2880 =
                    // 1,656,000.
                    var stride = _videoWidth * 4;
                    IntPtr src = buffer;
                    IntPtr dst = _map.BufferPtr + (_videoHeight - 1) * stride;
                    for (int y = 0; y < _videoHeight; ++y)
                    {
                        CopyMemory(src, dst, stride);
                        src += stride;
                        dst -= stride;
                    }


                    // Keeps the property in step with the factor passed to FrameRecorded for this
                    // frame.
                    ImageDiffFactor = _map?.ImageDiffFactor;
                    FrameRecorded?.Invoke(AktFrameNr, _map?.ImageDiffFactor);

                    Interlocked.Increment(ref _recordedFrames);


                    if (!_sw.IsRunning)
                    {
                        _sw.Start();
                    }
                }
            }
            finally
            {
                
                _currentlyProcessing = false;
            }




            return 0;
        }

        /// <summary>
        /// Busy-waits up to 2 s for a running BufferCB to finish, then flags the next callback to
        /// send end-of-stream; after 2 s the flag is set anyway.
        /// </summary>
        public void SetEndOfStream()
        {
            var sw = Stopwatch.StartNew();
            while (_currentlyProcessing && sw.ElapsedMilliseconds < 2000)
            {
            }

            _sendEndOfStream = true;
        }

        /// <summary>
        /// Reads width, height and stride from the connected media type, so the grabber must
        /// already be connected; non-VideoInfo formats throw. At 720 pixels and 32 bits the stride
        /// is 720*4 = 2880.
        /// </summary>
        public void SaveSizeInfo()
        {
            AMMediaType media = new AMMediaType();
            DsError.ThrowExceptionForHR(sampGrabber.GetConnectedMediaType(media));
            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            VideoInfoHeader videoInfoHeader = (VideoInfoHeader) Marshal.PtrToStructure(media.formatPtr,
                typeof(VideoInfoHeader));
            _videoWidth = videoInfoHeader.BmiHeader.Width;
            _videoHeight = videoInfoHeader.BmiHeader.Height;
            _stride = _videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);
            DsUtils.FreeAMMediaType(media);
        }

        #endregion

        #region Member functions

        /// <summary>
        /// Fixes only major type, RGB32 subtype and format type, leaving the frame size to the
        /// connection; mode 1 selects BufferCB.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampleGrabber)
        {
            AMMediaType media;


            media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB32;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(sampleGrabber.SetMediaType(media));
            DsUtils.FreeAMMediaType(media);

            DsError.ThrowExceptionForHR(sampleGrabber.SetCallback(this, 1));
        }

        /// <summary>
        /// Clears both callback slots; does nothing after Dispose.
        /// </summary>
        public void UnregisterCallback()
        {
            if (_disposed)
            {
                return;
            }

            if (sampGrabber != null)
            {
                //Remove the BufferCB Callback
                sampGrabber.SetCallback(null, 1);
                //Remove samplecb callback
                sampGrabber.SetCallback(null, 0);
            }
        }

        /// <summary>
        /// Raised from BufferCB with the new frame number and the map's diff factor, only when the
        /// map buffer was copied.
        /// </summary>
        public event Action<long, double?> FrameRecorded;

        #endregion  

    }
}
