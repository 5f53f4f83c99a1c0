/*
 * Wraps a demultiplexer filter and derives from FilterBaseSimple directly, so FilterBase's
 * wrapper, config interface and commit methods are not part of it. It looks first in the
 * application folder, then in a vendor folder under Common Program Files (x86).
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DSFilter
{
	public class FilterMP4DeMultiplexerDemo : FilterBaseSimple
	{
		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "demo_demux_mp4_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "MainConcept", "x64", "demo_demux_mp4_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "demo_demux_mp4_ds.ax");
				yield return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "MainConcept", "demo_demux_mp4_ds.ax");
			}
		}

		/// <summary>
		/// Unlike the FilterBase wrappers, it lets callers set the error-display flag, which
		/// defaults to true.
		/// </summary>
		public FilterMP4DeMultiplexerDemo(bool displayInitErrors = true) : base(displayInitErrors)
		{
			// The Guid is written without braces, a format the Guid string constructor also
			// accepts.
			Guid clsidFilter = new Guid("9880DD26-C0AE-40D2-A1A1-8A22718297C4");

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
