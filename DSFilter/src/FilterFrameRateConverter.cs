/*
 * Wraps a frame rate conversion filter. After loading it for the current bitness, the constructor
 * writes the output rate once and commits it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DSFilter
{
	public class FilterFrameRateConverter : FilterBase
	{
		/// <summary>
		/// Written in C struct-style Guid notation, which the Guid string constructor accepts.
		/// </summary>
		private readonly Guid _clsisFrameRateOut = new Guid("{0x7cfa24e9, 0x81fc, 0x41a5, {0x92, 0x8e, 0x66, 0xb9, 0xf7, 0x81, 0xb6, 0xdc}}");

		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "mc_trans_video_framerate_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Renveno GmbH",
						"zalvoDor 2012 MPEG Codecs x64", "mc_trans_video_framerate_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "mc_trans_video_framerate_ds.ax");
				yield return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Renveno GmbH", "zalvoDor 2012 MPEG Codecs",
					"mc_trans_video_framerate_ds.ax");
			}
		}

		public FilterFrameRateConverter(float outFrameRate) : base(true)
		{
			Guid clsidFrameRateConverter = new Guid("{A4DCA218-AC9E-4D1F-8600-C5B1F390D408}");

			if (Environment.Is64BitProcess)
			{
				InitFilter_x64(clsidFrameRateConverter);
			}
			else
			{
				InitFilter_x86(clsidFrameRateConverter);
			}
			// The rate is passed in hundredths, and the uint cast truncates toward zero: 25
			// becomes 2500 and 23.976 becomes 2397.
			aModuleConfig.SetParamValue(ref _clsisFrameRateOut, (uint)(outFrameRate * 100));
			McCommitChanges();
		}
	}
}
