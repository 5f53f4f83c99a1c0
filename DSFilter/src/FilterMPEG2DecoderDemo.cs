/*
 * Wraps an MPEG-2 video decoder filter on FilterBaseSimple. It searches the application folder,
 * then a vendor folder, and falls back to the installed class id. It sets no parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DSFilter
{
	public class FilterMPEG2DecoderDemo : FilterBaseSimple
	{
		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				// The application's own copy is tried before the shared vendor copy.
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "demo_dec_mp2v_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "MainConcept", "x64", "demo_dec_mp2v_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "demo_dec_mp2v_ds.ax");
				yield return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "MainConcept", "demo_dec_mp2v_ds.ax");
			}
		}

		/// <summary>
		/// The error-display flag is passed through to the base, defaulting to true.
		/// </summary>
		public FilterMPEG2DecoderDemo(bool displayInitErrors = true) : base(displayInitErrors)
		{
			Guid clsidFilter = new Guid("BC4EB322-771F-4E9F-AF67-37C631ECA107");
			if (Environment.Is64BitProcess)
			{
				InitFilter_x64(clsidFilter);
			}
			else
			{
				InitFilter_x86(clsidFilter);
			}
		}
	}
}
