using System.Threading;
using System.Threading.Tasks;
using CamEasy.Hardware;
using HidLibrary;
using Joystick.Manager;
using Xunit;

// CE-07, CE-15: HardwareManager on a bus whose devices are UDP peers on 127.10.x.y.
public class HardwareJobTests
{
    private static HardwareManager EasyHd(Geraete g)
    {
        // board software report of the Easy HD base unit (software ID 34) while CheckDevice waits
        // its second for the boards, so it sees an Easy HD
        Task.Run(() => { Thread.Sleep(300); g.Sende(g.Haspel, 1929, 8, 0, 0, 34, 100); });
        return new HardwareManager(g.Joysticks, g.Bus);
    }

    [Fact]
    public void CE07_CameraPowerFrameGoesToTheReel_BatteryBelow17501mVRefuses()
    {
        using (var g = new Geraete())
        {
            var hwm = EasyHd(g);
            Assert.True(hwm.IsEasyHd);

            // battery report of the reel: 17500 mV is too little to switch a camera on
            g.Sende(g.Haspel, 790, 6, 17500, 1500, 10);
            Assert.True(Geraete.Irgendwann(() => g.Bus.AkkuRenveno?.Spannung == 17500));
            Assert.True(hwm.IsAkkuZuSchwachFürKamera);

            g.Sende(g.Haspel, 790, 6, 17501, 1500, 10);
            Assert.True(Geraete.Irgendwann(() => g.Bus.AkkuRenveno?.Spannung == 17501));
            Assert.False(hwm.IsAkkuZuSchwachFürKamera);

            // camera on (2 = all cameras but the K28 HD), then off: CAN 0x10 to 10.10.1.200
            hwm.AktiviereKamera();
            var an = Geraete.Empfange(g.Haspel, 0x10);
            Assert.Equal(new byte[] { 0x10, 0, 2, 0, 2, 0 }, an.AsSpanPrefix(6));
            hwm.DeaktviereKameras();
            var aus = Geraete.Empfange(g.Haspel, 0x10);
            Assert.Equal(new byte[] { 0x10, 0, 2, 0, 0, 0 }, aus.AsSpanPrefix(6));
        }
    }

    [Fact]
    public void CE15_ChangedStationingReachesTheMeterCounterOnTheBus()
    {
        using (var g = new Geraete())
        {
            // the USB meter counter (HW-08) is the bus's meter counter
            var zaehler = new HidDevice(0x0483, 0xFFF1);
            HidDevices.Attach(zaehler);
            try
            {
            var hwm = new HardwareManager(g.Joysticks, g.Bus);
            g.Bus.CreateStationierung();
            Assert.NotNull(g.Bus.Stationierung);
            decimal? gemeldet = null;
            hwm.StationierungChanged += m => gemeldet = m;

            // ÄndereStationierung: the number typed in goes to HardwareManager.SetStationierung
            hwm.SetStationierung(12.5m);

            Assert.Equal(12.5m, g.Bus.Stationierung.StationierungMeter);
            Assert.Equal(12.5m, hwm.GetStationierung());
            Assert.Equal(12.5m, gemeldet);
            }
            finally
            {
                HidDevices.Detach(zaehler);
            }
        }
    }
}

static class Bytes
{
    public static byte[] AsSpanPrefix(this byte[] d, int n)
    {
        var r = new byte[n];
        System.Array.Copy(d, r, n);
        return r;
    }
}
