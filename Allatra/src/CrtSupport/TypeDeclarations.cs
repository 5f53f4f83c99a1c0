/*
 * Declares fixed-size opaque value types that match native structures by byte size alone: each
 * sets its total length through StructLayout Size and carries one private field, so no member
 * exposes their contents and code works with them by copying or by pointer. The field's type sets
 * alignment, 2 for short, 4 for int, 8 for long, and every Size here is a whole multiple of that
 * width. Three DVD attribute structs are public; the rest are internal and in the global
 * namespace.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size=36), MiscellaneousBits(65), DebugInfoInPDB, NativeCppClass, UnsafeValueType]
internal struct _s__CatchableType
{
	private int m_Data;
}

[StructLayout(LayoutKind.Sequential, Size=36), NativeCppClass, DebugInfoInPDB, UnsafeValueType, MiscellaneousBits(65)]
internal struct _s__RTTIBaseClassDescriptor2
{
	private int m_Data;
}

[StructLayout(LayoutKind.Sequential, Size=20), MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB]
internal struct _s__RTTIClassHierarchyDescriptor
{
	private int m_Data;
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=36), DebugInfoInPDB, MiscellaneousBits(65)]
internal struct _s__RTTICompleteObjectLocator2
{
	private int m_Data;
}

[DebugInfoInPDB, MiscellaneousBits(65), StructLayout(LayoutKind.Sequential, Size=28), NativeCppClass]
internal struct _s__ThrowInfo
{
	private int m_Data;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass, DebugInfoInPDB, MiscellaneousBits(65)]
internal struct NativeHandle
{
	private long m_Data;
}

/// <summary>
/// The short field gives 2-byte alignment, which the 14-byte size (7 × 2) fits; 14 is divisible by
/// neither 4 nor 8, so an int or long field would not match it.
/// </summary>
[MiscellaneousBits(65), DebugInfoInPDB, NativeCppClass, UnsafeValueType, StructLayout(LayoutKind.Sequential, Size=14)]
internal struct tagBITMAPFILEHEADER
{
	private short m_Data;
}

[UnsafeValueType, DebugInfoInPDB, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=40), MiscellaneousBits(65)]
internal struct tagBITMAPINFOHEADER
{
	private int m_Data;
}

[DebugInfoInPDB, NativeCppClass, MiscellaneousBits(65), StructLayout(LayoutKind.Sequential, Size=16)]
internal struct tagCAUUID
{
	private long m_Data;
}

namespace CrtSupport
{
	/// <summary>
	/// The one type here inside the CrtSupport namespace, so other code names it
	/// CrtSupport.LanguageSupport.
	/// </summary>
	[DebugInfoInPDB, MiscellaneousBits(64), StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
	internal struct LanguageSupport
	{
		private long m_Data;
	}
}

[MiscellaneousBits(65), NativeCppClass, UnsafeValueType, StructLayout(LayoutKind.Sequential, Size=40), DebugInfoInPDB]
public struct tagDVD_AudioAttributes
{
	private int m_Data;
}

[NativeCppClass, MiscellaneousBits(65), DebugInfoInPDB, UnsafeValueType, StructLayout(LayoutKind.Sequential, Size=72)]
internal struct tagDVD_DECODER_CAPS
{
	private long m_Data;
}

[DebugInfoInPDB, UnsafeValueType, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=32), MiscellaneousBits(65)]
internal struct tagDVD_KaraokeAttributes
{
	private int m_Data;
}

/// <summary>
/// 148 is 37 × 4 but not a multiple of 8, so the int field matches it where a long would not.
/// </summary>
[UnsafeValueType, DebugInfoInPDB, MiscellaneousBits(65), NativeCppClass, StructLayout(LayoutKind.Sequential, Size=148)]
internal struct tagDVD_MenuAttributes
{
	private int m_Data;
}

[NativeCppClass, DebugInfoInPDB, UnsafeValueType, MiscellaneousBits(65), StructLayout(LayoutKind.Sequential, Size=288)]
internal struct tagDVD_MultichannelAudioAttributes
{
	private long m_Data;
}

[NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=16), MiscellaneousBits(65), UnsafeValueType]
internal struct tagDVD_PLAYBACK_LOCATION2
{
	private int m_Data;
}

[NativeCppClass, DebugInfoInPDB, UnsafeValueType, StructLayout(LayoutKind.Sequential, Size=16), MiscellaneousBits(65)]
public struct tagDVD_SubpictureAttributes
{
	private int m_Data;
}

/// <summary>
/// At 3208 bytes (401 × 8) this is the largest value here; passing it by value copies all of it, so
/// a pointer or ref avoids that copy.
/// </summary>
[NativeCppClass, UnsafeValueType, MiscellaneousBits(65), DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=3208)]
internal struct tagDVD_TitleMainAttributes
{
	private long m_Data;
}

/// <summary>
/// Public like the audio and subpicture attributes; 52 bytes is 13 × 4, matching the int field.
/// </summary>
[NativeCppClass, MiscellaneousBits(65), UnsafeValueType, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=52)]
public struct tagDVD_VideoAttributes
{
	private int m_Data;
}

[MiscellaneousBits(65), DebugInfoInPDB, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=48)]
internal struct tagMSG
{
	private long m_Data;
}

[MiscellaneousBits(65), DebugInfoInPDB, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=8)]
internal struct tagPOINT
{
	private int m_Data;
}

[StructLayout(LayoutKind.Sequential, Size=48), MiscellaneousBits(65), NativeCppClass, DebugInfoInPDB]
internal struct tagPROPPAGEINFO
{
	private long m_Data;
}

[UnsafeValueType, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=16), MiscellaneousBits(65), DebugInfoInPDB]
internal struct tagRECT
{
	private int m_Data;
}

[UnsafeValueType, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass, MiscellaneousBits(65)]
internal struct tagTIMECODE_SAMPLE
{
	private long m_Data;
}

[NativeCppClass, DebugInfoInPDB, MiscellaneousBits(65), StructLayout(LayoutKind.Sequential, Size=24)]
internal struct tagVARIANT
{
	private long m_Data;
}

[UnsafeValueType, DebugInfoInPDB, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=112), MiscellaneousBits(65)]
internal struct tagVIDEOINFOHEADER2
{
	private long m_Data;
}
