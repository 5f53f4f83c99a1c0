/*
 * Declares only the Windows Installer automation call that opens a database, so the program can
 * drive the existing COM object through it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    [Guid("000C1090-0000-0000-C000-000000000046")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeIdentifier]
    public interface Installer
    {
        /// <summary>
        /// OpenMode is marshalled as a VARIANT, the form the dispatch method expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Database OpenDatabase([In][MarshalAs(UnmanagedType.BStr)] string DatabasePath, [In][MarshalAs(UnmanagedType.Struct)] object OpenMode);
    }
}
