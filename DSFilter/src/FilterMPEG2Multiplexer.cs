/*
 * Wraps an MPEG-2 multiplexer DirectShow filter that writes either a program stream or a transport
 * stream. The constructor loads the 64- or 32-bit file according to process bitness, chooses the
 * stream type from the container format and commits it. InitialTimeMS can later be read or changed
 * on the loaded filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VideoContract;

namespace DSFilter
{
	/// <summary>
	/// MPEG-2 Multiplexer (MainConcept-Filter aus dem zalvoDor-Codec-Paket): Program- oder Transport-Stream.
	/// CLSID und Parameter-Guids des Herstellerfilters stehen nicht im Repository; die hier sind die des Stand-ins.
	/// </summary>
	public class FilterMPEG2Multiplexer : FilterBase
	{
		/// <summary>Art des erzeugten Datenstroms (auch Parameter des File-Sink).</summary>
		public enum OutputStreamType
		{
			/// <summary>
			/// These integer values are written unchanged to the output stream type parameter.
			/// </summary>
			RESULT_STREAM_PROGRAM = 0,
			RESULT_STREAM_TRANSPORT = 1
		}

		private Guid _clsidOutputStreamType = new Guid("{2300560C-1773-4B74-814C-B615E8E83578}");
		private Guid _clsidInitialTimeMS = new Guid("{0D319D3E-4497-4B00-9BDD-EB6C90D944CF}");

		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "mc_mux_mp2_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
						"Renveno GmbH",
						"zalvoDor 2012 MPEG Codecs x64",
						"mc_mux_mp2_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "mc_mux_mp2_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
						"Renveno GmbH",
						"zalvoDor 2012 MPEG Codecs",
						"mc_mux_mp2_ds.ax");
			}
		}

		/// <summary>Startzeit des Datenstroms in ms (Fortsetzen einer Aufnahme: Zeitstempel laufen weiter).</summary>
		public long InitialTimeMS
		{
			// Reads the parameter with 0 as the default and converts whatever object comes back to
			// long; each assignment is committed on its own.
			get { return Convert.ToInt64(aModuleConfig.GetParamValue(ref _clsidInitialTimeMS, 0L)); }
			set
			{
				aModuleConfig.SetParamValue(ref _clsidInitialTimeMS, value);
				McCommitChanges();
			}
		}

		public FilterMPEG2Multiplexer(VideoContainerFormat videoContainerFormat, bool displayInitErrors) : base(displayInitErrors)
		{
			Guid clsidFilterGUID = new Guid("{927797C6-7E48-4B80-AAF2-8ECD78AB78A7}");
			if (Environment.Is64BitProcess)
				InitFilter_x64(clsidFilterGUID);
			else
				InitFilter_x86(clsidFilterGUID);

			// Only MKV_H264 selects the transport stream; every other container format gets a
			// program stream.
			var outputStreamType = videoContainerFormat == VideoContainerFormat.MKV_H264
				? OutputStreamType.RESULT_STREAM_TRANSPORT
				: OutputStreamType.RESULT_STREAM_PROGRAM;
			aModuleConfig.SetParamValue(ref _clsidOutputStreamType, (int)outputStreamType);
			McCommitChanges();
		}
	}
}
