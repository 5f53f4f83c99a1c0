/*
 * Wraps memory that already exists, either a camera image buffer or the back buffer of a WPF
 * WriteableBitmap, as a Map, so the sample grabber can write into it without a shared memory
 * section. Both constructors only record size, stride and pointer and never allocate anything, so
 * whoever owns the buffer must keep it alive while the map is in use.
 */
using System;
using System.Windows.Media.Imaging;

namespace VideoContract
{
    /// <summary>
    /// Stellt ein Map für denn SampleGrabberRenderer bereit
    /// mit dem Speicher entweder von einem Kamerabild
    /// oder von einem WritableBitmap (für das DVI-Out)
    /// Die Section bleibt dann leer
    /// </summary>
    public class FakeMap : Map
    {
        private uint _bufferSize;
        private uint _bufferStride;
        private IntPtr _bufferPtr;

        /// <summary>
        /// Always zero, because no mapped section backs this memory; callers must work through
        /// BufferPtr.
        /// </summary>
        public override IntPtr Section { get { return IntPtr.Zero; } }
        public override uint BufferSize { get { return _bufferSize; } }
        public override uint BufferStride { get { return _bufferStride; } }
        public override IntPtr BufferPtr { get { return _bufferPtr; } }

        public FakeMap(uint bufferSize, uint bufferStride, IntPtr bufferPtr)
        {
            _bufferSize = bufferSize;
            _bufferStride = bufferStride;
            _bufferPtr = bufferPtr;
        }

        public FakeMap(WriteableBitmap wb)
        {
            if (wb == null)
                throw new ArgumentNullException("wb");

            // The size is the row stride times the row count. For example, a 768x576 Bgr32 bitmap
            // has a stride of 3072 bytes and gives 1,769,472 bytes.
            _bufferSize = (uint)(wb.BackBufferStride * wb.PixelHeight);
            _bufferStride = (uint)wb.BackBufferStride;
            _bufferPtr = wb.BackBuffer;
        }

        /// <summary>
        /// No mapping can be created on memory that someone else owns, so every call throws; build
        /// the map through a constructor instead.
        /// </summary>
        public override void CreateMapping(int rgbaBufferWidth, int rgbaBufferHeight, int bitsPerPixel)
        {
            throw new NotSupportedException();
        }
    }


}
