// Stand-in for the Allatra (Elecard x64) C++/CLI filter loader, whose native part is proprietary and not
// in the repo. Only the members 006 DSFilter uses through FilterWrapper_x64. A filter is created from
// its CLSID (registered class) or from a filter file without registration; here both go to the
// stand-in DirectShow host (stubs/DirectShowLib), whose filter files are managed assemblies.
using System;
using DirectShowLib.StandIn;

namespace Allatra.Utilities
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
