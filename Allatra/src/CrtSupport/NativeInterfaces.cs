/*
 * Declares five native COM interface types as opaque 8-byte structs. Managed code can take their
 * addresses and pass them on without ever seeing the native members. None of them has managed
 * methods.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

// Native COM interfaces held by pointer (opaque, as the other native types of this assembly).

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass, DebugInfoInPDB, MiscellaneousBits(65)]
internal struct IPropertyPage
{
	/// <summary>
	/// This single 64-bit field only fills the declared 8-byte size and is never read here.
	/// </summary>
	private long m_Data;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass, DebugInfoInPDB, MiscellaneousBits(65)]
internal struct IPropertyPageSite
{
	private long m_Data;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass, DebugInfoInPDB, MiscellaneousBits(65)]
internal struct ICreateDevEnum
{
	private long m_Data;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass, DebugInfoInPDB, MiscellaneousBits(65)]
internal struct IIndexConfig
{
	private long m_Data;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass, DebugInfoInPDB, MiscellaneousBits(65)]
internal struct IIndexEntry
{
	private long m_Data;
}
