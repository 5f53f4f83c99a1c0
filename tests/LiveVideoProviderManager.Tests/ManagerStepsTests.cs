using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LiveVideoProvider;
using LiveVideoProvider.UDP;
using LiveVideoProviderManager;
using PeripherieBus.Contract;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The steps LiveVideoProviderManager's frame handler runs on each frame, set up as the manager and 007
/// set them up (the manager itself needs a WPF Application and cannot be created under Mono).
/// </summary>
public class ManagerStepsTests
{
    private static JpgHelper.HeaderInfo K70HdHeader(ushort outputSize)
    {
        // tilt 90.0 degrees (camera looks ahead), turn 10.0 degrees
        return new JpgHelper.HeaderInfo(outputSize, outputSize, 1, 1, 3, 0, outputSize, outputSize, 20, null, 0, true, null,
            100, 900, null, null, null, null, null, null, false, null, null);
    }

    /// <summary>BGRA frame, black, with red 5x5 dots centred on the given points.</summary>
    private static RgbaBuffer Frame(int size, params Point[] dots)
    {
        var bytes = new byte[size * size * 4];
        foreach (var d in dots)
        {
            for (int y = d.Y - 2; y <= d.Y + 2; y++)
                for (int x = d.X - 2; x <= d.X + 2; x++)
                {
                    bytes[(y * size + x) * 4 + 2] = 255;
                    bytes[(y * size + x) * 4 + 3] = 255;
                }
        }
        var ptr = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, ptr, bytes.Length);
        return new RgbaBuffer(() => Marshal.FreeHGlobal(ptr)) { BufferPtr = ptr, BufferSize = bytes.Length, Width = size, Height = size };
    }

    private static List<Tuple<float, int, double?>> Measure(Lasermessung lm, RgbaBuffer frame, JpgHelper.HeaderInfo header)
    {
        var results = new List<Tuple<float, int, double?>>();
        Action<float, int, double?> handler = (mm, px, winkel) => results.Add(Tuple.Create(mm, px, winkel));
        lm.LaserpunktBerechnet += handler;
        using (frame)
        using (var bmp = new Bitmap(frame.Width, frame.Height, frame.Width * 4, PixelFormat.Format32bppArgb, frame.BufferPtr))
        using (var g = Graphics.FromImage(bmp))
        {
            lm.Update(frame, g, header);
        }
        lm.LaserpunktBerechnet -= handler;
        return results;
    }

    private static Lasermessung K70HdLasermessung()
    {
        // as HDLasermessungKreisViewModel does for a K70 HD: its pixel/distance table (received over CAN)
        var table = new List<PixelEntfernung> { new PixelEntfernung(120, 600), new PixelEntfernung(200, 250), new PixelEntfernung(400, 120) };
        var lm = new Lasermessung { UsePunktewolke = true, FindeLaserpunkte = true, FindeLaserpunkteImmer = true };
        lm.SetParameter(Lasermessung.LaserParameter.PixelENtfernung, table);
        return lm;
    }

    [Fact]
    public void VI07_TwoRedLaserPointsGiveTheDistanceFromTheCalibrationTable()
    {
        var lm = K70HdLasermessung();

        var r = Measure(lm, Frame(1080, new Point(440, 540), new Point(640, 540)), K70HdHeader(1080)).Single();

        Assert.Equal(250 + 32.75, r.Item1, 2); // table entry nearest to 200 px, plus the distance to the turning axis
        Assert.Equal(200, r.Item2);
        Assert.Equal(10.0, r.Item3);
    }

    [Fact]
    public void LaserPointsOutsideTheHdRangeOrMissingGiveZero()
    {
        var lm = K70HdLasermessung();

        var tooFar = Measure(lm, Frame(1080, new Point(50, 540), new Point(1010, 540)), K70HdHeader(1080)).Single();
        var single = Measure(lm, Frame(1080, new Point(540, 540)), K70HdHeader(1080)).Single();

        Assert.Equal(Tuple.Create(0f, 0, (double?)null), tooFar);
        Assert.Equal(Tuple.Create(0f, 0, (double?)null), single);
    }

    /// <summary>Noise pattern in the 160x160 area around the focus point, blurred by rendering it smaller and scaling it up.</summary>
    private static Bitmap FocusFrame(int blur)
    {
        var frame = new Bitmap(720, 720, PixelFormat.Format32bppArgb);
        var rnd = new Random(7);
        int small = 160 / (1 + 2 * blur);
        using (var noise = new Bitmap(small, small, PixelFormat.Format32bppArgb))
        {
            for (int y = 0; y < small; y++)
                for (int x = 0; x < small; x++)
                {
                    int v = rnd.Next(256);
                    noise.SetPixel(x, y, Color.FromArgb(255, v, v, v));
                }
            using (var g = Graphics.FromImage(frame))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                g.DrawImage(noise, 280, 280, 160, 160);
            }
        }
        return frame;
    }

    [Fact]
    public void VI08_AutofocusSweepPicksTheSharpestFocusPosition()
    {
        // the camera's sweep: focus positions 1..25, sharpest at 17 (made before, as frames arrive at 20 fps)
        var frames = Enumerable.Range(1, 25).Select(focus => FocusFrame(Math.Abs(focus - 17))).ToArray();

        // as InitHDAutoFokus(x, y) creates it for a 720x720 output
        var autoFokus = new HDAutoFokus(360, 360, 720, 720);
        var results = new List<int>();
        autoFokus.AutoFokusHDChanged += f => results.Add(f);

        for (int focus = 1; focus <= 25; focus++)
        {
            autoFokus.AddFrame(frames[focus - 1], focus);
        }
        autoFokus.Dispose();
        foreach (var f in frames) f.Dispose();

        Assert.Equal(17, results.First());
    }

    [Fact]
    public void VI10_LiveSenderPacketsReachAReceiverAndDecodeToTheSamePicture()
    {
        int controlPort, videoPort;
        using (var a = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        using (var b = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            controlPort = ((IPEndPoint)a.Client.LocalEndPoint).Port;
            videoPort = ((IPEndPoint)b.Client.LocalEndPoint).Port;
        }

        // the remote side: a CamEasy whose UDP camera source listens on videoPort
        UdpLiveVideoSourceProvider.LocalDestinationPort = videoPort;
        var received = new List<byte[]>();
        using (var remote = new LiveVideoProvider.LiveVideoProvider(LiveVideoProvider.LiveVideoProvider.ZoomStrategy.ZoomOnly, -1, null))
        {
            remote.OutputFormat = OutputFormat.HD_Kamera_16_9;
            remote.ImageReceived += (buffer, header) =>
            {
                var bytes = new byte[buffer.BufferSize];
                Marshal.Copy(buffer.BufferPtr, bytes, 0, bytes.Length);
                buffer.Dispose();
                lock (received) received.Add(bytes);
            };
            remote.Restart();

            LiveVideoSender.ControlPort = controlPort;
            // the manager creates it with itself; here without manager
            using (var sender = new LiveVideoSender(null) { AllowedIpAddress = IPAddress.Loopback })
            using (var client = new UdpClient())
            {
                var request = Encoding.ASCII.GetBytes(LiveVideoSender.REQUEST).Concat(BitConverter.GetBytes((ushort)videoPort)).ToArray();

                // live picture: left half green, right half white
                var picture = new byte[720 * 720 * 4];
                for (int i = 0; i < 720 * 720; i++)
                {
                    bool left = i % 720 < 360;
                    picture[i * 4] = (byte)(left ? 40 : 250);
                    picture[i * 4 + 1] = (byte)(left ? 180 : 250);
                    picture[i * 4 + 2] = (byte)(left ? 40 : 250);
                    picture[i * 4 + 3] = 255;
                }
                var ptr = Marshal.AllocHGlobal(picture.Length);
                Marshal.Copy(picture, 0, ptr, picture.Length);
                try
                {
                    var end = DateTime.UtcNow.AddSeconds(20);
                    while (DateTime.UtcNow < end && received.Count == 0)
                    {
                        client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, controlPort));
                        Thread.Sleep(50);
                        if (sender.HasClients)
                        {
                            sender.SetData(ptr, (uint)picture.Length, 720, 720);
                        }
                        Thread.Sleep(200);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        Assert.NotEmpty(received);
        var frame = received[0];
        Assert.Equal(720 * 720 * 4, frame.Length);
        foreach (var p in new[] { new Point(100, 100), new Point(300, 600), new Point(420, 100), new Point(700, 700) })
        {
            int i = (p.Y * 720 + p.X) * 4;
            bool left = p.X < 360;
            Assert.InRange(frame[i + 1], left ? 165 : 235, left ? 195 : 255);
            Assert.InRange(frame[i + 2], left ? 25 : 235, left ? 55 : 255);
        }
    }

    [Fact]
    public void LiveSenderSendsOnlyToTheAllowedAddress()
    {
        int controlPort;
        using (var a = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            controlPort = ((IPEndPoint)a.Client.LocalEndPoint).Port;
        }

        LiveVideoSender.ControlPort = controlPort;
        using (var sender = new LiveVideoSender(null))
        using (var client = new UdpClient())
        {
            var request = Encoding.ASCII.GetBytes(LiveVideoSender.REQUEST).Concat(BitConverter.GetBytes((ushort)40000)).ToArray();
            client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, controlPort));
            Thread.Sleep(300);
            Assert.False(sender.HasClients);

            sender.AllowedIpAddress = IPAddress.Loopback;
            Assert.True(sender.HasClients);
        }
    }
}
