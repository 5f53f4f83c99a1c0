using System;
using System.Collections.Generic;
using System.Net;
using PeripherieBus.Contract;
using Xunit;
using static TestBus;

public class BusCoreTests
{
    [Fact]
    public void HW03_TelemetryFramesBecomeCrawlerState()
    {
        var bus = new TestBus();
        // version reply of a CamRover (article 11963) builds crawler and camera
        bus.ProcessMsg(Frame(1943, 8, 0, 11963));
        var camRover = Assert.IsType<FahrwagenRenveno>(bus.FahrwagenRenveno);
        Assert.Same(camRover, bus.KameraRenveno);

        bus.ProcessMsg(Frame(769, 8, -35, 0, 0, 0));
        Assert.Equal(-3.5m, bus.FahrwagenRenveno.Neigung);

        bus.ProcessMsg(Frame(1790, 6, 215, 1013, 0));
        Assert.Equal(1013.0, bus.KameraInnendruck.InnendruckMBarAkt);

        // head direction (x, y, z): straight sideways is a pan of 90 degrees
        bus.ProcessMsg(Frame(1795, 8, 0, 100, 0, 1));
        Assert.Equal(90.0, camRover.SchwenkWinkel, 6);
    }

    [Fact]
    public void HW03_CameraTemperatureOnlyK61HDIsCorrectedAbove20Degrees()
    {
        // address reply 1931 from the camera's IP builds the HD camera, then climate 1790 (tenths)
        double TemperaturNach1790(IP_Devices kamera)
        {
            var bus = new TestBus();
            var adresse = Frame(1931, 8);
            adresse.IP_ADDRESS = (uint)kamera;
            bus.ProcessMsg(adresse);
            bus.ProcessMsg(Frame(1790, 6, 300, 0, 455));
            Assert.Equal(45.5, bus.KameraFeuchtigkeit.Feuchtigkeit, 6);
            return bus.KameraTemperatur.Temperatur;
        }

        Assert.Equal(30.0, TemperaturNach1790(IP_Devices.K35_HD), 6);
        Assert.Equal(26.25, TemperaturNach1790(IP_Devices.K61_HD), 6);
    }

    [Fact]
    public void HW04_CameraLightAndFocusFrames()
    {
        // analog K70 (version reply 1943): 0x50B light (P0 = 2) / focus (P0 = 1), broadcast
        var bus = new TestBus();
        bus.ProcessMsg(Frame(1943, 8, 0, 5629));
        bus.Sent.Clear();
        bus.KameraLicht.SetLicht(80, false);
        bus.KameraFocus.SetFocusPosition(120, false);
        Assert.Equal(new[] { "0B05 0400 0200 5000 0000 0000", "0B05 0400 0100 7800 0000 0000" },
            bus.Sent.ConvertAll(m => Hex(m.RawDataUDP2)));

        // HD K35 (address reply 1931 from 10.10.5.35): 0x513 focus + brightness to the camera
        var busHD = new TestBus();
        var adresse = Frame(1931, 8);
        adresse.IP_ADDRESS = (uint)IP_Devices.K35_HD;
        busHD.ProcessMsg(adresse);
        busHD.Sent.Clear();
        busHD.KameraLicht.SetLicht(60, false);
        // the camera's own timers may send in between: take the 0x513 frame
        var licht = busHD.Sent.Find(m => m.ID == 0x513);
        Assert.Equal("1305 0400 6400 3C00 0000 0000", Hex(licht.RawDataUDP2));
        Assert.Equal("10.10.5.35", CANMsg.GetIPAddressFromInt(licht.IP_ADDRESS).ToString());
    }

    private static string Hex(byte[] raw)
    {
        var text = BitConverter.ToString(raw).Replace("-", "");
        var groups = new List<string>();
        for (int i = 0; i < text.Length; i += 4)
            groups.Add(text.Substring(i, 4));
        return string.Join(" ", groups);
    }

    [Fact]
    public void HW06_ShutdownFrameRaisesSystemHerunterfahren()
    {
        var bus = new TestBus();
        var senders = new List<object>();
        bus.SystemHerunterfahren += (s, e) => senders.Add(s);

        // the shutdown frame the 001 builder sends (0x320 = 800, (1, 0)) and the delayed variant (1, 2)
        bus.ProcessMsg(bus.CanMessageProvider.GetShutdownMessage());
        bus.ProcessMsg(Frame(800, 4, 1, 2));
        // power frames (4, on) / (2, on) are not a shutdown
        bus.ProcessMsg(bus.CanMessageProvider.Get96VStromMessage(true));
        bus.ProcessMsg(bus.CanMessageProvider.GetStromGrundgerätMessage(false));

        Assert.Equal(new object[] { false, true }, senders);
    }

    [Fact]
    public void HW07_BatteryFramesFillAkkuRenveno()
    {
        var bus = new TestBus();
        int akkuChanged = 0, warnungen = 0, fehler = 0;
        int[] werte = null;
        bus.AkkuChanged += (s, e) => akkuChanged++;

        bus.ProcessMsg(Frame(795, 2, 9000)); // ignored: no battery yet
        bus.ProcessMsg(Frame(790, 6, 24100, 1500, 87));
        bus.AkkuRenveno.AkkuChanged += (a, b, c, d, e, f) => werte = new[] { a, b, c, d, e, f };
        bus.AkkuRenveno.AkkuShowWarnung += () => warnungen++;
        bus.AkkuRenveno.AkkuShowError += () => fehler++;
        bus.ProcessMsg(Frame(790, 6, 23900, 1400, 86));
        bus.ProcessMsg(Frame(795, 2, 9000));
        bus.ProcessMsg(Frame(800, 4, 3, 0));
        bus.ProcessMsg(Frame(800, 4, 3, 2));

        Assert.Equal(1, akkuChanged);
        Assert.Equal(new[] { 23900, 1400, 86, -1, -1, -1 }, werte);
        Assert.Equal(9000, bus.AkkuRenveno.MaxKapazität);
        Assert.Equal(1, warnungen);
        Assert.Equal(1, fehler);
    }

    [Fact]
    public void ParametersBeyondLenAreZero()
    {
        var bus = new TestBus();
        bus.ProcessMsg(Frame(790, 8, 24000, 1500, 80, 7));
        // LEN 2 covers P0 only; P1 and P2 arrive as 0 although the bytes are set
        bus.ProcessMsg(Frame(790, 2, 22000, 1500, 80));
        Assert.Equal(22000, bus.AkkuRenveno.Spannung);
        Assert.Equal(0, bus.AkkuRenveno.Strom);
        Assert.Equal(0, bus.AkkuRenveno.KapazitätGesamt);
    }

    [Fact]
    public void UdpDatagramLayoutRoundTrips()
    {
        var msg = new CANMsg(8) { ID = 0x50A, LEN = 6, P0 = 1, P1 = -300, P2 = 0x1234, IP_ADDRESS = 0x0A0A0401 };
        byte[] raw = msg.RawDataUDP2;

        // read back the way UDPListener does: ID and LEN little-endian, then the 8 data bytes
        var back = new CANMsg(CANMsg.GetIntFromIPAdress(IPAddress.Parse("10.10.4.1")),
            BitConverter.ToUInt16(raw, 0), BitConverter.ToUInt16(raw, 2),
            raw[4], raw[5], raw[6], raw[7], raw[8], raw[9], raw[10], raw[11]);

        Assert.Equal(12, raw.Length);
        Assert.Equal(new object[] { (ushort)0x50A, (ushort)6, (short)1, (short)-300, (short)0x1234, 0x0A0A0401u },
            new object[] { back.ID, back.LEN, back.P0, back.P1, back.P2, back.IP_ADDRESS });
        Assert.Equal("10.10.4.1", CANMsg.GetIPAddressFromInt(back.IP_ADDRESS).ToString());
    }

    [Fact]
    public void UdpMaxPacketCarriesLenDataBytes()
    {
        // firmware packet: offset parameter then 1024 bytes from DATA[2]
        var msg = new CANMsg(1026) { ID = 7, UseUdpMax = true };
        msg.SetParameter(0, 0x0102);
        msg.DATA[2] = 0xAA;
        msg.DATA[1025] = 0xBB;

        byte[] raw = msg.RawDataUDPMax;
        Assert.Equal(4 + 1026, raw.Length);
        Assert.Equal(new byte[] { 7, 0, 0x02, 0x04, 0x02, 0x01, 0xAA }, new[] { raw[0], raw[1], raw[2], raw[3], raw[4], raw[5], raw[6] });
        Assert.Equal(0xBB, raw[1029]);
    }
}
