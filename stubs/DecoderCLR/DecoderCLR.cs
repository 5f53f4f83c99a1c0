// Stand-in for the mixed-mode (C++/CLI) decoder assembly DecoderCLR (DecoderCLR.Win32.dll / DecoderCLR.x64.dll),
// which is not in the repository. Only the members DecoderNET.Decoder calls. It decodes JPEG (FourCC 'JPEG')
// with System.Drawing and hands the picture on as NV12 (full-range YCbCr as in JFIF), synchronously, through
// OnProcessedEvent. The hardware/system memory choice of Init has no meaning here.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace DecoderCLR
{
    public unsafe delegate void OnProcessedEventHandler(byte* buffer, uint bufferLength, ushort width, ushort height);

    public unsafe class DecoderCLR : IDisposable
    {
        private const uint FourCcJpeg = 'J' + ('P' << 8) + ('E' << 16) + ((uint)'G' << 24);

        private bool _initialized;
        private byte[] _nv12;

        public event OnProcessedEventHandler OnProcessedEvent;

        /// <summary>Sets the stream type and decodes the first buffer.</summary>
        public void Init(uint videoType, bool useSystemMemory, byte* buffer, uint bufferLength)
        {
            if (videoType != FourCcJpeg)
            {
                throw new NotSupportedException("Only JPEG is supported (video type " + videoType + ")");
            }

            _initialized = true;
            ProcessBuffer(buffer, bufferLength);
        }

        /// <summary>Decodes one compressed frame and raises OnProcessedEvent with the NV12 picture.</summary>
        public void ProcessBuffer(byte* buffer, uint bufferLength)
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("Init must be called first");
            }

            var jpg = new byte[bufferLength];
            Marshal.Copy(new IntPtr(buffer), jpg, 0, (int)bufferLength);

            using (var ms = new MemoryStream(jpg))
            using (var image = Image.FromStream(ms))
            using (var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.DrawImageUnscaled(image, 0, 0);
                }

                int width = bitmap.Width;
                int height = bitmap.Height;
                int size = width * height + ((width + 1) / 2) * 2 * ((height + 1) / 2);
                if (_nv12 == null || _nv12.Length != size)
                {
                    _nv12 = new byte[size];
                }

                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    ToNv12((byte*)data.Scan0, data.Stride, width, height, _nv12);
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }

                fixed (byte* p = _nv12)
                {
                    OnProcessedEvent?.Invoke(p, (uint)size, (ushort)width, (ushort)height);
                }
            }
        }

        private static void ToNv12(byte* bgr, int stride, int width, int height, byte[] nv12)
        {
            int chromaWidth = (width + 1) / 2;
            int uvOffset = width * height;

            for (int y = 0; y < height; y++)
            {
                byte* row = bgr + y * stride;
                for (int x = 0; x < width; x++)
                {
                    int b = row[x * 3], g = row[x * 3 + 1], r = row[x * 3 + 2];
                    nv12[y * width + x] = Clamp(0.299 * r + 0.587 * g + 0.114 * b);
                }
            }

            for (int cy = 0; cy < (height + 1) / 2; cy++)
            {
                for (int cx = 0; cx < chromaWidth; cx++)
                {
                    double u = 0, v = 0;
                    int n = 0;
                    for (int dy = 0; dy < 2; dy++)
                    {
                        int y = cy * 2 + dy;
                        if (y >= height) continue;
                        for (int dx = 0; dx < 2; dx++)
                        {
                            int x = cx * 2 + dx;
                            if (x >= width) continue;
                            byte* px = bgr + y * stride + x * 3;
                            int b = px[0], g = px[1], r = px[2];
                            u += -0.168736 * r - 0.331264 * g + 0.5 * b + 128;
                            v += 0.5 * r - 0.418688 * g - 0.081312 * b + 128;
                            n++;
                        }
                    }
                    nv12[uvOffset + cy * chromaWidth * 2 + cx * 2] = Clamp(u / n);
                    nv12[uvOffset + cy * chromaWidth * 2 + cx * 2 + 1] = Clamp(v / n);
                }
            }
        }

        private static byte Clamp(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, (int)Math.Round(value)));
        }

        public int Increment(int i)
        {
            return i + 1;
        }

        public void Dispose()
        {
            _initialized = false;
            _nv12 = null;
        }
    }
}
