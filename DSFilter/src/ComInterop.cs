/*
 * Declares COM classes for a video renderer filter and two audio network filters, plus their
 * configuration interfaces, so .NET can create them by GUID and call them.
 */
using System;
using System.Runtime.InteropServices;

namespace DSFilter
{
	// COM-Klassen und -Interfaces der Audio-Netzwerk-Filter und des Blackmagic-Renderers.
	// CLSIDs/IIDs stehen nicht im Repository (Platzhalter).

	[ComImport, Guid("035DE36F-8B06-4F25-BB47-8EDA07B8957F")]
	public class BlackmagicWDMRenderer
	{
	}

	[ComImport, Guid("5804696B-2509-41B6-BCEB-8EB801C6D285")]
	public class AudioNetworkSource
	{
	}

	[ComImport, Guid("BA955AE4-0D7D-48EA-8205-CE0EE73BE2FC")]
	public class AudioNetworkRenderer
	{
	}

	[ComImport, Guid("D8A20BA8-46ED-4E3A-B297-94672C2DB9F3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IINetworkSource
	{
		/// <summary>
		/// PreserveSig returns the HRESULT as the int result instead of turning a failure into an
		/// exception; the address is passed as four separate parts followed by the port.
		/// </summary>
		[PreserveSig]
		int set_LocalNetworkAdress([In] int ip1, [In] int ip2, [In] int ip3, [In] int ip4, [In] int port);
	}

	[ComImport, Guid("85249A8A-DF78-49A2-95B2-1DFD448BFDBF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IINetworkRenderer
	{
		/// <summary>
		/// Takes the source and destination addresses as four parts each, followed by a single
		/// port.
		/// </summary>
		[PreserveSig]
		int set_LocalNetworkAdress([In] int sourceIp1, [In] int sourceIp2, [In] int sourceIp3, [In] int sourceIp4,
			[In] int destIp1, [In] int destIp2, [In] int destIp3, [In] int destIp4, [In] int port);
	}
}
