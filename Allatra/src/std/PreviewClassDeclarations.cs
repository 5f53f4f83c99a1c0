/*
 * Declares four opaque native values in the std namespace, each one long wide in its field:
 * bad_alloc at 24 bytes, StdBuffer at 32, StdStream and StdMutex at 8.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass, DebugInfoInPDB, MiscellaneousBits(64)]
	internal struct bad_alloc
	{
		private long m_Data;
	}

	[StructLayout(LayoutKind.Sequential, Size=32), DebugInfoInPDB, MiscellaneousBits(64), NativeCppClass]
	internal struct StdBuffer
	{
		private long m_Data;
	}

	[StructLayout(LayoutKind.Sequential, Size=8), MiscellaneousBits(64), DebugInfoInPDB, NativeCppClass]
	internal struct StdStream
	{
		private long m_Data;
	}

	[StructLayout(LayoutKind.Sequential, Size=8), MiscellaneousBits(64), NativeCppClass, DebugInfoInPDB]
	internal struct StdMutex
	{
		private long m_Data;
	}
}
