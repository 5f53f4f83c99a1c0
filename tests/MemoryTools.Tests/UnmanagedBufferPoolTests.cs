using System;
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
}
