/*
 * Binds the C runtime's aligned allocation functions through P/Invoke with the cdecl calling
 * convention.
 */
using System;

using System.Runtime.InteropServices;

namespace MemoryTools
{
    public static class Unmanaged
    {
        [DllImport("msvcrt.dll",
        CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr _aligned_malloc(UIntPtr size, UIntPtr alignment);

        /// <summary>
        /// Only pointers returned by _aligned_malloc may be passed here, never those from other
        /// allocators.
        /// </summary>
        [DllImport("msvcrt.dll",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr _aligned_free(IntPtr memblock);
    }
}
