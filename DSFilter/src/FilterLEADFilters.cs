/*
 * Wraps three DirectShow filters: an H.264 encoder, an MPEG-2 transport multiplexer and an MPEG-2
 * program demultiplexer. Each is looked for in one DLL under the program's DirectShowFilter\x64 or
 * \x86 folder. Each constructor picks the 64- or 32-bit loader from Environment.Is64BitProcess and
 * passes its own class ID. Only the encoder is configured after loading, by writing its quality
 * setting and committing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VideoContract;

namespace DSFilter
{
	/// <summary>
	/// LEAD H.264 Encoder. Die LEAD-Filter arbeiten nur, wenn LEADTOOLS Multimedia entsperrt ist (LeadToolsMultimedia.UnlockModules).
	/// CLSID und Parameter-Guid stehen nicht im Repository; die hier sind die des Stand-ins.
	/// </summary>
	public class FilterLEADH264Encoder : FilterBase
	{
		/// <summary>
		/// Parameter GUID under which the encoder's quality is written through aModuleConfig.
		/// </summary>
		private Guid _clsidQuality = new Guid("{82C42997-A629-46CE-B3C5-4014751D8FC4}");

		/// <summary>
		/// Yields a single candidate path, so the file-based load uses only this copy in the
		/// program's DirectShowFilter\x64 folder.
		/// </summary>
		public override IEnumerable<string> FileNamesX64
		{
			get { yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "LMH264Encx.dll"); }
		}

		public override IEnumerable<string> FileNamesX86
		{
			get { yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "LMH264Enc.dll"); }
		}

		public FilterLEADH264Encoder(VideoQuality videoQuality) : base(true)
		{
			Guid clsidFilter = new Guid("{AC7F2012-FB7B-4A40-9C38-DAF9B3C7528B}");
			// The process bitness decides which file list and loader are used; a 32-bit process
			// never looks at FileNamesX64.
			if (Environment.Is64BitProcess)
				InitFilter_x64(clsidFilter);
			else
				InitFilter_x86(clsidFilter);

			// The quality is passed as the VideoQuality enum's integer value, not converted to a
			// bitrate as the MPEG-2 encoder does.
			aModuleConfig.SetParamValue(ref _clsidQuality, (int)videoQuality);
			McCommitChanges();
		}
	}

	/// <summary>LEAD MPEG-2 Transport Multiplexer.</summary>
	public class FilterLEADMPEG2TransportMultiplexer : FilterBase
	{
		public override IEnumerable<string> FileNamesX64
		{
			get { yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "LMMP2TMxx.dll"); }
		}

		public override IEnumerable<string> FileNamesX86
		{
			get { yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "LMMP2TMx.dll"); }
		}

		public FilterLEADMPEG2TransportMultiplexer() : base(true)
		{
			Guid clsidFilter = new Guid("{3EEF5C84-22DE-4D95-9D9B-4D818CA03B9E}");
			if (Environment.Is64BitProcess)
				InitFilter_x64(clsidFilter);
			else
				InitFilter_x86(clsidFilter);
		}
	}

	/// <summary>LEAD MPEG-2 Program Demultiplexer.</summary>
	public class FilterLEADMPEG2ProgramDemultiplexer : FilterBase
	{
		public override IEnumerable<string> FileNamesX64
		{
			get { yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "LMMP2PDmxx.dll"); }
		}

		public override IEnumerable<string> FileNamesX86
		{
			get { yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "LMMP2PDmx.dll"); }
		}

		public FilterLEADMPEG2ProgramDemultiplexer() : base(true)
		{
			Guid clsidFilter = new Guid("{CDB33095-1637-4954-AAD7-17D8A65D7EE5}");
			if (Environment.Is64BitProcess)
				InitFilter_x64(clsidFilter);
			else
				InitFilter_x86(clsidFilter);
		}
	}
}
