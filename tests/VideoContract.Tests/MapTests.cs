/*
 * Checks that FakeMap, laid over a buffer the test allocates and frees, zeroes the whole buffer on
 * Clear and refuses CreateMapping.
 */
using System;
using System.Runtime.InteropServices;
using VideoContract;
using Xunit;

namespace VideoContract.Tests
{
    public class MapTests
    {
        [Fact]
        public void VI16_FakeMapIsClearedAndCreatesNoMapping()
        {
            const int width = 64, height = 48;
            // Four bytes per pixel: stride 64 * 4 = 256, size 256 * 48 = 12288 bytes.
            uint stride = width * 4, size = stride * height;
            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                // the sampled frame memory as 021 shares it; the recorder reads it through the Map
                Map map = new FakeMap(size, stride, buffer);
                var read = new byte[map.BufferSize];
                // Seeded random bytes make sure Clear has something to zero.
                new Random(7).NextBytes(read);
                Marshal.Copy(read, 0, map.BufferPtr, read.Length);

                map.Clear();
                Marshal.Copy(map.BufferPtr, read, 0, read.Length);
                Assert.All(read, b => Assert.Equal(0, b));
                Assert.Throws<NotSupportedException>(() => map.CreateMapping(width, height, 32));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
