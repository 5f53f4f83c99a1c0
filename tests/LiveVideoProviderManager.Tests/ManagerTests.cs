using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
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

/// <summary>
/// The manager as 007's Global.State creates it (LiveVideoProviderManagerCamEasy(true), then Init), fed by a
/// camera peer on 127.0.0.1. The WPF application is the stand-in's (its dispatcher is never pumped, so the
/// frames the manager queues for the display wait there).
/// </summary>
public sealed class ManagerRig : IDisposable
{
    public readonly LiveVideoProviderManagerCamEasy Manager;
    public readonly CameraPeer Camera;
    public readonly ConcurrentQueue<int> HandledFocus = new ConcurrentQueue<int>();

    public ManagerRig()
    {
        int port = CameraPeer.FreePort();
        UdpLiveVideoSourceProvider.LocalDestinationPort = port;
        LiveVideoSender.ControlPort = CameraPeer.FreePort();
        Manager = new LiveVideoProviderManagerCamEasy(true);
        Manager.Init();
        Manager.FrameChanged += () => HandledFocus.Enqueue(Manager.LastFocusAbsolute);
        Camera = new CameraPeer(port);
    }

    /// <summary>JPEG of the picture with the camera's COM header right after SOI.</summary>
    public static byte[] Jpeg(Bitmap picture, byte[] comment)
    {
        using (var ms = new MemoryStream())
        {
            var encoder = Array.Find(ImageCodecInfo.GetImageEncoders(), e => e.MimeType == "image/jpeg");
            var p = new EncoderParameters(1);
            p.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
            picture.Save(ms, encoder, p);
            var jpg = ms.ToArray();
            var result = new List<byte> { jpg[0], jpg[1], 0xFF, 0xFE, (byte)((comment.Length + 2) >> 8), (byte)(comment.Length + 2) };
            result.AddRange(comment);
            result.AddRange(jpg.Skip(2));
            return result.ToArray();
        }
    }

    /// <summary>Sends the frame (again every 300 ms, as the camera streams) until the manager has handled one with this focus position.</summary>
    public void SendUntilHandled(byte[] jpg, int focus, int timeoutMs = 20000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (DateTime.UtcNow < end)
        {
            while (HandledFocus.TryDequeue(out _)) { }
            Camera.Send(jpg);
            var waitEnd = DateTime.UtcNow.AddMilliseconds(300);
            while (DateTime.UtcNow < waitEnd)
            {
                if (HandledFocus.Contains(focus))
                {
                    return;
                }
                Thread.Sleep(2);
            }
        }
        throw new TimeoutException("frame was not handled by the manager");
    }

    public void Dispose()
    {
        Manager.Dispose();
        Camera.Dispose();
    }
}

public class ManagerTests
{
    /// <summary>COM v3 header of a K70 HD at the given output size: tilt 90.0 degrees (camera looks ahead), turn 10.0 degrees.</summary>
    private static byte[] K70HdHeader(ushort size, byte focus, bool laserMessungBild)
    {
        return CameraPeer.HeaderV3(0, size, size, 20, 0, focus, (byte)(laserMessungBild ? 2 : 0), 900, 100, 0, 0, 0, 0, 0, 0, 0, 0);
    }

    [Fact]
    public void VI07_TwoRedLaserPointsGiveTheDistanceFromTheCalibrationTable()
    {
        using (var rig = new ManagerRig())
        using (var picture = new Bitmap(1080, 1080, PixelFormat.Format24bppRgb))
        {
            // as HDLasermessungKreisViewModel does for a K70 HD: its pixel/distance table (received over CAN)
            var lm = rig.Manager.Lasermessung;
            lm.UsePunktewolke = true;
            lm.FindeLaserpunkte = true;
            lm.FindeLaserpunkteImmer = true;
            lm.SetParameter(Lasermessung.LaserParameter.PixelENtfernung, new List<PixelEntfernung> { new PixelEntfernung(120, 600), new PixelEntfernung(200, 250), new PixelEntfernung(400, 120) });
            var results = new ConcurrentQueue<Tuple<float, int, double?>>();
            lm.LaserpunktBerechnet += (mm, px, winkel) => results.Enqueue(Tuple.Create(mm, px, winkel));

            using (var g = Graphics.FromImage(picture))
            {
                g.Clear(Color.Black);
                g.FillEllipse(Brushes.Red, 436, 536, 9, 9);
                g.FillEllipse(Brushes.Red, 636, 536, 9, 9);
            }
            rig.SendUntilHandled(ManagerRig.Jpeg(picture, K70HdHeader(1080, 3, true)), 3);

            var r = results.Last();
            Assert.Equal(250 + 32.75, r.Item1, 2); // table entry nearest to 200 px, plus the distance to the turning axis
            Assert.InRange(r.Item2, 198, 202);
            Assert.Equal(10.0, r.Item3);
        }
    }

    /// <summary>Noise pattern in the 160x160 area around the picture centre, blurred by rendering it smaller and scaling it up.</summary>
    private static Bitmap FocusPicture(int blur)
    {
        var picture = new Bitmap(1080, 1080, PixelFormat.Format24bppRgb);
        var rnd = new Random(7);
        int small = 160 / (1 + 2 * blur);
        using (var noise = new Bitmap(small, small, PixelFormat.Format24bppRgb))
        {
            for (int y = 0; y < small; y++)
                for (int x = 0; x < small; x++)
                {
                    int v = rnd.Next(256);
                    noise.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            using (var g = Graphics.FromImage(picture))
            {
                g.Clear(Color.Black);
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                g.DrawImage(noise, 460, 460, 160, 160);
            }
        }
        return picture;
    }

    [Fact]
    public void VI08_AutofocusSweepPicksTheSharpestFocusPosition()
    {
        const int sharpest = 6;
        var jpgs = Enumerable.Range(1, 25).Select(focus =>
        {
            using (var p = FocusPicture(Math.Abs(focus - sharpest))) return ManagerRig.Jpeg(p, K70HdHeader(1080, (byte)focus, false));
        }).ToArray();

        using (var rig = new ManagerRig())
        {
            rig.SendUntilHandled(jpgs[0], 1); // picture is there; the sweep starts now

            var results = new ConcurrentQueue<int>();
            rig.Manager.AutoFokusHDChanged += f => results.Enqueue(f);
            rig.Manager.InitHDAutoFokus(540, 540); // as LiveViewModel does on a touch in the middle

            // the camera's sweep: focus positions 1..25 at 20 fps. The pipeline here (OpenCL on the CPU) handles
            // fewer, so frames in between are dropped as in the program; the sharpest is sent until handled,
            // so it falls in the sweep's 1.3 s window.
            for (int focus = 1; focus <= 25; focus++)
            {
                if (focus == sharpest)
                {
                    rig.SendUntilHandled(jpgs[focus - 1], focus);
                }
                else
                {
                    rig.Camera.Send(jpgs[focus - 1]);
                    Thread.Sleep(50);
                }
            }
            var end = DateTime.UtcNow.AddSeconds(3);
            while (results.IsEmpty && DateTime.UtcNow < end) Thread.Sleep(10);
            rig.Manager.DisposeHDAutoFokus();

            Assert.Equal(sharpest, results.First());
        }
    }

    [Fact]
    public void VI09_CurrentFrameInTheMapCarriesTheOsd()
    {
        using (var rig = new ManagerRig())
        {
            // as Global.AddOSD does: colours, then the date at (20, 20)
            rig.Manager.Osd.SetColors(new SolidBrush(Color.FromArgb(255, 145, 113, 176)), Brushes.White);
            rig.Manager.Osd.AddDateNow(new VideoContract.OsdItem(20, 20, VideoContract.OsdSichtbarkeit.Live, ""));
            var green = Color.FromArgb(40, 180, 40);
            rig.SendUntilHandled(CameraPeer.Jpeg(1080, 1080, green, green, K70HdHeader(1080, 5, false)), 5);

            var map = rig.Manager.Map;
            var bytes = new byte[map.BufferSize];
            Marshal.Copy(map.BufferPtr, bytes, 0, bytes.Length);
            int width = (int)map.BufferStride / 4;
            Func<int, int, bool> isGreen = (x, y) => bytes[(y * width + x) * 4 + 1] > 150 && bytes[(y * width + x) * 4 + 2] < 80;
            Assert.True(isGreen(width / 2, width / 2)); // the camera's picture
            int osdPixels = 0; // the date's box and text at the top left
            for (int y = 20; y < 40; y++)
                for (int x = 20; x < 120; x++)
                    if (!isGreen(x, y)) osdPixels++;
            Assert.True(osdPixels > 500, osdPixels.ToString());
        }
    }

    [Fact]
    public void VI10_LiveSenderPacketsReachAReceiverAndDecodeToTheSamePicture()
    {
        using (var rig = new ManagerRig())
        {
            // the remote side: a CamEasy whose UDP camera source listens on videoPort
            int videoPort = CameraPeer.FreePort();
            UdpLiveVideoSourceProvider.LocalDestinationPort = videoPort;
            var received = new ConcurrentQueue<byte[]>();
            using (var remote = new LiveVideoProvider.LiveVideoProvider(LiveVideoProvider.LiveVideoProvider.ZoomStrategy.ZoomOnly, -1, null))
            using (var client = new UdpClient())
            {
                remote.OutputFormat = OutputFormat.HD_Kamera_16_9;
                remote.ImageReceived += (buffer, header) =>
                {
                    var bytes = new byte[buffer.BufferSize];
                    Marshal.Copy(buffer.BufferPtr, bytes, 0, bytes.Length);
                    buffer.Dispose();
                    received.Enqueue(bytes);
                };
                remote.Restart();

                // live picture: left half green, right half white
                var jpg = CameraPeer.Jpeg(1080, 1080, Color.FromArgb(40, 180, 40), Color.FromArgb(250, 250, 250), K70HdHeader(1080, 0, false));
                var request = Encoding.ASCII.GetBytes(LiveVideoSender.REQUEST).Concat(BitConverter.GetBytes((ushort)videoPort)).ToArray();
                var end = DateTime.UtcNow.AddSeconds(20);
                while (DateTime.UtcNow < end && received.IsEmpty)
                {
                    client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, LiveVideoSender.ControlPort));
                    if (rig.Manager.ShowZalvoDorClientZugriffFrage && !rig.Manager.LiveVideoSender.HasClients)
                    {
                        rig.Manager.ZalvoDorClientZugriffGewähren(); // the user grants the asking client
                    }
                    rig.Camera.Send(jpg);
                    Thread.Sleep(200);
                }
            }

            Assert.False(received.IsEmpty);
            var frame = received.First();
            Assert.Equal(720 * 720 * 4, frame.Length);
            foreach (var p in new[] { new Point(100, 100), new Point(300, 600), new Point(420, 100), new Point(700, 700) })
            {
                int i = (p.Y * 720 + p.X) * 4;
                bool left = p.X < 360;
                Assert.InRange(frame[i + 1], left ? 160 : 230, left ? 200 : 255);
                Assert.InRange(frame[i + 2], left ? 20 : 230, left ? 60 : 255);
            }
        }
    }
}
