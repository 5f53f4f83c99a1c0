/*
 * Owns one block of unmanaged memory taken from a shared MemoryTools allocator and exposes its
 * pointer and requested size until Dispose returns the block to that allocator.
 * ZeroCopyBufferAlignment only reports 4096; the allocation itself is left entirely to the
 * allocator.
 */
using System;
using MemoryTools;

namespace OpenCLNET
{
    public class ZeroCopyBuffer : IDisposable
    {
        private IntPtr _ptr;
        private int _sizeInBytes;

        public static int ZeroCopyBufferAlignment => 4096;

        public ZeroCopyBuffer(int sizeInBytes)
        {
            _ptr = _allocator.Allocate(sizeInBytes);
            _sizeInBytes = sizeInBytes;
        }

        public IntPtr GetBufferPointer()
        {
            return _ptr;
        }

        public int GetBufferLength()
        {
            return _sizeInBytes;
        }

        public void Dispose()
        {
            _allocator.Free(_ptr);
        }

        /// <summary>
        /// Static field initializer, so one allocator instance is created for the type and shared
        /// by every ZeroCopyBuffer.
        /// </summary>
        private static MemoryTools.AlignedMemoryAllocator _allocator = MemoryTools.AlignedMemoryAllocator.ZeroCopyMemoryAllocator();
    }
}
