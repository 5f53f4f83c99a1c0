using System;
using System.Collections.Generic;
using MemoryTools;
using Xunit;

public class UnmanagedBufferPoolTests
{
    [Fact]
    public void ReturnedBufferIsRentedAgain()
    {
        using (var pool = new UnmanagedBufferPool(new DefaultMemoryAllocator()))
        {
            var p = pool.RentBuffer(64);
            Assert.True(pool.ReturnBuffer(p, 64));
            Assert.Equal(p, pool.RentBuffer(64));
        }
    }

    // Counts Free per pointer; the pointers are never dereferenced.
    private class CountingAllocator : IMemoryAllocator
    {
        private int _next;
        public readonly Dictionary<IntPtr, int> Freed = new Dictionary<IntPtr, int>();
        public IntPtr Allocate(int bufferSize) => new IntPtr(++_next * 1024);
        public void Free(IntPtr ptr) => Freed[ptr] = Freed.TryGetValue(ptr, out var n) ? n + 1 : 1;
    }

    // Disposing twice, or returning a buffer after Dispose, frees each buffer only once.
    [Fact]
    public void DisposeFreesEachBufferOnce()
    {
        var allocator = new CountingAllocator();
        var pool = new UnmanagedBufferPool(allocator);
        var available = pool.RentBuffer(64);
        var rented = pool.RentBuffer(64);
        pool.ReturnBuffer(available, 64);

        pool.Dispose();
        pool.ReturnBuffer(rented, 64);
        pool.Dispose();

        Assert.Equal(1, allocator.Freed[available]);
        Assert.Equal(1, allocator.Freed[rented]);
    }
}
