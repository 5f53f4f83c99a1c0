/*
 * Declares a query view: Execute runs its statement, optionally binding a parameter record, and
 * Fetch then returns result rows one Record at a time.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    [Guid("000C109C-0000-0000-C000-000000000046")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeIdentifier]
    public interface View
    {
        /// <summary>
        /// Params defaults to null for statements that take no parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1)]
        void Execute([In][MarshalAs(UnmanagedType.Interface)] Record Params = null);

        /// <summary>
        /// Only valid after Execute has run.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Record Fetch();
    }
}
