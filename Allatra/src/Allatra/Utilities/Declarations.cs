/*
 * Declares enumerations for graph state, transport protocol and stream kind, plus an opaque 8-byte
 * native value for a property page site.
 */
using Allatra.Devices;
using Allatra.DVD;
using Allatra.MediaIndexing;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualC;

namespace Allatra.Utilities
{
	/// <summary>
	/// Перечисление возможных состояний графа
	/// </summary>
	public enum tGraphState
	{
		/// <summary>
		/// The first three take 0, 1 and 2; graphNone (48) equals graphPausedButCannotCueData (16)
		/// plus graphIntermediate (32), though this enum has no Flags attribute.
		/// </summary>
		graphStopped,
		graphPaused,
		graphRunning,
		graphPausedButCannotCueData = 16,
		graphIntermediate = 32,
		graphNone = 48,
		graphError = 64
	}

	/// <summary>
	/// Перечисление вида транспортного протокола.
	/// </summary>
	public enum TransportType
	{
		transport_UDP,
		transport_RTP,
		transport_TCP,
		transport_TCP_rtp,
		transport_UNKNOWN = 2457
	}

	/// <summary>
	/// Перечисление вида потока.
	/// </summary>
	public enum StreamType
	{
		/// <summary>
		/// Unknown is 0, so a default StreamType reads as Unknown.
		/// </summary>
		Unknown,
		SS,
		PS,
		TS,
		MPEG2VS,
		PVAS,
		MPEG2AS,
		AC3S,
		H264S,
		MPEG4VS,
		VC1S,
		H263S,
		MP4S,
		AACS,
		MPEG1VS,
		MPEG1AS,
		DIV3S,
		DIV4S,
		DIV5S,
		VSSHS,
		PCMS,
		DVDSUBS
	}

	[StructLayout(LayoutKind.Sequential, Size=8), DebugInfoInPDB, MiscellaneousBits(64), NativeCppClass]
	internal struct CMyPropertyPageSite
	{
		private long m_Data;
	}
}
