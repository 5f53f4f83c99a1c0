/*
 * Contract for allocators that hand out unmanaged buffers as raw pointers, each released through
 * Free.
 */
using System;

namespace MemoryTools
{
    public interface IMemoryAllocator
    {
        IntPtr Allocate(int bufferSize);
        void Free(IntPtr ptr);
    }
    
}
