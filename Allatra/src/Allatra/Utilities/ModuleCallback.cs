/*
 * Declares an opaque 88-byte native value with a nested 40-byte one; neither exposes members, so
 * managed code can copy or point to them but not read fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace Allatra.Utilities
{
	[StructLayout(LayoutKind.Sequential, Size=88), DebugInfoInPDB, MiscellaneousBits(64), NativeCppClass]
	internal struct ModuleCallback
	{
		private long m_Data;

		[StructLayout(LayoutKind.Sequential, Size=40), MiscellaneousBits(65), DebugInfoInPDB, UnsafeValueType, CLSCompliant(false), NativeCppClass]
		public struct ChangedParameters
		{
			private long m_Data;
		}
	}
}
