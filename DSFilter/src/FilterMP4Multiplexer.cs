/*
 * Loads an MP4 multiplexer filter for the process bitness from one of two candidate files per
 * architecture, then sets its sync mode parameter to 2 and commits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace DSFilter
{
    public class FilterMP4Multiplexer : FilterBase
    {
        /// <summary>
        /// Search order for 64-bit processes: first the x64 folder next to the entry assembly, then
        /// a vendor x64 folder under the Common Files (x86) path.
        /// </summary>
        public override IEnumerable<string> FileNamesX64
        {
            get
            {
                yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "mc_mux_mp4_ds.ax");
                yield return
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                        "Renveno GmbH",
                        "zalvoDor 2012 MPEG Codecs x64",
                        "mc_mux_mp4_ds.ax");
            }
        }

        /// <summary>
        /// The same order for 32-bit processes, using the x86 folder and the vendor folder without
        /// the x64 suffix.
        /// </summary>
        public override IEnumerable<string> FileNamesX86
        {
            get
            {
                yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "mc_mux_mp4_ds.ax");
                yield return
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                        "Renveno GmbH",
                        "zalvoDor 2012 MPEG Codecs",
                        "mc_mux_mp4_ds.ax");
            }
        }

        #region GUID

        /// <summary>
        /// Module-config parameter keys; they are not readonly because SetParamValue takes each key
        /// by ref from the constructor and is given the field directly.
        /// </summary>
        private Guid CLSID_Output_file_format = new Guid("{67F699AE-4856-4292-99F1-BB6FDB596E43}");
        private Guid CLSID_Compatibility = new Guid("{AB50A92F-1AF8-4F03-A35B-7EDEF95AE1F0}");
        private Guid CLSID_Video_sequence_length = new Guid("{43BE713B-6699-425C-B847-21B7D5B8AD85}");
        private Guid CLSID_Remove_SEI = new Guid("{2CA7BE73-585F-4D80-AB96-770FE2A6C935}");
        private Guid CLSID_Keep_AUD = new Guid("{26E31D9E-228A-4ACE-A05E-C01B4E89DFB2}");
        private Guid CLSID_Keep_PS = new Guid("{FFDEA675-B47C-458E-A0EB-403EC8FD5058}");
        private Guid CLSID_Sync_mode = new Guid("{9878201C-2E51-41F2-BEC2-0B4A1E26E62D}");
        private Guid CLSID_Muxer_current_time = new Guid("{895E4A88-2F56-4503-97E4-F9E6C35070AF}");
        private Guid CLSID_Output_file_name = new Guid("{9ABE6978-4304-42B6-9C55-EC6A62D311E3}");
        private Guid CLSID_Format_version_Ifor_Sony_PSPI = new Guid("{277AA7A4-CF30-4C84-89BF-5DFECE9AAE57}");
        private Guid CLSID_Owner_code_Ifor_Sony_PSPI = new Guid("{427CD7D8-C6EC-4620-BAFF-41F088346BAB}");
        private Guid CLSID_Atom_Order = new Guid("{BBED4372-BE86-4437-A59E-1A800D4812C3}");
        private Guid CLSID_32_bit_mdat_size = new Guid("{E0B99FCA-404E-44B3-AF22-9E49986C59D4}");
        private Guid CLSID_Init_timeout_in_mS = new Guid("{946DD99E-9A46-4402-BCBF-8C9C2DDEA8A6}");


        #endregion

        public FilterMP4Multiplexer() :
            base(true)
        {
            Guid clsidFilterGUID = new Guid("{0755FD77-C79A-4ed3-9E2B-8F90B1496510}");
            // Environment.Is64BitProcess picks the initializer, so a 32-bit process on a 64-bit OS
            // still loads the x86 filter.
            if (Environment.Is64BitProcess)
                InitFilter_x64(clsidFilterGUID);
            else
                InitFilter_x86(clsidFilterGUID);
            // Sync mode is the only parameter changed here, and the others keep the filter's own
            // defaults.
            aModuleConfig.SetParamValue(ref CLSID_Sync_mode, 2);
            // McCommitChanges applies the parameter written above.
            McCommitChanges();
        }
    }
}
