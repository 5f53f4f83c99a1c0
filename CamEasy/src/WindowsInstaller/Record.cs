/*
 * Exposes a Windows Installer record as a COM interface whose string fields are read or written by
 * field number, and whose field count can be queried.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    [Guid("000C1093-0000-0000-C000-000000000046")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeIdentifier]
    public interface Record
    {
        /// <summary>
        /// IndexerName publishes this C# indexer as the StringData property, and the getter and
        /// setter share dispatch ID 1.
        /// </summary>
        [IndexerName("StringData")]
        [DispId(1)]
        string this[[In] int Field]
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Dispatch ID 0 makes FieldCount the default member of the dual interface.
        /// </summary>
        [DispId(0)]
        int FieldCount
        {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(0)]
            get;
        }
    }
}
