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
/// Rules the jobs rest on, at the step where they sit: the laser measurement's range and missing points
/// (Lasermessung.Update as the frame handler calls it) and the live sender's access check.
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
    public void LaserPointsOutsideTheHdRangeOrMissingGiveZero()
    {
        var lm = K70HdLasermessung();

        var tooFar = Measure(lm, Frame(1080, new Point(50, 540), new Point(1010, 540)), K70HdHeader(1080)).Single();
        var single = Measure(lm, Frame(1080, new Point(540, 540)), K70HdHeader(1080)).Single();

        Assert.Equal(Tuple.Create(0f, 0, (double?)null), tooFar);
        Assert.Equal(Tuple.Create(0f, 0, (double?)null), single);
    }

    [Fact]
    public void LaserPointsInRangeGiveADistanceAlsoWhenTheHeaderHasNoTurnAngle()
    {
        var lm = K70HdLasermessung();
        // header version 1: no tilt or turn angle
        var v1 = new JpgHelper.HeaderInfo(1080, 1080, 1, 1, 1, 0, 1080, 1080, 20, null, 0, false, null,
            null, null, null, null, null, null, null, null, null, null, null);

        var result = Measure(lm, Frame(1080, new Point(440, 540), new Point(640, 540)), v1).Single();

        Assert.InRange(result.Item2, 198, 202);
        Assert.True(result.Item1 > 0);
        Assert.Null(result.Item3);
    }

    [Fact]
    public void K70Plus2022TableKeepsFallingUpToItsLastEntry()
    {
        var analyzer = new VideoBildAnalyzer { AktModus = VideoBildAnalyzer.Modi.K70Plus2022 };

        Assert.True(analyzer.QmKalListe[700] < analyzer.QmKalListe[699]);
        Assert.Equal(35.8f * 0.845f, analyzer.QmKalListe[700], 3);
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
