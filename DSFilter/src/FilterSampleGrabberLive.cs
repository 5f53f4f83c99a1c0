/*
 * Wraps a DirectShow SampleGrabber that accepts RGB32 video and hands every delivered buffer to
 * FrameChanged subscribers. The constructor stores the frame geometry and flags, then builds and
 * configures the grabber and looks up its pins. Frames arrive through BufferCB because the grabber
 * is registered in buffer mode. UnregisterCallback detaches the grabber from this object, and
 * Dispose releases the pins and the filter once.
 */
using DirectShowLib;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DSFilter
{
    /// <summary>
    /// SampleGrabber um Video im Preview anzeiehn
    /// </summary>
    public class FilterSampleGrabberLive : FilterBase, ISampleGrabberCB
    {
        /// <summary>
        /// _stride is the byte width of one RGB32 row, at four bytes per pixel; for example, 720
        /// pixels give 2880 bytes.
        /// </summary>
        private readonly int _videoWidth, _videoHeight, _stride;
        private readonly bool _cameraRotation90;
        private readonly bool _flipHorizontal = true;
        private bool _deformationsMessung = false;

        public bool DeformationsMessung
        {
            get { return _deformationsMessung; }
            set { _deformationsMessung = value; }
        }

        public delegate void EventEatFramesChanged(bool isEatFrames);
        public delegate void EventFrameChanged();
        public delegate void EventLaserpunktBerechnet(float value);

        #region Properties

        #region BaseFilter

        public IPin PinIn
        {
            get { return aPinIn; }
        }

        public IPin PinOut
        {
            get { return aPinOut; }
        }

        public IBaseFilter BaseFilter
        {
            get { return aBaseFilter; }
        }

        public string Name
        {
            get { return "Sample Grabber Live"; }
        }

        #endregion

        public bool CameraRatation90
        {
            get { return _cameraRotation90; }
        }

        public bool FlipHorizontal
        {
            get { return _flipHorizontal; }
        }

        public int VideoWidth
        {
            get { return _videoWidth; }
        }

        public int VideoHeight
        {
            get { return _videoHeight; }
        }

        #endregion
        protected ISampleGrabber sampGrabber = null;

        private bool _disposed = false;

        public FilterSampleGrabberLive(int videoWidth, int videoHeight, bool flipHorizontal, bool cameraRotation90, Brush backgroundBrush, Brush foregroundBrush) :
             base(true)
        {

            // This first grabber is replaced in the try below: a second one is created, the first
            // is released, and the field then points at the second, which is also the base filter.
            sampGrabber = new SampleGrabber() as ISampleGrabber;
            _flipHorizontal = flipHorizontal;
            _cameraRotation90 = cameraRotation90;
            _videoWidth = videoWidth;
            _videoHeight = videoHeight;
            _stride = videoWidth * 4;
            try
            {
                var samp = new SampleGrabber();
                aBaseFilter = (IBaseFilter)samp;
                if (sampGrabber != null)
                    Marshal.ReleaseComObject(sampGrabber);
                sampGrabber = (ISampleGrabber)samp;
                ConfigureSampleGrabber((ISampleGrabber)samp);
            }
            catch { }

            // The pin lookups are guarded separately; if grabber setup failed, aBaseFilter may be
            // null and both lookups fail silently.
            try { aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0); } catch { }
            try { aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0); } catch { }
        }

        /// <summary>
        /// Only major type, subtype and format type are set, so the grabber accepts RGB32 video of
        /// any size. The media type is freed right after SetMediaType, and callback mode 1 routes
        /// frames to BufferCB.
        /// </summary>
        public void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB32;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(sampGrabber.SetMediaType(media));
            DsUtils.FreeAMMediaType(media);
            DsError.ThrowExceptionForHR(sampGrabber.SetCallback(this, 1));
        }

        /// <summary>
        /// Clears both callback modes, and returns early once the object is disposed.
        /// </summary>
        public void UnregisterCallback()
        {
            if (_disposed)
                return;
            if (sampGrabber != null)
            {
                sampGrabber.SetCallback(null, 1);
                sampGrabber.SetCallback(null, 0);
            }
        }

        /// <summary>
        /// base.Dispose runs on every call, but the pin and filter releases are guarded by
        /// _disposed, so they happen only once.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (!_disposed)
            {
                _disposed = true;

                if (aPinOut != null)
                {
                    Marshal.ReleaseComObject(aPinOut);
                    aPinOut = null;
                }
                if (aPinIn != null)
                {
                    Marshal.ReleaseComObject(aPinIn);
                    aPinIn = null;
                }
                if (aBaseFilter != null)
                {
                    Marshal.ReleaseComObject(aBaseFilter);
                    aBaseFilter = null;
                }
            }
        }


        public event Action<IntPtr, int> FrameChanged;

        public int SampleCB(double sampleTime, IMediaSample sample)
        {
            return 0;
        }

        /// <summary>
        /// The buffer belongs to the grabber and is valid only during this call, so handlers must
        /// copy the data before returning; they run on the streaming thread.
        /// </summary>
        int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr buffer, int bufferLen)
        {
            FrameChanged?.Invoke(buffer, bufferLen);
            return 0;
        }
    }
}
