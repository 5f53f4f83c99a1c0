/*
 * Allocates and frees unmanaged memory through Marshal.AllocHGlobal and Marshal.FreeHGlobal,
 * throwing InvalidOperationException for sizes below one or a zero pointer instead of passing them
 * on.
 */
using System;

using System.Runtime.InteropServices;

namespace MemoryTools
{
    public class DefaultMemoryAllocator : IMemoryAllocator
    {
        public IntPtr Allocate(int bufferSize)
        {
            if( bufferSize < 1)
            {
                throw new InvalidOperationException("bufferSize must be greater than zero");
            }
            // The block is not zeroed, and must be released with Free.
            return  Marshal.AllocHGlobal(bufferSize);
        }

        public void Free(IntPtr ptr)
        {
            if(ptr == IntPtr.Zero)
            {
                throw new InvalidOperationException("cannot free NullPointer");
            }

            Marshal.FreeHGlobal(ptr);
        }
    }
}
