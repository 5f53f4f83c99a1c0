/*
 * Reads metadata out of JPEG bytes. GetSize finds the first SOF0 marker and returns height and
 * width. The two ParseRenvenoHeader overloads walk the marker segments of an unmanaged buffer or a
 * managed array, collect SOF0 size, APP0 density and a versioned COM block, and build a HeaderInfo
 * from them. GetIsValid checks start and end markers plus the Huffman, quantization and
 * start-of-scan segments. Both parsers scan the same way: find 0xFF, read the marker and its
 * big-endian length, check that the bytes the decoder needs fit, decode them, then jump to the
 * next segment. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utilities;

namespace LiveVideoProvider.UDP
{
  public static partial class JpgHelper
  {
#region Get size from jpg image

    /// <summary>
    /// Scans for the first 0xFF 0xC0 pair. Two length bytes and one precision byte follow it, so
    /// height starts five bytes on and width two bytes after that, both big-endian. Example: FF C0
    /// 00 11 08 01 E0 02 80 gives height 0x01E0 = 480 and width 0x0280 = 640.
    /// </summary>
    public static void GetSize(byte[] bytes, out int width, out int height)
    {
      // Both outputs start at 0, so a buffer without the pattern reports 0 by 0.
      width = 0;
      height = 0;
      // The loop stops one byte early so bytes[i + 1] stays in range; the reads after a match have
      // no such check, and a match within the last eight bytes throws IndexOutOfRangeException.
      for (int i = 0; i < bytes.Length - 1; i++)
      {
        if (bytes[i] == 0xFF && bytes[i + 1] == 0xC0)
        {     //find this 0xFFC0 byte pattern
          int start = i + 5; //plus 5 bytes, bingo! that's heigth and width.
          int widthStart = start + 2;
          // Putting the low byte first lets BitConverter, which reads in machine order, return the
          // big-endian value on a little-endian machine.
          byte[] heightBytes = {bytes[start + 1], bytes[start]};
          byte[] widthBytes = {bytes[widthStart + 1], bytes[widthStart]};
          height = BitConverter.ToUInt16(heightBytes, 0);
          width = BitConverter.ToUInt16(widthBytes, 0); //convert to integer
          break; //job done, end the loop.
        }
      }
    }

#endregion

#region Parse

    public partial struct HeaderInfo
    {
      /// <summary>
      /// Width, Height, XDensity and YDensity come from the SOF0 and APP0 segments; both parsers
      /// build a HeaderInfo only when all four were found.
      /// </summary>
      public int Width { get; }
      public int Height { get; }
      public short XDensity { get; }
      public short YDensity { get; }

      /// <summary>
      /// Values from the COM block are kept in nullable fields and exposed through properties that
      /// substitute a default when the block was missing or its version did not carry them;
      /// ToFormattedString shows both the stored value and the fallback.
      /// </summary>
      public byte HeaderVersion => _headerVersion ?? default;

      /// <summary>
      /// With no output size from a comment block, the frame Width is used instead, cast to ushort.
      /// </summary>
      public ushort OutputWidth => _outputWidth ?? (ushort) Width;

      public ushort OutputHeight => _outputHeight ?? (ushort) Height;

      public byte FramesPerSecond => _framesPerSecond ?? default;

      public bool FallRohr => _fallRohr ?? default;

      /// <summary>
      /// The parsers pass rotation with GetValueOrDefault, so it is 0 when no comment block of
      /// version 1 to 3 was decoded.
      /// </summary>
      public short RotationInZehntelGrad { get; }

      /// <summary>
      /// Left nullable: the parsers pass null when no comment block of version 1 to 3 was decoded.
      /// </summary>
      public ushort? BelichtungsZeitInMikrosekunden { get; }
      /// <summary>
      /// The parsers pass 0 unless a comment block met the conditions they check on revByte, the
      /// MajPos bytes and digShftX.
      /// </summary>
      public short FokusAbsolut { get; }

      /// <summary>
      /// The parsers pass raw data only from the array overload with copyRawHeader set; the pointer
      /// overload always passes null.
      /// </summary>
      public byte[] Raw { get; }

      public short DigitalShiftZehntelPixelX => _digitalShiftZehntelPixelX ?? default;
      public short DigitalShiftZehntelPixelY => _digitalShiftZehntelPixelY ?? default;

      /// <summary>
      /// The Ist, Soll, KameraShift and Bno values are read only from version 2 and 3 blocks;
      /// ToFormattedString divides them by 10 for display.
      /// </summary>
      public short? IstKippWinkelZehntelGrad { get; }
      public short? IstDrehWinkelZehntelGrad { get; }
      public short? SollKippWinkelZehntelGrad { get; }
      public short? SollDrehWinkelZehntelGrad { get; }

      public short? KameraShiftXZehntelGrad { get; }
      public short? KameraShiftYZehntelGrad { get; }

      /// <summary>
      /// The parsers take this from the top bit of revByte in versions 1 and 2, and from bit 1 of
      /// the flag byte in version 3.
      /// </summary>
      public bool LaserMessungBild { get; }

      public short? BnoKippWinkelZehntelGrad { get; }
      public short? BnoDrehWinkelZehntelGrad { get; }

      /* @format:off */
      private const string RAW_HEADING = "00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F" +
                                         "\r\n" +
                                         "-----------------------------------------------";
      /* @format:on */

      private readonly byte? _headerVersion;
      /// <summary>
      /// Null means the value was absent from the parsed data; the matching public property then
      /// applies its fallback.
      /// </summary>
      private readonly ushort? _outputWidth;
      private readonly ushort? _outputHeight;
      private readonly byte? _framesPerSecond;
      private readonly bool? _fallRohr;
      private readonly short? _digitalShiftZehntelPixelX;
      private readonly short? _digitalShiftZehntelPixelY;

      /// <summary>
      /// Prints the stored value, or "null" followed by what the property would return; a missing
      /// _outputWidth with Width 640 prints "null (Fallback: 640)".
      /// </summary>
      private string Print<T>(T? field, T prop) where T : struct => field?.ToString() ?? $"null (Fallback: {prop})";

      /// <summary>
      /// Builds a multi-line report: the image fields, the decoded comment fields, then a hex dump
      /// of Raw when it has bytes.
      /// </summary>
      public string ToFormattedString()
      {
        var sb = new StringBuilder();

        sb.AppendLine("Jpg-Fields:");
        sb.AppendLine("-----------------------------------------------");
        sb.AppendLine($"Width: {Width}");
        sb.AppendLine($"Height: {Height}");
        sb.AppendLine($"XDensity: {XDensity}");
        sb.AppendLine($"YDensity: {YDensity}");

        sb.AppendLine();
        sb.AppendLine("Jpg-Comment:");
        sb.AppendLine("-----------------------------------------------");
        sb.AppendLine("HeaderVersion: " + Print(_headerVersion, HeaderVersion));
        sb.AppendLine($"RotationInZehntelGrad: {RotationInZehntelGrad}");
        sb.AppendLine("OutputWidth: " + Print(_outputWidth, OutputWidth));
        sb.AppendLine("OutputHeight: " + Print(_outputHeight, OutputHeight));
        sb.AppendLine("FramesPerSecond: " + Print(_framesPerSecond, FramesPerSecond));
        sb.AppendLine($"BelichtungsZeitInMikrosekunden: {BelichtungsZeitInMikrosekunden}");
        sb.AppendLine($"FokusAbsolut: {FokusAbsolut}");
        sb.AppendLine("FallRohr: " + Print(_fallRohr, FallRohr));

        sb.AppendLine("DigitalShiftZehntelPixelX: " + Print(_digitalShiftZehntelPixelX, DigitalShiftZehntelPixelX));
        sb.AppendLine("DigitalShiftZehntelPixelY: " + Print(_digitalShiftZehntelPixelY, DigitalShiftZehntelPixelY));

        // A nullable short divided by 10.0 becomes a nullable double, so 125 prints "12.5" and a
        // missing value prints nothing after the label.
        sb.AppendLine($"IstKippWinkelGrad: {IstKippWinkelZehntelGrad / 10.0:F1}");
        sb.AppendLine($"IstDrehWinkelGrad: {IstDrehWinkelZehntelGrad / 10.0:F1}");
        sb.AppendLine($"SollKippWinkelGrad: {SollKippWinkelZehntelGrad / 10.0:F1}");
        sb.AppendLine($"SollDrehWinkelGrad: {SollDrehWinkelZehntelGrad / 10.0:F1}");

        sb.AppendLine($"BnoKippWinkelGrad: {BnoKippWinkelZehntelGrad / 10.0:F1}");
        sb.AppendLine($"BnoDrehWinkelGrad: {BnoDrehWinkelZehntelGrad / 10.0:F1}");

        sb.AppendLine($"KameraShiftXGrad: {KameraShiftXZehntelGrad / 10.0:F1}");
        sb.AppendLine($"KameraShiftYGrad: {KameraShiftYZehntelGrad / 10.0:F1}");

        sb.AppendLine($"LaserMessungBild: {LaserMessungBild}");

        // The dump is skipped for a null or empty Raw, because Aggregate throws on an empty
        // sequence.
        if (Raw != null && Raw.Length > 0)
        {
          sb.AppendLine();
          sb.AppendLine("Jpg-Comment Raw:");
          sb.AppendLine("-----------------------------------------------");
          sb.AppendLine(RAW_HEADING);
          // Each byte becomes two hex digits, grouped 16 per line and joined by spaces so the
          // columns line up under RAW_HEADING; 20 bytes give one full line and one line of four.
          sb.AppendLine(Raw
                        .Select(b1 => b1.ToString("X2"))
                        .Chunk(16)
                        .Select(l => l.Aggregate((s1, s2) => $"{s1} {s2}"))
                        .Aggregate((l1, l2) => l1 + Environment.NewLine + l2)
          );
        }
        return sb.ToString();
      }
    }

    /// <summary>
    /// Walks segments in unmanaged memory of bufferLength bytes, in the same way as the array
    /// overload, but never copies the raw comment. Returns null unless both SOF0 and APP0 values
    /// were found.
    /// </summary>
    public static unsafe HeaderInfo? ParseRenvenoHeader(IntPtr buffer, int bufferLength)
    {
      // Dereferences two bytes in machine order with no bounds check; it is called only after Fits
      // has cleared the whole comment block.
      short ReadInt16(byte* ptr, int offset) => *(short*) (ptr + offset);

      // Tells whether count bytes starting at offset lie inside the buffer; writing it as offset
      // <= length - count keeps the sum from overflowing.
      bool Fits(int offset, int count) => offset >= 0 && count >= 0 && offset <= bufferLength - count;

      // Gives the number of bytes the decoder below reads after the length field. That is 5 for
      // SOF0 (precision, height, width) and 12 for APP0 (8 skipped plus two densities). For COM it
      // is 14, 30 or 38 by version, or 1 when only the version byte is read, and 0 for other
      // markers.
      int FieldLength(byte* ptr, byte blockMarker, int offset)
      {
        switch (blockMarker)
        {
          case 0xC0: return 5;
          case 0xE0: return 12;
          case 0xFE:
            // If even the version byte lies outside the buffer, asking for 1 makes the caller's
            // Fits fail, which ends the walk.
            if (!Fits(offset, 1)) return 1;
            switch (ptr[offset])
            {
              case 1: return 14;
              case 2: return 30;
              case 3: return 38;
              default: return 1;
            }
          default: return 0;
        }
      }

      // Every value starts null so the end can tell which segments were seen; fokusAbsolut is a
      // plain short and stays 0 unless set.
      HeaderInfo? result = null;

      ushort? width = null;
      ushort? height = null;
      short? xDensity = null;
      short? yDensity = null;
      byte? headerVersion = null;
      short? rotationInZehntelGrad = null;
      bool? laserMessungBild = null;
      short? bnoKippWinkelZehntelGrad = null;
      short? bnoDrehWinkelZehntelGrad = null;

      ushort? outputWidth = null;
      ushort? outputHeight = null;
      byte? fps = null;
      ushort? belichtungszeitInMikrosekunden = null;
      short fokusAbsolut = 0;

      byte[] raw = null;

      short? digitalShiftZehntelPixelX = null;
      short? digitalShiftZehntelPixelY = null;

      short? istDrehWinkelZehntelGrad = null;
      short? istKippWinkelZehntelGrad = null;
      short? sollDrehWinkelZehntelGrad = null;
      short? sollKippWinkelZehntelGrad = null;

      short? kameraShiftX = null;
      short? kameraShiftY = null;

      bool? fallRohr = null;

      var p = (byte*) buffer;
      // Inside unchecked, a narrowing cast such as (short) of 0xFFF6 wraps to -10 even if the
      // project turns on overflow checking.
      unchecked
      {
        var i = 0;
        while (i < bufferLength)
        {
          // Bytes other than 0xFF are stepped over one at a time until a marker prefix turns up.
          if (p[i++] == 0xFF)
          {
            if (!Fits(i, 1)) break;
            var marker = p[i++];
            // These markers have no length field, so the scan continues right after them.
            if (marker == 0x00 || marker == 0xD8 || marker == 0xD9) { continue;} // empty, SOI (Start of image), EOI (End of image)
            if (!Fits(i, 2)) break;
            // position marks the length field; since the length counts its own two bytes, position
            // + blockLength is where the next segment begins.
            var position = i;
            var blockLength = p[i++] << 8 | p[i++];
            // The whole decode for this marker must fit; otherwise the walk ends and only the
            // values found so far count.
            if (!Fits(i, FieldLength(p, marker, i))) break;
            /* @format:off */
            switch (marker)
            {
              case 0xC0: //SOF0 Informationen ueber Aufloesung und Farben
                // The precision byte is skipped, so height and width are read as big-endian pairs
                // right after it.
                i++; // Bilddatenpräzision
                height = (ushort)(p[i++] << 8 | p[i++]);
                width = (ushort)(p[i++] << 8 | p[i++]);
                break;
              case 0xE0: //APP0 Baseline Jpg Daten inkl. Dichteinformation
                i += 8; // Nullterminierte ASCII-Zeichenkette "JFIF" und weitere Markierungen
                xDensity = (short)(p[i++] << 8 | p[i++]);
                yDensity = (short)(p[i++] << 8 | p[i++]);
                break;
              case 0xFE: //COM Analyze Parameter des Jpg-Kerns
                headerVersion = p[i++];
                // Unwraps the version byte; versions other than 1 to 3 record only headerVersion
                // and consume nothing more.
                if (headerVersion is { } version)
                {
                  switch (version)
                  {
                    // Version 1 layout after the version byte: rotation, output width and output
                    // height (2 bytes each, big-endian), fps (1 byte), belichtungszeit (2 bytes),
                    // then four single bytes, 14 bytes with the version byte.
                    case 1:
                    {
                      /* @format:off */
                      rotationInZehntelGrad = (short)(p[i++] << 8 | p[i++]);
                      outputWidth = (ushort) (p[i++] << 8 | p[i++]);
                      outputHeight = (ushort)(p[i++] << 8 | p[i++]);
                      fps = p[i++];
                      belichtungszeitInMikrosekunden = (ushort)(p[i++] << 8 | p[i++]);
                      var revByte   = p[i++];
                      var MajPos1Byte = p[i++];
                      var MajPos2Byte = p[i++];
                      var digShftX  = p[i++];
                      /* @format:on */
                      laserMessungBild = (revByte >> 7) == 1;
                      // fokusAbsolut takes digShftX only when revByte is 0 or has its top bit set,
                      // both MajPos bytes are 0 and digShftX is non-zero. For example, 80 00 00 2A
                      // gives laserMessungBild true and fokusAbsolut 42, while 01 00 00 2A leaves
                      // it at 0.
                      if ((laserMessungBild != true && revByte != 0) || (MajPos1Byte != 0 || MajPos2Byte != 0 || digShftX == 0)) break;
                      fokusAbsolut = digShftX;

                      break;
                    }
                    // Version 2 repeats the version 1 bytes and then adds eight 16-bit values, 30
                    // bytes in all; ReadInt16 reads these in machine order, unlike the big-endian
                    // fields before them.
                    case 2:
                      {
                      /* @format:off */
                      rotationInZehntelGrad = (short)(p[i++] << 8 | p[i++]);
                      outputWidth = (ushort) (p[i++] << 8 | p[i++]);
                      outputHeight = (ushort)(p[i++] << 8 | p[i++]);
                      fps = p[i++];
                      belichtungszeitInMikrosekunden = (ushort)(p[i++] << 8 | p[i++]);

                      var revByte   = p[i++];
                      var MajPos1Byte = p[i++];
                      var MajPos2Byte = p[i++];
                      var digShftX  = p[i++];
                      
                      istKippWinkelZehntelGrad = ReadInt16(p, i);  i = i + 2;
                      istDrehWinkelZehntelGrad = ReadInt16(p, i);  i = i + 2;
                      sollKippWinkelZehntelGrad = ReadInt16(p, i); i = i + 2;
                      sollDrehWinkelZehntelGrad = ReadInt16(p, i); i = i + 2;
                      kameraShiftX = ReadInt16(p, i);              i = i + 2; 
                      kameraShiftY = ReadInt16(p, i);              i = i + 2;
                      bnoKippWinkelZehntelGrad = ReadInt16(p, i);  i = i + 2;
                      bnoDrehWinkelZehntelGrad = ReadInt16(p, i);  i = i + 2;
                      /* @format:on */

                      laserMessungBild = (revByte >> 7) == 1;
                      if ((laserMessungBild != true && revByte != 0) || (MajPos1Byte != 0 || MajPos2Byte != 0 || digShftX == 0)) break;
                      fokusAbsolut = digShftX;

                      break;
                    }
                    // Version 3 has the same first 30 bytes as version 2, then a 4-byte flag group
                    // and two 16-bit digital shifts, 38 bytes in all.
                    case 3:
                    {
                      /* @format:off */
                      rotationInZehntelGrad = (short)(p[i++] << 8 | p[i++]);
                      outputWidth = (ushort) (p[i++] << 8 | p[i++]);
                      outputHeight = (ushort)(p[i++] << 8 | p[i++]);
                      fps = p[i++];
                      belichtungszeitInMikrosekunden = (ushort)(p[i++] << 8 | p[i++]);

                      var revByte = p[i++];
                      var majPos1Byte = p[i++];
                      var majPos2Byte = p[i++];
                      var digShftX = p[i++];

                      // Unlike versions 1 and 2, focus here needs revByte to be exactly 0, and the
                      // laser flag no longer comes from revByte.
                      if (revByte == 0 && majPos1Byte == 0 && majPos2Byte == 0 && digShftX != 0)
                      {
                        fokusAbsolut = digShftX;
                      }

                      istKippWinkelZehntelGrad = ReadInt16(p, i);  i = i + 2;
                      istDrehWinkelZehntelGrad = ReadInt16(p, i);  i = i + 2;
                      sollKippWinkelZehntelGrad = ReadInt16(p, i); i = i + 2;
                      sollDrehWinkelZehntelGrad = ReadInt16(p, i); i = i + 2;
                      kameraShiftX = ReadInt16(p, i);              i = i + 2; 
                      kameraShiftY = ReadInt16(p, i);              i = i + 2;
                      bnoKippWinkelZehntelGrad = ReadInt16(p, i);  i = i + 2;
                      bnoDrehWinkelZehntelGrad = ReadInt16(p, i);  i = i + 2;
                      // Only the first byte of the 4-byte group is used; i steps over all four so
                      // the digital shifts are read from the right place.
                      var laserFlags = p[i];                       i = i + 4;
                      
                      // Bit 0 sets fallRohr and bit 1 sets laserMessungBild; flags 0x03 set both,
                      // and 0x02 sets only laserMessungBild.
                      fallRohr = (laserFlags & 0b00000001) == 1;
                      laserMessungBild = (laserFlags & 0b00000010) == 2;

                      digitalShiftZehntelPixelX = ReadInt16(p, i);  i = i + 2;
                      digitalShiftZehntelPixelY = ReadInt16(p, i);  i = i + 2;

                      /* @format:on */
                      break;
                    }
                    default:
                      break;
                  }
                }

                break;
            }
            /* @format:on */
            if (width != null && height != null && xDensity != null && yDensity != null && rotationInZehntelGrad != null && outputWidth != null && outputHeight != null && fps != null)
            {
              break;
            }

            // i always moves forward here, because position lies past the marker and blockLength
            // cannot be negative, so the loop ends.
            i = position + blockLength;
          }
        }

        // A result needs only the SOF0 and APP0 values; without a COM block the comment fields
        // stay null.
        if (width != null && height != null && xDensity != null && yDensity != null)
        {
          result = new HeaderInfo(width.Value,
                                  height.Value,
                                  xDensity.Value,
                                  yDensity.Value,
                                  headerVersion,
                                  rotationInZehntelGrad.GetValueOrDefault(),
                                  outputWidth,
                                  outputHeight,
                                  fps,
                                  belichtungszeitInMikrosekunden,
                                  fokusAbsolut,
                                  laserMessungBild,
                                  raw,
                                  istDrehWinkelZehntelGrad,
                                  istKippWinkelZehntelGrad,
                                  bnoDrehWinkelZehntelGrad,
                                  bnoKippWinkelZehntelGrad,
                                  kameraShiftY,
                                  kameraShiftX,
                                  sollDrehWinkelZehntelGrad,
                                  sollKippWinkelZehntelGrad,
                                  fallRohr,
                                  digitalShiftZehntelPixelY,
                                  digitalShiftZehntelPixelX
          );
        }

        return result;
      }
    }

    /// <summary>
    /// Same segment walk as the pointer overload, with bounds-checked array reads. When
    /// copyRawHeader is set, it also keeps the COM payload so that ToFormattedString can dump it.
    /// </summary>
    public static HeaderInfo? ParseRenvenoHeader(byte[] jpgBytes, bool copyRawHeader = false)
    {
      // Same bounds rule as the pointer overload, measured against the array length.
      bool Fits(int offset, int count) => offset >= 0 && count >= 0 && offset <= jpgBytes.Length - count;

      // Same per-marker byte counts as the pointer overload, reading the COM version byte from the
      // array.
      int FieldLength(byte blockMarker, int offset)
      {
        switch (blockMarker)
        {
          case 0xC0: return 5;
          case 0xE0: return 12;
          case 0xFE:
            if (!Fits(offset, 1)) return 1;
            switch (jpgBytes[offset])
            {
              case 1: return 14;
              case 2: return 30;
              case 3: return 38;
              default: return 1;
            }
          default: return 0;
        }
      }

      HeaderInfo? result = null;

      ushort? width = null;
      ushort? height = null;
      short? xDensity = null;
      short? yDensity = null;
      byte? headerVersion = null;
      short? rotationInZehntelGrad = null;
      bool? laserMessungBild = null;
      short? bnoKippWinkelZehntelGrad = null;
      short? bnoDrehWinkelZehntelGrad = null;

      ushort? outputWidth = null;
      ushort? outputHeight = null;
      byte? fps = null;
      ushort? belichtungszeitInMikrosekunden = null;
      short fokusAbsolut = 0;

      byte[] raw = null;

      short? digitalShiftZehntelPixelX = null;
      short? digitalShiftZehntelPixelY = null;

      short? istDrehWinkelZehntelGrad = null;
      short? istKippWinkelZehntelGrad = null;
      short? sollDrehWinkelZehntelGrad = null;
      short? sollKippWinkelZehntelGrad = null;

      short? kameraShiftX = null;
      short? kameraShiftY = null;

      bool? fallRohr = null;

      int i = 0;
      // Stopping at Length - 1 keeps the marker byte after a 0xFF in range without a separate Fits
      // check.
      while (i < jpgBytes.Length - 1)
      {
        if (jpgBytes[i++] == 0xFF)
        {
          var marker = jpgBytes[i++];
          if (marker == 0x00 || marker == 0xD8 || marker == 0xD9) { continue;} // empty, SOI (Start of image), EOI (End of image)
          if (!Fits(i, 2)) break;
          var position = i;
          var blockLength = jpgBytes[i++] << 8 | jpgBytes[i++];
          if (!Fits(i, FieldLength(marker, i))) break;
          /* @format:off */
          switch (marker)
          {
            case 0xE0: //APP0 Jpg Daten inkl. Dichteinformation
              i += 8; // Nullterminierte ASCII-Zeichenkette "JFIF" und weitere Markierungen
              xDensity = (short) (jpgBytes[i++] << 8 | jpgBytes[i++]);
              yDensity = (short) (jpgBytes[i++] << 8 | jpgBytes[i++]);
              break;
            case 0xC0: //SOF0 Informationen ueber Aufloesung und Farben
              i++; //Bilddatenpraezision
              height = (ushort)(jpgBytes[i++] << 8 | jpgBytes[i++]);
              width =  (ushort)(jpgBytes[i++] << 8 | jpgBytes[i++]);
              break;
            case 0xFE: //COM Analyze Parameter des Jpg-Kerns
              headerVersion = jpgBytes[i++];
              // The copy starts after the two length bytes and so includes the version byte;
              // blockLength 40 copies 38 bytes. A blockLength below 2 gives a negative count, so
              // Fits rejects it and no copy is made.
              if (copyRawHeader && Fits(position + 2, blockLength - 2))
              {
                var rawLength = blockLength - 2; //dont include length (2 Bytes)
                raw = new byte[rawLength];
                Array.Copy(jpgBytes, position + 2, raw, 0, rawLength);
              }
              if (headerVersion is { } version)
              {
                switch (version)
                {
                  case 1:
                  {
                    /* @format:off */
                    rotationInZehntelGrad          = (short) (jpgBytes[i++] << 8 | jpgBytes[i++]);
                    outputWidth                    = (ushort)(jpgBytes[i++] << 8 | jpgBytes[i++]);
                    outputHeight                   = (ushort)(jpgBytes[i++] << 8 | jpgBytes[i++]);
                    fps                            = jpgBytes[i++];
                    belichtungszeitInMikrosekunden = (ushort)(jpgBytes[i++] << 8 | jpgBytes[i++]);

                    var revByte         = jpgBytes[i++];
                    var MajPos1Byte     = jpgBytes[i++];
                    var MajPos2Byte     = jpgBytes[i++];
                    var digShftX        = jpgBytes[i++];
                    /* @format:on */
                    laserMessungBild = (revByte >> 7) == 1;
                    if ((laserMessungBild != true && revByte != 0) || (MajPos1Byte != 0 || MajPos2Byte != 0 || digShftX == 0)) break;
                    fokusAbsolut = digShftX;

                    break;
                  }
                  case 2:
                  {
                    /* @format:off */
                    rotationInZehntelGrad = (short)( jpgBytes[i++] << 8 | jpgBytes[i++]);
                    outputWidth = (ushort)( jpgBytes[i++] << 8 | jpgBytes[i++]);
                    outputHeight = (ushort)( jpgBytes[i++] << 8 | jpgBytes[i++]);
                    fps = jpgBytes[i++];
                    belichtungszeitInMikrosekunden = (ushort)( jpgBytes[i++] << 8 | jpgBytes[i++]);

                    var revByte   = jpgBytes[i++];
                    var MajPos1Byte = jpgBytes[i++];
                    var MajPos2Byte = jpgBytes[i++];
                    var digShftX  = jpgBytes[i++];

                    // BitConverter.ToInt16 reads in machine byte order, unlike the big-endian
                    // fields above; the bounds were already cleared by FieldLength and Fits.
                    istKippWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    istDrehWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    sollKippWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i); i = i + 2;
                    sollDrehWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i); i = i + 2;
                    kameraShiftX = BitConverter.ToInt16(jpgBytes, i);              i = i + 2; 
                    kameraShiftY = BitConverter.ToInt16(jpgBytes, i);              i = i + 2;
                    bnoKippWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    bnoDrehWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    /* @format:on */

                    laserMessungBild = (revByte >> 7) == 1;
                    if ((laserMessungBild != true && revByte != 0) || (MajPos1Byte != 0 || MajPos2Byte != 0 || digShftX == 0)) break;
                    fokusAbsolut = digShftX;

                    break;
                  }
                  case 3:
                  {
                    /* @format:off */
                    rotationInZehntelGrad = (short)(jpgBytes[i++] << 8 | jpgBytes[i++]);
                    outputWidth = (ushort)(jpgBytes[i++] << 8 | jpgBytes[i++]);
                    outputHeight = (ushort)(jpgBytes[i++] << 8 | jpgBytes[i++]);
                    fps = jpgBytes[i++];
                    belichtungszeitInMikrosekunden = (ushort)(jpgBytes[i++] << 8 | jpgBytes[i++]);

                    var revByte = jpgBytes[i++];
                    var majPos1Byte = jpgBytes[i++];
                    var majPos2Byte = jpgBytes[i++];
                    var digShftX = jpgBytes[i++];

                    if (revByte == 0 && majPos1Byte == 0 && majPos2Byte == 0 && digShftX != 0)
                    {
                      fokusAbsolut = digShftX;
                    }

                    // Same machine-order reads as version 2, at the same offsets.
                    istKippWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    istDrehWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    sollKippWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i); i = i + 2;
                    sollDrehWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i); i = i + 2;
                    kameraShiftX = BitConverter.ToInt16(jpgBytes, i);              i = i + 2; 
                    kameraShiftY = BitConverter.ToInt16(jpgBytes, i);              i = i + 2;
                    bnoKippWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    bnoDrehWinkelZehntelGrad = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    // Only the first byte of the 4-byte group is used; i steps over all four.
                    var laserFlags = jpgBytes[i];                                  i = i + 4;

                    fallRohr = (laserFlags & 0b00000001) == 1;
                    laserMessungBild = (laserFlags & 0b00000010) == 2;

                    digitalShiftZehntelPixelX = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;
                    digitalShiftZehntelPixelY = BitConverter.ToInt16(jpgBytes, i);  i = i + 2;

                    /* @format:on */
                    break;
                  }
                  default:
                    break;
                }
              }
              break;
            // Any other segment is skipped using its length.
            default:
              break;
          }
          /* @format:on */
          if (width != null && height != null && xDensity != null && yDensity != null && rotationInZehntelGrad != null &&
              outputWidth != null && outputHeight != null && fps != null)
          {
            break;
          }

          // Jumps to the next segment; i always advances because position lies past the marker and
          // blockLength is not negative.
          i = position + blockLength;
        }
      }
      // As in the pointer overload, a result needs only the SOF0 and APP0 values.
      if (width != null && height != null && xDensity != null && yDensity != null)
      {
        result = new HeaderInfo(width.Value,
                                height.Value,
                                xDensity.Value,
                                yDensity.Value,
                                headerVersion,
                                rotationInZehntelGrad.GetValueOrDefault(),
                                outputWidth,
                                outputHeight,
                                fps,
                                belichtungszeitInMikrosekunden,
                                fokusAbsolut,
                                laserMessungBild,
                                raw,
                                istDrehWinkelZehntelGrad,
                                istKippWinkelZehntelGrad,
                                bnoDrehWinkelZehntelGrad,
                                bnoKippWinkelZehntelGrad,
                                kameraShiftY,
                                kameraShiftX,
                                sollDrehWinkelZehntelGrad,
                                sollKippWinkelZehntelGrad,
                                fallRohr,
                                digitalShiftZehntelPixelY,
                                digitalShiftZehntelPixelX
        );
      }

      return result;
    }

#endregion

    /// <summary>
    /// Sucht den Start und Endmarker sowie die Pflicht Blöcke
    /// </summary>
    /// <param name="jpgBytes">zu prüfendes Jpg</param>
    /// <returns>Ob das Jpg gültig ist</returns>
    public static bool GetIsValid(byte[] jpgBytes)
    {
      // Null input and arrays shorter than 4 bytes are reported as invalid.
      bool result = false;
      if (jpgBytes == null || jpgBytes.Length < 4)
      {
        result = false;
      }
      else
      {
        // SOI must be exactly the first two bytes and EOI the last two; any bytes before or after
        // them fail the check.
        bool startMarkerFound = jpgBytes[0] == 0xFF && jpgBytes[1] == 0xD8;
        bool endMarkerFound = jpgBytes[jpgBytes.Length - 2] == 0xFF && jpgBytes[jpgBytes.Length - 1] == 0xD9;
        bool huffmanFound = false, quantFound = false, startScanFound = false;

        // Walks segments by their lengths, setting a flag when DHT (0xC4), DQT (0xDB) or SOS
        // (0xDA) appears; all five checks must hold for true.
        for (int i = 0; i < jpgBytes.Length - 1; )
        {
          if (jpgBytes[i] == 0xFF)
          {
            ++i;
            byte marker = jpgBytes[i++];
            if (marker == 0xd8 || marker == 0xd9) {continue;} // SOI (Start of image), EOI (End of image)

            // Stops when the two length bytes would run past the end of the array.
            if (i + 1 >= jpgBytes.Length) break;
            int blockLength = (jpgBytes[i++] << 8) | jpgBytes[i++];
            switch (marker)
            {
              case 0xC4: huffmanFound = true; break;
              case 0xDB: quantFound = true; break;
              case 0xDA: startScanFound = true; break;
            }

            // The length includes the two bytes just read, so this skips the rest of the segment;
            // blockLength 67 skips 65 more bytes.
            i += blockLength - 2; // Marker Länge enthält die 2 Bytes Länge
          }
          else
          {
            // Bytes that are not 0xFF, such as entropy-coded data after SOS, are stepped over one
            // at a time.
            ++(i);
          }
        }

        result = startMarkerFound && endMarkerFound && huffmanFound && quantFound && startScanFound;
      }
      return result;
    }

    /// <summary>
    /// Reads two bytes at ptr + offset in machine byte order with no bounds check; the caller must
    /// make sure offset + 2 lies within the buffer.
    /// </summary>
    internal static unsafe ushort ReadUInt16(byte *ptr, int offset)
    {
      return *(ushort *) (ptr + offset);
    }
  }
}
