/*
 * Loads a file render filter for the process bitness and drives it through module-config
 * parameters keyed by GUIDs. Each property setter writes one parameter and commits at once, so
 * values are applied one at a time. The constructor sets output mode 0 and the stream type from
 * the multiplexer enum, then commits again. GetFileBytes and GetFileTime read values back, and the
 * filter is also exposed as IFileSinkFilter.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace DSFilter
{
    /// <summary>
    /// Renderer für DS Output
    /// </summary>
    public class FilterFileSink : FilterBase
    {
        private readonly IFileSinkFilter _fileSinkFilter;

        #region Properties

        public IFileSinkFilter FileSinkFilter
        {
            get { return _fileSinkFilter; }
        }

        public int Output
        {
            set
            {
                aModuleConfig.SetParamValue(ref _clsidOutput, value);
                this.McCommitChanges();
            }
        }

        public string FileName
        {
            set
            {
                aModuleConfig.SetParamValue(ref _clsidFileName, value);
                this.McCommitChanges();
            }
            get
            {
                // GetParamValue returns an object that is turned into text with ToString, so a
                // null result throws NullReferenceException.
                return aModuleConfig.GetParamValue(ref _clsidFileName, null).ToString();
            }
        }

        public string IndexFileExtension
        {
            set
            {
                aModuleConfig.SetParamValue(ref _clsidIndexFileExtension, value);
                this.McCommitChanges();
            }
        }

        public long StartTimeImsec
        {
            set
            {
                aModuleConfig.SetParamValue(ref _clsidStartTimeImsecI, value);
                this.McCommitChanges();
            }
        }


        public override IEnumerable<string> FileNamesX64
        {
            get
            {
                yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "mc_render_fileindex_ds.ax");
                yield return
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                        "Renveno GmbH",
                        "zalvoDor 2012 MPEG Codecs x64",
                        "mc_render_fileindex_ds.ax");
            }
        }

        public override IEnumerable<string> FileNamesX86
        {
            get
            {
                yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "mc_render_fileindex_ds.ax");
                yield return
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                        "Renveno GmbH",
                        "zalvoDor 2012 MPEG Codecs",
                        "mc_render_fileindex_ds.ax");
            }
        }

        #endregion

        #region

        /// <summary>
        /// These parameter keys are passed by ref, which is why most are not readonly;
        /// _clsidStreamType can be readonly only because it is passed by ref inside the constructor
        /// alone.
        /// </summary>
        private Guid _clsidFileName = new Guid("{4CA841F6-9677-4D23-B0BC-D033BB96D8A4}");
        private Guid _clsidIndexFileExtension = new Guid("{AA05A157-2850-4B89-8008-183A2CFE1D67}");
        private Guid _clsidOutput = new Guid("{4CA841F8-9677-4D23-B0BC-D033BB96D8A4}");
        private readonly Guid _clsidStreamType =  new Guid("{3EEB22F8-3D86-47D3-850B-B3E0B80C7D54}");
        private Guid _clsidStartTimeImsecI = new Guid("{C036EE4E-7F1E-4E3C-9904-A20E6BCFA4BB}");
        private Guid _clsidFileBytes = new Guid("{4CA841FB-9677-4D23-B0BC-D033BB96D8A4}");
        private Guid _clsidFileTime = new Guid("{4D5D7108-3390-4E3F-ADAE-2EBED8294691}");

        #endregion

        public FilterFileSink(FilterMPEG2Multiplexer.OutputStreamType outputStream) :
             base(true)
        {
            Guid clsidFilterGUID = new Guid("cf2521a7-4029-4cc1-8c6e-f82bd82bb343");

            if (Environment.Is64BitProcess)
                InitFilter_x64(clsidFilterGUID);
            else
                InitFilter_x86(clsidFilterGUID);

            _fileSinkFilter = (IFileSinkFilter)aBaseFilter;
            // The Output setter writes 0 and commits before the stream type is set; the stream
            // type then gets its own commit.
            this.Output = 0;
            // The enum is cast to int, so the value is stored as an integer parameter.
            aModuleConfig.SetParamValue(ref _clsidStreamType, (int)outputStream);
            McCommitChanges();
        }

        public long GetFileBytes()
        {
            // The unboxing cast needs the stored value to be exactly a boxed long; a boxed int or
            // a null would throw.
            return (long)aModuleConfig.GetParamValue(ref _clsidFileBytes, null);
        }

        public long GetFileTime()
        {
            return (long)aModuleConfig.GetParamValue(ref _clsidFileTime, null);
        }

        /// <summary>
        /// These three helpers map to Output values: 0 here, 1 for overwrite and 2 for append. Each
        /// goes through the Output setter and therefore commits.
        /// </summary>
        public void SetSinkToNull()
        {
            Output = 0;
        }

        public void SetSinkToOverwrite()
        {
            Output = 1;
        }

        public void SetAppendFile()
        {
            Output = 2;
        }

        /// <summary>
        /// Commits any parameter changes written directly on aModuleConfig.
        /// </summary>
        public void ModulConfigCommit()
        {
            this.McCommitChanges();
        }
    }
}
