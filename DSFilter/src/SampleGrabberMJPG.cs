/*
 * Wraps a DirectShow sample grabber as a filter with named input and output pins, restricted to
 * UYVY video in VideoInfo format. The constructor sets the media type and registers this object
 * for buffer callbacks before it looks up the pins. Dispose unregisters the callbacks before
 * releasing the grabber. GetNewValue turns two bits of a byte into a level and adjusts it against
 * the previous level kept in letzterSollPegel.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using VideoContract;


namespace DSFilter
{
    public class SampleGrabberMJPG : FilterBase, ISampleGrabberCB
    {
        private bool _disposed;
        private readonly ManualResetEvent _pictureReady;
        protected ISampleGrabber sampGrabber;
        private byte _testWert1 = 128;
        private byte _testWert2 = 128;

        private byte[] byteRef = { 
            0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF,
            0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF,
            0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF,
            0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF  };


        private byte[] bufRGB32 = new byte[720*576*4];
        private int letzterSollPegel = 128;


        public SampleGrabberMJPG() : base(true)
        {
            sampGrabber = new SampleGrabber() as ISampleGrabber;
            ConfigureSampleGrabber(sampGrabber);

            aBaseFilter = sampGrabber as IBaseFilter;
            aName = "SG MJPG";
            // A failed pin lookup does not abort construction. The assignment is skipped and only
            // aName changes.
            try { aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0); }
            catch { aName = "MJPG IN"; }
            try { aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0); }
            catch { aName = "MJPG OUT"; }
            _pictureReady = new ManualResetEvent(false);
        }


        ~SampleGrabberMJPG()
        {
            Dispose();
        }


        public override void Dispose()
        {
            // base.Dispose runs on every call, but only the block below is guarded by _disposed.
            // UnregisterCallback must run before the flag is set, because it returns early once
            // the flag is true.
            base.Dispose();
            if (!_disposed)
            {
                UnregisterCallback();
                _disposed = true;

                if (_pictureReady != null) _pictureReady.Close();

                if (sampGrabber != null)
                {
                    Marshal.ReleaseComObject(sampGrabber); sampGrabber = null;
                }
                if (aBaseFilter != null)
                {
                    Marshal.ReleaseComObject(aBaseFilter); aBaseFilter = null;
                }
            }
        }


        int ISampleGrabberCB.SampleCB(double sampleTime, IMediaSample sample)
        {
            // The sample is released at once, and returning 0 lets streaming continue.
            Marshal.ReleaseComObject(sample);
            return 0;
        }


        private byte Limit255(double wert)
        {
            if (wert < 0d) wert = 0d;
            if (wert > 255d) wert = 255d;
            return (byte) wert;
        }


        int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr buffer, int bufferLen)
        {
            return 0;
        }

        private byte GetNewValue(byte[] jpgData, int zeigerPos, int shiftLeft)
        {
            var skalierung = 64;
            // Takes the two bits at shiftLeft and maps them to 32, 96, 160 or 224, then overshoots
            // by a sixth of the step from the previous level. For example, with a previous level
            // of 128 and bits 3, wert is 224; the step of 96 adds 16, giving 240.
            var wert = (jpgData[zeigerPos] >> shiftLeft & 3) * skalierung + 0x20;
            var letzteAbweichung = wert - letzterSollPegel;
            letzterSollPegel = wert;
            wert += letzteAbweichung/6;
            if (wert < 0) wert = 0;
            // The clamp keeps the overshoot in byte range. For example, a step from 224 down to 32
            // gives 32 - 32 = 0.
            if (wert > 0xFF) wert = 0xFF;
            return (byte) wert;
        }


        public void SetTestwerte(byte testWert1, byte testWert2)
        {
            _testWert1 = testWert1;
            _testWert2 = testWert2;
        }


        // ReSharper disable once InconsistentNaming
        public void SaveSizeInfo()
        {
        }


        private void ConfigureSampleGrabber(ISampleGrabber sampleGrabber)
        {
            AMMediaType media;

            // Set the media type to Video/UYVY
            media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.UYVY;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(sampGrabber.SetMediaType(media));

            DsUtils.FreeAMMediaType(media);

            // Mode 1 routes frames to BufferCB. This registration happens in the constructor
            // before the pins are looked up.
            DsError.ThrowExceptionForHR(sampleGrabber.SetCallback(this, 1));
        }


        public void UnregisterCallback()
        {
            if (_disposed) return;
            if (sampGrabber != null)
            {
                // Clears both callback modes, so neither BufferCB nor SampleCB is called
                // afterward.
                sampGrabber.SetCallback(null, 1);
                sampGrabber.SetCallback(null, 0);
            }
        }
    }
}
