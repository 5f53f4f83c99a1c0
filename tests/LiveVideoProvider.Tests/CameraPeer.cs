using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Plays the camera on 127.0.0.1: JPEG frames with the camera's COM header, cut into datagrams of
/// 8-byte header (frame number, packet number, last packet number) plus at most 1464 JPEG bytes.
/// </summary>
public sealed class CameraPeer : IDisposable
{
    private readonly UdpClient _client = new UdpClient();
    private readonly IPEndPoint _target;
    private uint _frameNr;

    public CameraPeer(int port)
    {
        _target = new IPEndPoint(IPAddress.Loopback, port);
    }

    public static int FreePort()
    {
        using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }
    }

    /// <summary>Left half <paramref name="left"/>, right half <paramref name="right"/>.</summary>
    public static byte[] Jpeg(int width, int height, Color left, Color right, byte[] comment)
    {
        using (var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
        using (var g = Graphics.FromImage(bmp))
        using (var ms = new MemoryStream())
        {
            g.FillRectangle(new SolidBrush(left), 0, 0, width / 2, height);
            g.FillRectangle(new SolidBrush(right), width / 2, 0, width - width / 2, height);
            var encoder = Array.Find(ImageCodecInfo.GetImageEncoders(), e => e.MimeType == "image/jpeg");
            var p = new EncoderParameters(1);
            p.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
            bmp.Save(ms, encoder, p);
            var jpg = ms.ToArray();

            // COM segment right after SOI
            var result = new List<byte> { jpg[0], jpg[1], 0xFF, 0xFE, (byte)((comment.Length + 2) >> 8), (byte)(comment.Length + 2) };
            result.AddRange(comment);
            for (int i = 2; i < jpg.Length; i++) result.Add(jpg[i]);
            return result.ToArray();
        }
    }

    /// <summary>COM block version 3 (42 bytes).</summary>
    public static byte[] HeaderV3(short rotationZehntel, ushort outW, ushort outH, byte fps, ushort exposure, byte focus, byte laserFlags,
        short istKipp, short istDreh, short sollKipp, short sollDreh, short shiftX, short shiftY, short bnoKipp, short bnoDreh, short digShiftX, short digShiftY)
    {
        var b = new List<byte> { 3 };
        b.AddRange(BigEndian(rotationZehntel));
        b.AddRange(BigEndian((short)outW));
        b.AddRange(BigEndian((short)outH));
        b.Add(fps);
        b.AddRange(BigEndian((short)exposure));
        b.AddRange(new byte[] { 0, 0, 0, focus });
        foreach (var v in new[] { istKipp, istDreh, sollKipp, sollDreh, shiftX, shiftY, bnoKipp, bnoDreh })
        {
            b.AddRange(BitConverter.GetBytes(v));
        }
        b.AddRange(new byte[] { laserFlags, 0, 0, 0 });
        b.AddRange(BitConverter.GetBytes(digShiftX));
        b.AddRange(BitConverter.GetBytes(digShiftY));
        return b.ToArray();
    }

    private static byte[] BigEndian(short v)
    {
        return new[] { (byte)(v >> 8), (byte)v };
    }

    public uint Send(byte[] jpg)
    {
        var frameNr = ++_frameNr;
        const int payload = 1464;
        int last = (jpg.Length - 1) / payload;
        for (int n = 0; n <= last; n++)
        {
            int len = Math.Min(payload, jpg.Length - n * payload);
            var d = new byte[8 + len];
            BitConverter.GetBytes(frameNr).CopyTo(d, 0);
            BitConverter.GetBytes((ushort)n).CopyTo(d, 4);
            BitConverter.GetBytes((ushort)last).CopyTo(d, 6);
            Array.Copy(jpg, n * payload, d, 8, len);
            _client.Send(d, d.Length, _target);
        }
        return frameNr;
    }

    public void Dispose()
    {
        _client.Dispose();
    }
}
