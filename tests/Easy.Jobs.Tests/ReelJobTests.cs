using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CamEasy;
using CamEasy.Hardware;
using CamEasy.ViewModels;
using PeripherieBus.Contract;
using Xunit;

// CE-31: the service menu's reel programming sends the reel table from <ProgramData>\Renveno GmbH\Haspeln.
public class ReelJobTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "EasyJobs_" + Guid.NewGuid().ToString("N"));

    public ReelJobTests()
    {
        Global.Paths.PROGRAMDATA_ROOT = _root;
        Directory.CreateDirectory(Global.Paths.GetHaspelFolder());
    }

    public void Dispose()
    {
        Global.Paths.PROGRAMDATA_ROOT = null;
        Directory.Delete(_root, true);
    }

    [Fact]
    public void CE31_ReelTableSentAs0x600And0x801Frames()
    {
        File.WriteAllText(Path.Combine(Global.Paths.GetHaspelFolder(), "HD_M_50 i.txt"),
            string.Join("\n", Enumerable.Range(0, 128).Select(i => i + ";" + (200 - i))));
        File.WriteAllText(Path.Combine(Global.Paths.GetHaspelFolder(), "EASY_K50HD_55.txt"), "0;3\n1;10\n127;55\n");

        using (var g = new Geraete())
        {
            var hwm = new HardwareManager(g.Joysticks, g.Bus);
            // the Easy HD reel 10.10.1.200 becomes the bus's stationing with its first reading (frame 1536)
            g.Sende(g.Haspel, 1536, 4, 0, 1234);
            Assert.True(Geraete.Irgendwann(() => g.Bus.Stationierung is StationierungRenvenoDigital));
            var haspel = new HaspelProgrammierenViewModel(hwm);
            // the reel buttons start async work that ends with a message waiting for the user;
            // started off the test's context, so xunit does not wait for that message to close

            // HD reel M, 50 m: 128 table bytes in one 0x801 datagram
            Task.Run(() => haspel.m50i()).Wait();
            var tabelle = Geraete.Empfange(g.Haspel, 0x801);
            Assert.Equal(4 + 128, tabelle.Length);
            Assert.Equal(Enumerable.Range(0, 128).Select(i => (byte)(200 - i)), tabelle.Skip(4));

            // K50 HD, 55 m: one 0x600 frame (index, value) per line, the last one after index 0's pause
            Task.Run(() => haspel.K50HD55()).Wait();
            foreach (var zeile in new[] { new byte[] { 0, 3 }, new byte[] { 1, 10 }, new byte[] { 127, 55 } })
            {
                g.Haspel.Client.ReceiveTimeout = 8000;
                var d = Geraete.Empfange(g.Haspel, 0x600);
                Assert.Equal(new byte[] { 4, 0 }, d.Skip(2).Take(2));
                Assert.Equal(zeile, d.Skip(4).Take(2));
            }
        }
    }
}
