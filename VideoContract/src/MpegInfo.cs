/*
 * Reads the picture size, frame rate and length of an MPEG-1/MPEG-2 video file (program stream or
 * plain video elementary stream). OsdInfo takes the size to lay out the OSD for a recorded video,
 * and the record graph takes the length to go on counting frames when it appends to a file.
 * Width, height and frame rate come from the first sequence header (00 00 01 B3). The length is
 * the span between the first and the last presentation time stamp of the video PES packets plus
 * one frame; a file without time stamps is measured by counting its picture start codes.
 */
using System;
using System.IO;

namespace VideoContract
{
    public class MpegInfo
    {
        public class MpegVideoInfo
        {
            public int Width { get; internal set; }
            public int Height { get; internal set; }
            public double FrameRate { get; internal set; }
            /// <summary>
            /// Länge in Sekunden.
            /// </summary>
            public double Duration { get; internal set; }
        }

        private const int SCAN_BLOCK = 1024 * 1024;
        private static readonly double[] FRAME_RATES = { 0, 24000.0 / 1001, 24, 25, 30000.0 / 1001, 30, 50, 60000.0 / 1001, 60 };

        private readonly string _fileName;

        public MpegVideoInfo VideoInfo { get; private set; } = new MpegVideoInfo();

        public MpegInfo(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Throws when the file holds no MPEG sequence header.
        /// </summary>
        public void Parse()
        {
            var info = new MpegVideoInfo();
            using (var fs = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] head = ReadBlock(fs, 0, (int)Math.Min(fs.Length, SCAN_BLOCK));
                int seq = FindStartCode(head, 0, 0xB3);
                if (seq < 0 || seq + 8 > head.Length)
                    throw new InvalidDataException("Keine MPEG-Sequenz gefunden: " + _fileName);

                info.Width = (head[seq + 4] << 4) | (head[seq + 5] >> 4);
                info.Height = ((head[seq + 5] & 0x0F) << 8) | head[seq + 6];
                int rateCode = head[seq + 7] & 0x0F;
                info.FrameRate = rateCode < FRAME_RATES.Length && rateCode > 0 ? FRAME_RATES[rateCode] : 25.0;

                long? firstPts = FirstPts(head);
                long tailStart = Math.Max(0, fs.Length - SCAN_BLOCK);
                long? lastPts = LastPts(tailStart == 0 ? head : ReadBlock(fs, tailStart, (int)(fs.Length - tailStart)));

                if (firstPts.HasValue && lastPts.HasValue && lastPts.Value >= firstPts.Value)
                {
                    info.Duration = (lastPts.Value - firstPts.Value) / 90000.0 + 1.0 / info.FrameRate;
                }
                else
                {
                    info.Duration = CountPictures(fs) / info.FrameRate;
                }
            }
            VideoInfo = info;
        }

        private static byte[] ReadBlock(Stream s, long offset, int count)
        {
            byte[] buffer = new byte[count];
            s.Position = offset;
            int read = 0;
            while (read < count)
            {
                int n = s.Read(buffer, read, count - read);
                if (n <= 0)
                    break;
                read += n;
            }
            if (read < count)
                Array.Resize(ref buffer, read);
            return buffer;
        }

        private static int FindStartCode(byte[] data, int start, int code)
        {
            for (int i = start; i + 3 < data.Length; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1 && data[i + 3] == code)
                    return i;
            }
            return -1;
        }

        private static long? FirstPts(byte[] data)
        {
            for (int i = 0; i + 3 < data.Length; i++)
            {
                long? pts = PtsAt(data, i);
                if (pts.HasValue)
                    return pts;
            }
            return null;
        }

        private static long? LastPts(byte[] data)
        {
            for (int i = data.Length - 4; i >= 0; i--)
            {
                long? pts = PtsAt(data, i);
                if (pts.HasValue)
                    return pts;
            }
            return null;
        }

        /// <summary>
        /// PTS of a video PES packet (stream id E0..EF) starting at i, in MPEG-2 or MPEG-1 syntax.
        /// </summary>
        private static long? PtsAt(byte[] d, int i)
        {
            if (d[i] != 0 || d[i + 1] != 0 || d[i + 2] != 1 || (d[i + 3] & 0xF0) != 0xE0)
                return null;
            int p = i + 6;
            if (p + 3 > d.Length)
                return null;
            if ((d[p] & 0xC0) == 0x80)
            {
                // MPEG-2: flags byte, then header length, then PTS
                if ((d[p + 1] & 0x80) == 0)
                    return null;
                return ReadTimeStamp(d, p + 3);
            }
            // MPEG-1: stuffing, optional STD buffer, then PTS marked 0010 or 0011
            while (p < d.Length && d[p] == 0xFF)
                p++;
            if (p < d.Length && (d[p] & 0xC0) == 0x40)
                p += 2;
            if (p < d.Length && (d[p] & 0xE0) == 0x20)
                return ReadTimeStamp(d, p);
            return null;
        }

        private static long? ReadTimeStamp(byte[] d, int p)
        {
            if (p + 5 > d.Length)
                return null;
            return ((long)(d[p] & 0x0E) << 29) | ((long)d[p + 1] << 22) | ((long)(d[p + 2] & 0xFE) << 14)
                   | ((long)d[p + 3] << 7) | ((long)d[p + 4] >> 1);
        }

        private static long CountPictures(Stream s)
        {
            long count = 0;
            s.Position = 0;
            // keeps the last three bytes of the previous block so that start codes across blocks are found
            byte[] buffer = new byte[SCAN_BLOCK + 3];
            int carry = 0;
            int n;
            while ((n = s.Read(buffer, carry, SCAN_BLOCK)) > 0)
            {
                int len = carry + n;
                for (int i = 0; i + 3 < len; i++)
                {
                    if (buffer[i] == 0 && buffer[i + 1] == 0 && buffer[i + 2] == 1 && buffer[i + 3] == 0x00)
                        count++;
                }
                carry = Math.Min(3, len);
                Array.Copy(buffer, len - carry, buffer, 0, carry);
            }
            return count;
        }
    }
}
