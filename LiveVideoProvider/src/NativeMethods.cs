using System;
using System.Runtime.InteropServices;

namespace LiveVideoProvider
{
    internal static class NativeMethods
    {
        // Mono maps kernel32's CopyMemory to its own implementation on other systems.
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        internal static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);
    }
}
