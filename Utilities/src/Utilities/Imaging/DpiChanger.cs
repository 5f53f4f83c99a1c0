/*
 * Gives a bitmap a new resolution: the pixels are copied unchanged into a new frozen BitmapSource
 * whose DpiX and DpiY are the requested dpi, so the pixel size stays and only the size in device
 * independent units changes (used before saving photos and snapshots).
 */
using System.Windows.Media.Imaging;

namespace Utilities.Imaging
{
  public class DpiChanger
  {
    public BitmapSource GetBitmapSource(BitmapSource bitmapSource, int dpi)
    {
      if (bitmapSource == null)
        return null;

      var width = bitmapSource.PixelWidth;
      var height = bitmapSource.PixelHeight;
      var stride = (width * bitmapSource.Format.BitsPerPixel + 7) / 8;
      var pixels = new byte[stride * height];
      bitmapSource.CopyPixels(pixels, stride, 0);

      var result = BitmapSource.Create(width, height, dpi, dpi, bitmapSource.Format, bitmapSource.Palette, pixels, stride);
      result.Freeze();
      return result;
    }
  }
}
