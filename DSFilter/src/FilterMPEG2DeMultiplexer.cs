/*
 * Wraps an MPEG-2 demultiplexer DirectShow filter. It is built on FilterBaseSimple, so it has pins
 * and a name but no parameter interface, and nothing is configured after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DSFilter
{
	/// <summary>
	/// MPEG-2 Demultiplexer (Vollversion zu FilterMPEG2DeMultiplexerDemo, aus dem zalvoDor-Codec-Paket).
	/// CLSID des Herstellerfilters steht nicht im Repository; die hier ist die des Stand-ins.
	/// </summary>
	public class FilterMPEG2DeMultiplexer : FilterBaseSimple
	{
		/// <summary>
		/// Candidates are tried in order: a copy in the program's DirectShowFilter folder wins;
		/// otherwise the one in the codec package folder under Common Files (x86) is used.
		/// </summary>
		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "mc_demux_mp2_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
						"Renveno GmbH",
						"zalvoDor 2012 MPEG Codecs x64",
						"mc_demux_mp2_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "mc_demux_mp2_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
						"Renveno GmbH",
						"zalvoDor 2012 MPEG Codecs",
						"mc_demux_mp2_ds.ax");
			}
		}

		/// <summary>
		/// With displayInitErrors false, load failures are caught without a message, which leaves
		/// BaseFilter null when the loading itself failed.
		/// </summary>
		public FilterMPEG2DeMultiplexer(bool displayInitErrors = true) : base(displayInitErrors)
		{
			Guid clsidFilter = new Guid("{30949474-30E7-4A75-8BFB-D5A0EE771D29}");
			if (Environment.Is64BitProcess)
				InitFilter_x64(clsidFilter);
			else
				InitFilter_x86(clsidFilter);
		}
	}
}
