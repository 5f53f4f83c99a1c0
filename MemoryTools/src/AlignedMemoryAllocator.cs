using System;

namespace MemoryTools
{
    public class AlignedMemoryAllocator : IMemoryAllocator
    {
        private readonly UIntPtr _alignment;
        private readonly int _bufferSizeMultipleOf;

        public AlignedMemoryAllocator(UIntPtr alignment, int bufferSizeMultipleOf)
        {
            _alignment = alignment;
            _bufferSizeMultipleOf = bufferSizeMultipleOf;
        }
        
        // force buffer to be allocated to a multiple of x e.g 32 bits or 64 bits (4 or 8 bytes)
        private int GetBufferLength(int bufferLength)
        {
            var newLength = bufferLength;
            var remainder = bufferLength % _bufferSizeMultipleOf;
            if (remainder != 0)
            {
                newLength += _bufferSizeMultipleOf - remainder;
            }
            return newLength;
        }
        
        public IntPtr Allocate(int bufferSize)
        {
            if (bufferSize < 1)
            {
                throw new InvalidOperationException("bufferSize must be greater than zero");
            }

            if (_bufferSizeMultipleOf > 0)
            {
                bufferSize = GetBufferLength(bufferSize);
            }
            return Unmanaged._aligned_malloc(new UIntPtr((uint)bufferSize), _alignment);
        }

        public void Free(IntPtr ptr)
        {
            if(ptr == IntPtr.Zero)
            {
                throw new InvalidOperationException("cannot free NullPointer");
            }

            Unmanaged._aligned_free(ptr);
        }
        
        /// <summary>
        /// this should be use when we send data directly to the kernel
        /// if we do not align the buffers buffer the size of the buffer is likely to be
        /// misaligned between multiple 512-byte sectors.
        /// This will require the use of multiple buffer copies from the kernel.
        /// this has an impact on performance especially with Direct I/O
        ///
        /// Therefore using aligned buffers is strongly recommended 
        /// </summary>
        /// <returns></returns>
        public static AlignedMemoryAllocator ZeroCopyMemoryAllocator()
        {
            return new AlignedMemoryAllocator(new UIntPtr(4096u), 64);
        }
    }
}
