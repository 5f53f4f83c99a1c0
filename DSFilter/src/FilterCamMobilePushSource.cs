/*
 * Loads a push source filter by class ID through the 32- or 64-bit initializer that matches the
 * process. It then reaches the filter through the private ICamMobilePushSource interface to set
 * the frame number, video size and a buffer pointer. Each setter does nothing when that interface
 * is null, and Run and Stop do nothing without a base filter. Dispose releases the held COM
 * references and nulls them, so repeated calls skip them.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace DSFilter
{
    /// <summary>
    /// Renderer für DS-Output
    /// </summary>
    public class FilterCamMobilePushSource : FilterBase
    {
        protected ICamMobilePushSource aCamMobilePushSourceEffect = null;

        #region IMPORTS

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh,
           uint dwMaximumSizeLow, string lpName);

        #endregion

        /// <summary>
        /// Candidate locations in order: the filter folder beside the entry assembly, then a vendor
        /// folder under Common Files (x86).
        /// </summary>
        public override IEnumerable<string> FileNamesX64
        {
            get
            {
                yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "pushsourceV2.dll");
                yield return
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                        "Renveno GmbH",
                        "zalvoDor 2012 MPEG Codecs x64",
                        "pushsourceV2.dll");
            }
        }

        public override IEnumerable<string> FileNamesX86
        {
            get
            {
                yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "pushsourceV2.dll");
                yield return
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                        "Renveno GmbH",
                        "zalvoDor 2012 MPEG Codecs",
                        "pushsourceV2.dll");
            }
        }

        public FilterCamMobilePushSource() :
            base(true)
        {
            // This class ID goes to the bitness-specific initializer; aBaseFilter must be set
            // afterwards, because the cast below relies on it.
            Guid clsidFilterGUID = new Guid("9A80E195-3BBA-4821-B18B-21BB496F80F8");

            if (Environment.Is64BitProcess)
                InitFilter_x64(clsidFilterGUID);
            else
                InitFilter_x86(clsidFilterGUID);

            // The COM cast throws InvalidCastException if the loaded filter does not expose this
            // interface, which makes construction fail.
            aCamMobilePushSourceEffect = (ICamMobilePushSource)aBaseFilter;

            try
            {
                aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0);
            }
            catch { }
            try
            {
                aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0);
            }
            catch { }
        }

        #region ISampleGrabberProcInterface Methods

        /// <summary>
        /// The long is narrowed to int, keeping only its low 32 bits, so a frame number above
        /// Int32.MaxValue wraps around.
        /// </summary>
        internal void SetFrameNr(long frameNr)
        {
            if (aCamMobilePushSourceEffect != null)
                aCamMobilePushSourceEffect.set_FrameNr((int)frameNr);
        }

        /// <summary>
        /// The pointer starts at IntPtr.Zero, so callers get zero when the interface is missing;
        /// the returned HRESULT is ignored.
        /// </summary>
        internal void get_BufferPointer(out IntPtr buffer)
        {
            buffer = IntPtr.Zero;
            if (aCamMobilePushSourceEffect != null)
                aCamMobilePushSourceEffect.get_BufferPointer(out buffer);
        }

        internal void set_BufferPointer(IntPtr buffer)
        {
            if (aCamMobilePushSourceEffect != null)
                aCamMobilePushSourceEffect.set_BufferPointer(buffer);
        }

        /// <summary>
        /// Width, height and frame rate go to the filter in one call, and the HRESULT is discarded.
        /// </summary>
        internal void set_VideoSize(int breite, int höhe, int frameRate)
        {
            if (aCamMobilePushSourceEffect != null)
                aCamMobilePushSourceEffect.set_VideoSize(breite, höhe, frameRate);
        }

        internal void Stop()
        {
            if (aBaseFilter != null)
                aBaseFilter.Stop();
        }

        /// <summary>
        /// Run(0) passes a stream start time of zero.
        /// </summary>
        internal void Run()
        {
            if (aBaseFilter != null)
                aBaseFilter.Run(0);
        }

        #endregion

        /// <summary>
        /// Calls base.Dispose first, then releases this wrapper's own COM references and nulls each
        /// one so a later call skips it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (aPinOut != null)
            {
                Marshal.ReleaseComObject(aPinOut);
                aPinOut = null;
            }

            if (aPinOut != null)
            {
                Marshal.ReleaseComObject(aPinOut);
                aPinOut = null;
            }

            if (aCamMobilePushSourceEffect != null)
            {
                Marshal.ReleaseComObject(aCamMobilePushSourceEffect);
                aCamMobilePushSourceEffect = null;
            }

            if (aBaseFilter != null)
            {
                Marshal.ReleaseComObject(aBaseFilter);
                aBaseFilter = null;
            }
        }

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
            get { return "CamMobile PushSource"; }
        }

        #region COM Interfaces


        /// <summary>
        /// PreserveSig makes each method return its HRESULT as an int instead of throwing; the
        /// wrapper methods above discard these values.
        /// </summary>
        [ComImport, Guid("fd5010a3-8ebe-11ce-8183-00aa99577da2"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        protected interface ICamMobilePushSource
        {
            [PreserveSig]
            int set_FrameNr([In] Int32 frame);

            [PreserveSig]
            int set_VideoSize([In] int breite, [In] int höhe, [In] int frameRate);

            [PreserveSig]
            int get_BufferPointer(out IntPtr buffer);

            [PreserveSig]
            int set_BufferPointer([In] IntPtr buffer);
        }

        #endregion
    }
}
