/*
 * Wraps an MPEG-2 demultiplexer filter on FilterBaseSimple, with no parameter configuration. The
 * application folder is searched before a vendor folder under Common Program Files (x86).
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DSFilter
{
	public class FilterMPEG2DeMultiplexerDemo : FilterBaseSimple
	{
		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				// Candidates in search order. The x64 vendor path adds an x64 subfolder, while the
				// x86 one sits directly in the vendor folder.
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "demo_demux_mp2_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "MainConcept", "x64", "demo_demux_mp2_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "demo_demux_mp2_ds.ax");
				yield return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "MainConcept", "demo_demux_mp2_ds.ax");
			}
		}

		/// <summary>
		/// The caller chooses whether initialisation errors are displayed, defaulting to true.
		/// </summary>
		public FilterMPEG2DeMultiplexerDemo(bool displayInitErrors = true) : base(displayInitErrors)
		{
			Guid clsidFilter = new Guid("79DF8A70-E7D5-49DB-ADC4-A4BE0E193AA2");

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
