// Stand-in for the bitmap part of WPF's PresentationCore (run time under Mono only): the pixel
// format and writeable-bitmap types with the members LiveVideoProviderManager's constructor uses
// (size and row stride of the back buffer), so 007's Global.State can be set up in tests.
// The pixel size sits on BitmapSource, the base class the callers' references name.
namespace System.Windows.Media
{
    public struct PixelFormat
    {
        internal PixelFormat(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get; }
    }

    public static class PixelFormats
    {
        public static PixelFormat Bgra32 => new PixelFormat(32);
        public static PixelFormat Bgr32 => new PixelFormat(32);
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapPalette
    {
    }

    public abstract class BitmapSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            BackBufferStride = (pixelWidth * pixelFormat.BitsPerPixel + 7) / 8;
        }

        public int BackBufferStride { get; }
    }
}

namespace System.Windows.Interop
{
    public sealed class InteropBitmap
    {
    }
}
