/*
 * Loads an MJPG encoder filter for the process bitness, names it and writes default encoding
 * parameters through aModuleConfig before a single commit.
 */
using System;
using System.Text;

namespace DSFilter
{
    /// <summary>
    /// DS Filter MJPG Encoder
    /// </summary>
    public class FilterMJPGEncoder : FilterBase
    {
        #region ClassID

        /// <summary>
        /// Parameter keys for aModuleConfig; they can be readonly because they are passed by ref
        /// only inside the constructor.
        /// </summary>
        private readonly Guid _clsidMJPGENC_Quality = new Guid("{83B288CE-BF4E-48cf-B18A-BE367A706D18}");
        private readonly Guid _clsidMJPGENC_StrongBitrateControl = new Guid("{8C32595F-02DD-41f0-8782-B6B49EB54FF9}");
        private readonly Guid _clsidMJPGENC_EnableBitrateControl = new Guid("{84DC3254-80EF-42eb-A9F6-38F21051201C}");
        private readonly Guid _clsidMJPGENC_OneFieldOnly = new Guid("{89E12524-4EE6-480b-A60C-B42768309BAF}");
        private readonly Guid _clsidMJPGENC_UseInterlace = new Guid("{8EEB3F0D-D356-4cfc-A348-FC18E45A7472}");
        private readonly Guid _clsidMJPGENC_InvertFieldOrder = new Guid("{81D9A586-107A-436b-A547-7BCC11255BF1}");
        private readonly Guid _clsidMJPGENC_InvertAVI1Order = new Guid("{856EA852-E9C4-4ea0-AEE5-3F03FB79C6EF}");

        #endregion

        public FilterMJPGEncoder() :
            base(true)
        {
            Guid clsidFilterGUID = new Guid("{9B555E71-EC89-449C-A6B1-85023E50E370}");

            if (Environment.Is64BitProcess)
                InitFilter_x64(clsidFilterGUID);
            else
                InitFilter_x86(clsidFilterGUID);

            aName = "MJPG Encoder";

            // Quality starts at 70 and bitrate control is off, and every switch parameter set
            // below gets 0. McCommitChanges at the end commits all six values together.
            aModuleConfig.SetParamValue(ref _clsidMJPGENC_Quality, 70);
            aModuleConfig.SetParamValue(ref _clsidMJPGENC_EnableBitrateControl, 0);
            aModuleConfig.SetParamValue(ref _clsidMJPGENC_StrongBitrateControl, 0);
            aModuleConfig.SetParamValue(ref _clsidMJPGENC_OneFieldOnly, 0);  //ONE_FIELD_ONLY Parameter
            aModuleConfig.SetParamValue(ref _clsidMJPGENC_UseInterlace, 0);
            aModuleConfig.SetParamValue(ref _clsidMJPGENC_InvertAVI1Order, 0);
            McCommitChanges();
        }
    }
}
