using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CamEasy.Hardware;
using CamEasy.ViewModels;
using HidLibrary;
using InputCommands;
using Joystick.Manager;
using PeripherieBus.Contract;
using Xunit;

// CE-07, CE-15, HW-09: HardwareManager on a bus whose devices are UDP peers on 127.10.x.y.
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
    public void CE07_BatteryIsReadAndCameraPowerFrameGoesToTheReel()
    {
        using (var g = new Geraete())
        {
            var hwm = EasyHd(g);
            Assert.True(hwm.IsEasyHd);

            // battery reports of the reel (the live tab refuses a camera below 17501 mV)
            g.Sende(g.Haspel, 790, 6, 17500, 1500, 10);
            Assert.True(Geraete.Irgendwann(() => g.Bus.AkkuRenveno?.Spannung == 17500));

            g.Sende(g.Haspel, 790, 6, 17501, 1500, 10);
            Assert.True(Geraete.Irgendwann(() => g.Bus.AkkuRenveno?.Spannung == 17501));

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

    // HW-09: DigitalVorschubManager.Aktiv switches the digital feed on (SetDigitalVorschub); the stick's stepless
    // feed command (x5) reaches the feed as 0x203, scaled by the feed's maxima (forward/backward 100 %, record 150 %).
    [Fact]
    public void HW09_StickSpeedReachesTheFeedForwardBackwardWhileRecording_ZeroStops()
    {
        using (var g = new Geraete())
        using (var feed = Geraete.Peer("127.10.11.65", ((IPEndPoint)g.Haspel.Client.LocalEndPoint).Port))
        {
            Assert.True(g.Bus.Open());
            g.Bus.SetDigitalVorschub(true);
            var vorschub = Assert.IsType<StationierungRenvenoDigitalVorschub>(g.Bus.Stationierung);
            try
            {
                g.Sende(feed, 1809, 2, 100);
                Assert.True(Geraete.Irgendwann(() => vorschub.IPAdresse == (IP_Devices)0x0A0A0B41u));
                var stick = new InputCommandVorschubEinheitStufenlos();
                short Speed(int value)
                {
                    stick.Value = value;
                    stick.DoCommand(g.Bus, null);
                    return BitConverter.ToInt16(Geraete.Empfange(feed, 0x203), 4);
                }
                Assert.Equal(200, Speed(40));
                Assert.Equal(-200, Speed(-40));
                vorschub.SetIsRecord(true);
                Assert.Equal(300, Speed(40));
                Assert.Equal(0, Speed(0));
            }
            finally
            {
                vorschub.Dispose();
            }
        }
    }

    // CE-21: KameraEinstellungenViewModel(BUS) as ULVM.KameraEinstellungen() opens it, on a K50 HD.
    [Fact]
    public void CE21_CameraSettingsShowTheStoredModeAndSendFocusAndGammaToTheCamera()
    {
        using (var g = new Geraete())
        {
            Assert.True(g.Bus.Open());
            new KameraEinstellungenViewModel(g.Bus).Dispose();   // no camera yet: opens without a mode

            g.Sende(g.Kamera, 1931, 8);
            Assert.True(Geraete.Irgendwann(() => g.Bus.KameraRenveno is KameraRenvenoK50HD));
            var kamera = (KameraRenvenoK50HD)g.Bus.KameraRenveno;
            kamera.ZurückAufSchiebenModus = ZURÜCK_AUF_SCHIEBEN_MODUS.ALTE_POSITION;
            var vm = new KameraEinstellungenViewModel(g.Bus);
            Assert.True(vm.IsAltePosition);
            Assert.False(vm.IsSpeichernSchiebepositionErlaubt);

            // focus +1: the new align focus 151 follows the two sends of the old one as absolute focus
            vm.FokusPlus();
            Assert.Equal(new short[] { 120, 120, 151 },
                Enumerable.Range(0, 3).Select(_ => BitConverter.ToInt16(Geraete.Empfange(g.Kamera, 0x57C), 4)));

            // the contrast values are written with a decimal comma, also under a dot culture
            var kultur = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                vm.IsHoherKontrast = true;
                vm.SpeichernGammakurve();
            }
            finally
            {
                CultureInfo.CurrentCulture = kultur;
            }
            var gamma = Geraete.Empfange(g.Kamera, 0x800);
            Assert.Equal(151, gamma[4 + 511]);   // (512 / 1024)^(1 / 1.2) * 1024 / 3.8

            // saved twice and closed: a later calibration reply of the camera no longer reaches it
            vm.SpeichernLichtFokus();
            vm.SpeichernLichtFokus();
            vm.Dispose();
            g.Sende(g.Kamera, 1402, 8, 90, 110, 110, 80);
            Assert.True(Geraete.Irgendwann(() => kamera.MaxFokus == 110));
            Thread.Sleep(200);
            Assert.Equal(151, vm.MaxFokus);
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
