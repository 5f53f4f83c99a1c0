/*
 * Declares an imported COM interface for interop that is dispatch-only, since InterfaceType 2
 * means IDispatch, and is matched by its GUID through TypeIdentifier. OpenView, dispatch id 3,
 * passes an SQL string as a BSTR and returns a View interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    [Guid("000C109D-0000-0000-C000-000000000046"), InterfaceType(2), TypeIdentifier]
    [ComImport]
    public interface Database
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
        View OpenView([In, MarshalAs(UnmanagedType.BStr)] string Sql);
    }
}
