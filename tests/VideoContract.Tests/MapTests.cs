using System;
using System.Runtime.InteropServices;
using VideoContract;
using Xunit;

namespace VideoContract.Tests
{
    public class MapTests
    {
        [Fact]
        public void VI16_FakeMapFrameIsWrittenReadBackAndCleared()
        {
            const int width = 64, height = 48;
            uint stride = width * 4, size = stride * height;
            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                // the sampled frame memory as 021 shares it; the recorder reads it through the Map
                Map map = new FakeMap(size, stride, buffer);
                var frame = new byte[size];
                new Random(7).NextBytes(frame);
                Marshal.Copy(frame, 0, map.BufferPtr, (int)map.BufferSize);
                map.ShouldRecord = true;
                map.ImageDiffFactor = 0.25;

                var read = new byte[map.BufferSize];
                Marshal.Copy(map.BufferPtr, read, 0, read.Length);
                Assert.Equal(frame, read);
                Assert.Equal(stride, map.BufferStride);
                Assert.Equal(IntPtr.Zero, map.Section);
                Assert.True(map.ShouldRecord);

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
