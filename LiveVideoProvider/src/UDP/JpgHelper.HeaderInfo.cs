/*
 * Builds the header record of one camera JPEG from the values ParseRenvenoHeader reads. Width,
 * height and densities are always stored as given. The fields a header version may lack stay
 * nullable, so a version 3 header like the one LiveVideoSender writes fills output size and frame
 * rate but leaves the angles and shifts null.
 */
namespace LiveVideoProvider.UDP
{
  public static partial class JpgHelper
  {
    public partial struct HeaderInfo
    {
      /// <summary>
      /// Fields of SOF0 and APP0 and the camera's COM block, in the order ParseRenvenoHeader passes
      /// them. Values the header version does not carry stay null; the properties over the nullable
      /// backing fields fall back (output size to the JPEG size, the rest to default).
      /// </summary>
      public HeaderInfo(ushort width,
                        ushort height,
                        short xDensity,
                        short yDensity,
                        byte? headerVersion,
                        short rotationInZehntelGrad,
                        ushort? outputWidth,
                        ushort? outputHeight,
                        byte? framesPerSecond,
                        ushort? belichtungsZeitInMikrosekunden,
                        short fokusAbsolut,
                        bool? laserMessungBild,
                        byte[] raw,
                        short? istDrehWinkelZehntelGrad,
                        short? istKippWinkelZehntelGrad,
                        short? bnoDrehWinkelZehntelGrad,
                        short? bnoKippWinkelZehntelGrad,
                        short? kameraShiftYZehntelGrad,
                        short? kameraShiftXZehntelGrad,
                        short? sollDrehWinkelZehntelGrad,
                        short? sollKippWinkelZehntelGrad,
                        bool? fallRohr,
                        short? digitalShiftZehntelPixelY,
                        short? digitalShiftZehntelPixelX)
      {
        Width = width;
        Height = height;
        XDensity = xDensity;
        YDensity = yDensity;
        // Kept nullable so that a header without a version can still be told apart from version 0.
        _headerVersion = headerVersion;
        RotationInZehntelGrad = rotationInZehntelGrad;
        _outputWidth = outputWidth;
        _outputHeight = outputHeight;
        _framesPerSecond = framesPerSecond;
        BelichtungsZeitInMikrosekunden = belichtungsZeitInMikrosekunden;
        FokusAbsolut = fokusAbsolut;
        // Unlike the other optional values, a missing laser flag is flattened to false here, so
        // afterwards an absent flag and an explicit false look the same.
        LaserMessungBild = laserMessungBild ?? false;
        // The array reference is stored, not a copy, so later writes to the caller's array show
        // through Raw.
        Raw = raw;
        // The angle and shift values are stored as passed with no default applied, so a caller
        // must check HasValue before using them.
        IstDrehWinkelZehntelGrad = istDrehWinkelZehntelGrad;
        IstKippWinkelZehntelGrad = istKippWinkelZehntelGrad;
        BnoDrehWinkelZehntelGrad = bnoDrehWinkelZehntelGrad;
        BnoKippWinkelZehntelGrad = bnoKippWinkelZehntelGrad;
        KameraShiftYZehntelGrad = kameraShiftYZehntelGrad;
        KameraShiftXZehntelGrad = kameraShiftXZehntelGrad;
        SollDrehWinkelZehntelGrad = sollDrehWinkelZehntelGrad;
        SollKippWinkelZehntelGrad = sollKippWinkelZehntelGrad;
        _fallRohr = fallRohr;
        _digitalShiftZehntelPixelY = digitalShiftZehntelPixelY;
        _digitalShiftZehntelPixelX = digitalShiftZehntelPixelX;
      }
    }
  }
}
