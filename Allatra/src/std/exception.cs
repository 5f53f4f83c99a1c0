/*
 * Declares std.exception as an opaque 24-byte value, the same size as bad_alloc.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size=24), DebugInfoInPDB, MiscellaneousBits(64), NativeCppClass]
	internal struct exception
	{
		private long m_Data;
	}
}
