// Stand-in for the Elecard (x86) C++/CLI filter loader Elecard.Utilities.Filter, which is proprietary and
// not served. Only the members 006 DSFilter uses through FilterWrapper (32-bit processes). A filter is created from
// its CLSID (registered class) or from a filter file without registration; here both go to the
// stand-in DirectShow host (stubs/DirectShowLib), whose filter files are managed assemblies.
using System;
using DirectShowLib.StandIn;

namespace Elecard.Utilities
{
	public class Filter : FilterLoader
	{
		private Filter(object filter)
			: base(filter)
		{
		}

		/// <summary>Creates the registered filter class.</summary>
		public Filter(ref Guid clsid)
			: base(ref clsid)
		{
		}

		/// <summary>Creates the filter class from a filter file, without registration.</summary>
		public static Filter LoadFromFile(string fileName, ref Guid clsid)
		{
			return new Filter(CreateFromFile(fileName, clsid));
		}
	}
}
