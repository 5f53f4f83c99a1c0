/*
 * Wraps an image scaling filter and maps its parameters to properties. Aspect ratio use and
 * appendix mode can be read and written, the resize type is read-only, and the sizes and resize
 * switches are write-only. None of these setters commits, so the values take the path through
 * McCommitChanges only when a caller invokes it. The constructor only loads the filter and writes
 * no parameter.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DSFilter
{
	public class FilterImageScaler : FilterBase
	{
		/// <summary>
		/// Three pairs here hold the same Guid in two notations: _clsidResizingEnabled and
		/// _clsidResizeImage, _clsidResizeHeight and _clsidDestHeight, _clsidResizeWidth and
		/// _clsidDestWidth. The setters in each pair therefore write the same parameter.
		/// </summary>
		private Guid _clsidResizingEnabled = new Guid("{A68F13F1-CC33-436A-BCBF-0A5C95EBE27F}");
		private Guid _clsidResizeType = new Guid("{B102C6E1-DCF7-441B-8890-B884B0949902}");
		private Guid _clsidResizeHeight = new Guid("{32A5E96D-2AC3-4D46-BF70-431BEE62DF35}");
		private Guid _clsidResizeWidth = new Guid("{04B86B7E-C04B-448F-BFF5-2A50F1945ACD}");
		private Guid _clsidSourceWidth = new Guid("{E35D983E-2004-45E2-A5FB-59AE94FCC258}");
		private Guid _clsidSourceHeight = new Guid("{ECCA3864-E79E-4E77-A46E-D823CA882309}");
		private Guid _clsidDestHeight = new Guid("{0x32a5e96d, 0x2ac3, 0x4d46, { 0xbf, 0x70, 0x43, 0x1b, 0xee, 0x62, 0xdf, 0x35 } }"); // ProcAmpModuleConfig Filter Extern: DestHeightID
		private Guid _clsidDestWidth = new Guid("{ 0x4b86b7e, 0xc04b, 0x448f, { 0xbf, 0xf5, 0x2a, 0x50, 0xf1, 0x94, 0x5a, 0xcd } }"); // ProcAmpModuleConfig Filter Extern: DestWidthID
		private Guid _clsidResizeImage = new Guid("{ 0xa68f13f1, 0xcc33, 0x436a, { 0xbc, 0xbf, 0xa, 0x5c, 0x95, 0xeb, 0xe2, 0x7f } }"); // ProcAmpModuleConfig Filter Extern: ResizeImageID
		private Guid _clsidAppendixMode = new Guid("{ 0xe0cac972, 0x450e, 0x44ae, { 0x98, 0x25, 0xbc, 0x6e, 0x24, 0x48, 0xcd, 0x67 } }");// ProcAmpModuleConfig Filter Extern: AppendixModeID
		private Guid _clsidUseAspectRatio = new Guid("{ 0xe0248902, 0xc2ed, 0x4633, { 0xb3, 0xf5, 0x3c, 0xbc, 0x5b, 0xfc, 0x80, 0xf7 } }"); // ProcAmpModuleConfig Filter Extern: UseAspectRatioID

		/// <summary>
		/// Stored as an int: any non-zero value reads as true, and true is written as 1.
		/// </summary>
		public bool UseAspectRatio { get => (int)aModuleConfig.GetParamValue(ref _clsidUseAspectRatio, null) != 0; set => aModuleConfig.SetParamValue(ref _clsidUseAspectRatio, value ? 1 : 0); }
		/// <summary>
		/// The boxed int is cast to AppendixModeTypes with no range check.
		/// </summary>
		public AppendixModeTypes AppendixMode { get => (AppendixModeTypes)aModuleConfig.GetParamValue(ref _clsidAppendixMode, null); set => aModuleConfig.SetParamValue(ref _clsidAppendixMode, (int)value); }
		// Nur zum Lesen
		// Value 0x00670050 RGB
		// Value 0x34363248 H264
		// Value 0x47504a4d Motion JEPG
		public int ResizeType => aModuleConfig.IsParamSupported(ref _clsidResizeType) ? Convert.ToInt32(aModuleConfig.GetParamValue(ref _clsidResizeType, null)) : -1;
		/// <summary>
		/// Each write-only size property passes its int straight to the filter with no range check.
		/// </summary>
		public int DestWidth { set => aModuleConfig.SetParamValue(ref _clsidDestWidth, value); }
		public int DestHeight { set => aModuleConfig.SetParamValue(ref _clsidDestHeight, value); }
		public int ResizeHeight { set => aModuleConfig.SetParamValue(ref _clsidResizeHeight, value); }
		public int ResizeWidth { set => aModuleConfig.SetParamValue(ref _clsidResizeWidth, value); }
		public int ResizeImage { set => aModuleConfig.SetParamValue(ref _clsidResizeImage, value); }
		public int SourceHeight { set => aModuleConfig.SetParamValue(ref _clsidSourceHeight, value); }
		public int SourceWidth { set => aModuleConfig.SetParamValue(ref _clsidSourceWidth, value); }

		/// <summary>
		/// Writes the same parameter as ResizeImage, which accepts any int instead of a bool.
		/// </summary>
		public bool IsResize
		{
			set
			{
				// MSCOMM Error: DISP_E_OVERFLOW (0x800A01A6)
				if (value)
					// value erstellen 1 = aktiv 0 = inaktiv
					aModuleConfig.SetParamValue(ref _clsidResizingEnabled, 1);
				else
					aModuleConfig.SetParamValue(ref _clsidResizingEnabled, 0);
			}
		}

		/// <summary>
		/// Same search order as the other wrappers: application folder first, then the shared codec
		/// folder.
		/// </summary>
		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "mc_trans_video_imagescaler_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Renveno GmbH",
						"zalvoDor 2012 MPEG Codecs x64", "mc_trans_video_imagescaler_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "mc_trans_video_imagescaler_ds.ax");
				yield return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Renveno GmbH", "zalvoDor 2012 MPEG Codecs",
					"mc_trans_video_imagescaler_ds.ax");
			}
		}

		/// <summary>
		/// Written as int through AppendixMode.
		/// </summary>
		public enum AppendixModeTypes
		{
			DO_NOT_ADD_BLACK_STRIPES = 0,
			ADD_BLACK_STRIPES = 1,
			KEEP_ASPECT_RATIO = 2
		}

		public FilterImageScaler() : base(true)
		{
			if (Environment.Is64BitProcess)
			{
				InitFilter_x64(new Guid("{BEB7FFE8-37BA-4849-AE26-7A10EF20A303}"));
			}
			else
			{
				InitFilter_x86(new Guid("{BEB7FFE8-37BA-4849-AE26-7A10EF20A303}"));
			}
		}
	}
}
