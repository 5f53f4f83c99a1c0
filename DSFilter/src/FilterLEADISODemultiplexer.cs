/*
 * Wraps a demultiplexer filter whose module is looked for only in the application's
 * DirectShowFilter folder. When that file is missing, the installed class id is the only fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DSFilter
{
	public class FilterLEADISODemultiplexer : FilterBase
	{
		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				// The x64 module name differs from the x86 one by its trailing letter.
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "LMISODmxx.dll");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "LMISODmx.dll");
			}
		}

		public FilterLEADISODemultiplexer() : base(true)
		{
			Guid clsidFilter = new Guid("{E2B7DB7F-38C5-11D5-91F6-00104BDB8FF9}");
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
