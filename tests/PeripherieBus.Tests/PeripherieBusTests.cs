/*
 * Opens a real PeripherieBus over UDP and a HidLibrary device list, then checks what reaches local
 * peer sockets and what the bus reports back. The constructor binds three peers on one shared port
 * at different loopback addresses, finds a free port for the bus, and writes the static settings
 * before any bus is opened. Dispose closes the bus, if one was opened, and the peers. Helpers
 * build 12-byte datagrams, wait for a datagram with a given ID, confirm that none arrives, and
 * poll a condition for about 3 s. Tests that attach HID devices detach them in finally, since the
 * device list is shared.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HidLibrary;
using PeripherieBus.Contract;
using Xunit;
using Bus = PeripherieBus.PeripherieBus;
using Settings = PeripherieBus.Properties.Settings;

// The devices 10.10.x.y are played by UDP peers on 127.10.x.y (setting GeraeteNetz), the USB
// adapters by devices attached to the HidLibrary stand-in, so nothing leaves this machine.
// The tests share the static settings and HID list, so they stay in this one class.
public class PeripherieBusTests : IDisposable
{
    /// <summary>
    /// These values are compared with the uint IP_ADDRESS of frames and events. The bus maps them
    /// onto the peers' loopback addresses through GeraeteNetz.
    /// </summary>
    private const uint Haspel = 0x0A0A01C8;      // 10.10.1.200
    private const uint Kamera = 0x0A0A0532;      // 10.10.5.50
    private const uint AlleGeraete = 0x0A0AFFFF; // 10.10.255.255

    private readonly UdpClient _haspel;
    private readonly UdpClient _kamera;
    private readonly UdpClient _wandler;         // 10.10.4.1, the analog/digital converter
    private readonly IPEndPoint _busEndPoint;
    private Bus _bus;

    public PeripherieBusTests()
    {
        // Port 0 lets the system choose a port. The other peers reuse it on their own addresses,
        // so one GeraetePort reaches every device.
        _haspel = Peer("127.10.1.200", 0);
        int port = ((IPEndPoint)_haspel.Client.LocalEndPoint).Port;
        _kamera = Peer("127.10.5.50", port);
        _wandler = Peer("127.10.4.1", port);

        // Binding to port 0 and closing again finds a port for the bus to use as its local port.
        var frei = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        _busEndPoint = new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)frei.Client.LocalEndPoint).Port);
        frei.Close();

        Settings.Default.GeraeteNetz = "127.10.0.0";
        Settings.Default.GeraetePort = port;
        Settings.Default.LokalerPort = _busEndPoint.Port;
    }

    public void Dispose()
    {
        _bus?.Close();
        _haspel.Close();
        _kamera.Close();
        _wandler.Close();
    }

    private static UdpClient Peer(string address, int port)
    {
        var peer = new UdpClient(new IPEndPoint(IPAddress.Parse(address), port));
        // A 3 s timeout makes Receive throw SocketException instead of blocking forever.
        peer.Client.ReceiveTimeout = 3000;
        return peer;
    }

    // As Global.PeripherieManagement creates the bus and HardwareManager opens it.
    private Bus OpenBus()
    {
        _bus = new Bus(false);
        Assert.True(_bus.Open());
        return _bus;
    }

    private static byte[] Datagram(ushort id, ushort len, params short[] p)
    {
        // The layout is ID at offset 0, LEN at 2 and up to four shorts from offset 4, in
        // BitConverter's machine order. For example, ID 790 is written as 16 03.
        var d = new byte[12];
        BitConverter.GetBytes(id).CopyTo(d, 0);
        BitConverter.GetBytes(len).CopyTo(d, 2);
        for (int i = 0; i < p.Length; i++)
            BitConverter.GetBytes(p[i]).CopyTo(d, 4 + 2 * i);
        return d;
    }

    private static byte[] Receive(UdpClient peer, ushort id, Func<byte[], bool> match = null)
    {
        // Reads up to 50 datagrams, skipping other IDs and non-matching ones, and returns null
        // after that. A receive timeout throws instead.
        for (int i = 0; i < 50; i++)
        {
            IPEndPoint from = null;
            var d = peer.Receive(ref from);
            if (BitConverter.ToUInt16(d, 0) == id && (match == null || match(d)))
                return d;
        }
        return null;
    }

    private static bool NothingArrives(UdpClient peer, ushort id)
    {
        peer.Client.ReceiveTimeout = 500;
        try
        {
            // Reads until the 500 ms timeout throws. Any datagram with the given ID returns false
            // first.
            while (true)
            {
                IPEndPoint from = null;
                if (BitConverter.ToUInt16(peer.Receive(ref from), 0) == id)
                    return false;
            }
        }
        catch (SocketException)
        {
            return true;
        }
    }

    private static bool Eventually(Func<bool> condition)
    {
        // Polls up to 60 times at 50 ms, then checks once more, so a condition met at the very end
        // still passes.
        for (int i = 0; i < 60 && !condition(); i++)
            Thread.Sleep(50);
        return condition();
    }

    [Fact]
    public void HW01_OpenSendReceiveClose()
    {
        var bus = OpenBus();
        var rx = new BlockingCollection<CANMsgEx>();
        bus.ReceivedCanMsgEx += m => rx.Add(m);

        bus.SendToCan(new CANMsg(Haspel, 0x123, 4, 1, 2, 3, 4, 0, 0, 0, 0));
        // 0x123 arrives as 23 01, then LEN 4 and 0, the four data bytes and zero padding to 12
        // bytes.
        Assert.Equal(new byte[] { 0x23, 0x01, 4, 0, 1, 2, 3, 4, 0, 0, 0, 0 }, Receive(_haspel, 0x123));

        // battery frame from the reel: voltage, current, charge
        _haspel.Send(Datagram(790, 6, 24100, 1500, 87), 12, _busEndPoint);
        Assert.True(rx.TryTake(out var ex, 3000));
        // The event carries the device address, not the loopback address the datagram actually
        // came from.
        Assert.Equal(Haspel, ex.IP_ADDRESS);
        Assert.True(Eventually(() => bus.AkkuRenveno?.Spannung == 24100));

        bus.Close();
        bus.SendToCan(new CANMsg(Haspel, 0x124, 0, 0, 0, 0, 0, 0, 0, 0, 0));
        // After Close, sending produces no datagram.
        Assert.True(NothingArrives(_haspel, 0x124));
    }

    [Fact]
    public void Routing_AllDevicesGoToUsbAndKnownSendersAndConverter_IpZeroOnlyToUsb()
    {
        var adapter = new HidDevice(0x0483, 0xFFFE);
        var usb = new BlockingCollection<byte[]>();
        adapter.ReportWritten += r => usb.Add(r);
        // The adapter is attached before the bus opens, so Open can find it.
        HidDevices.Attach(adapter);
        try
        {
            var bus = OpenBus();
            _haspel.Send(Datagram(7, 0), 12, _busEndPoint);   // the reel is now a known sender
            // The pause gives the bus time to register the reel as a sender before the broadcast.
            Thread.Sleep(300);

            bus.SendToCan(new CANMsg(AlleGeraete, 0x125, 0, 0, 0, 0, 0, 0, 0, 0, 0));
            Assert.NotNull(Receive(_haspel, 0x125));
            Assert.NotNull(Receive(_wandler, 0x125));
            Assert.True(usb.TryTake(out var report, 3000));
            // After bytes 0 and 0xFF the report holds ID 0x125 as 25 01 and LEN 0.
            Assert.Equal(new byte[] { 0, 0xFF, 0x25, 0x01, 0 }, report.Take(5).ToArray());

            bus.SendToCan(new CANMsg(0, 0x126, 0, 0, 0, 0, 0, 0, 0, 0, 0));
            Assert.True(usb.TryTake(out report, 3000));
            Assert.Equal(0x26, report[2]);
            // Address 0 goes only to the USB adapter and not to any UDP peer.
            Assert.True(NothingArrives(_haspel, 0x126));
        }
        finally
        {
            HidDevices.Detach(adapter);
        }
    }

    [Fact]
    public void HW17_ServiceFramesFrom007()
    {
        var bus = OpenBus();
        var infos = new BlockingCollection<BetriebsstundenInfo>();
        bus.BetriebsstundenInfoReceived += i => infos.Add(i);

        // board ID 12 / revision 3 (PlatinenRevisionIDProgrammierenViewModel)
        var idRev = new CANMsg(8) { IP_ADDRESS = Haspel, P0 = 12, P1 = 3, ID = 0x602 };
        bus.SendToCan(idRev);
        // The initializer's ID and data come out as 02 06, LEN 8, then 12 and 3 as little-endian
        // shorts.
        Assert.Equal(new byte[] { 0x02, 0x06, 8, 0, 12, 0, 3, 0, 0, 0, 0, 0 }, Receive(_haspel, 0x602));

        // operating hours (PlatinenBetriebsstundenViewModel): request to all, answer ID 6
        bus.SendToCan(new CANMsg(0xA0AFFFF, 4, 0, 0, 0, 0, 0, 0, 0, 0, 0));
        Assert.NotNull(Receive(_wandler, 4));
        _haspel.Send(Datagram(6, 8, 1, 10464, 1234, 1), 12, _busEndPoint);
        Assert.True(infos.TryTake(out var info, 3000));
        // The hour count is composed from 16-bit words, here 1 × 65536 + 1234.
        Assert.Equal(65536u + 1234u, info.Betriebsstunden);
        Assert.Equal((IP_Devices)Haspel, info.IpAdresse);

        // reel table (HaspelProgrammierenViewModel): 128 bytes in one datagram
        var tabelle = Enumerable.Range(0, 128).Select(i => (byte)i).ToArray();
        bus.SendToCan(new CANMsg(128) { ID = 0x801, UseUdpMax = true, IP_ADDRESS = Haspel, DATA = tabelle });
        var d = Receive(_haspel, 0x801);
        // With UseUdpMax the datagram is the 4-byte header plus the 128 data bytes, with no fixed
        // 12-byte size.
        Assert.Equal(4 + 128, d.Length);
        Assert.Equal(tabelle, d.Skip(4).ToArray());

        // gamma curve (KameraEinstellungenViewModel): 1024 bytes to the camera
        var gamma = Enumerable.Range(0, 1024).Select(i => (byte)(i / 4)).ToArray();
        bus.SendToCan(new CANMsg(8) { ID = 0x800, LEN = 1024, UseUdpMax = true, DATA = gamma, IP_ADDRESS = Kamera });
        d = Receive(_kamera, 0x800);
        // 00 08 is ID 0x800 and 00 04 is LEN 1024, both little-endian.
        Assert.Equal(new byte[] { 0x00, 0x08, 0x00, 0x04 }, d.Take(4).ToArray());
        Assert.Equal(gamma, d.Skip(4).ToArray());
    }

    [Fact]
    public void HW21_PictureLost_ClearsStateSwitches96VOffAndStartsConverterWatchdog()
    {
        var adapter = new HidDevice(0x0483, 0xFFFE);
        var usb = new BlockingCollection<byte[]>();
        adapter.ReportWritten += r => usb.Add(r);
        HidDevices.Attach(adapter);
        // sees the watchdog's ICMP echo requests to the converter (127.10.4.1)
        var icmp = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
        icmp.Bind(new IPEndPoint(IPAddress.Parse("127.10.4.1"), 0));
        icmp.ReceiveTimeout = 3000;
        try
        {
            var bus = OpenBus();
            // version reply of a CamRover builds crawler and camera; the converter announces itself
            _haspel.Send(Datagram(1943, 8, 0, 11963), 12, _busEndPoint);
            _wandler.Send(Datagram(1931, 8), 12, _busEndPoint);
            Assert.True(Eventually(() => bus.KameraRenveno != null && bus.IsDigitalAnalogWandler));
            // The picture must be seen once before losing it can trigger the reset.
            bus.ChangeBildStatus(true);

            bus.ChangeBildStatus(false);

            Assert.Null(bus.KameraRenveno);
            Assert.Null(bus.FahrwagenRenveno);
            Assert.Equal(CCanBus.RenvenoKameras.UNKNOWN, bus.LastKameraArtNr);
            // 96 V off (0x320, 4, 0) to the USB adapter and, while the converter is there, to it
            byte[] report = null;
            // Report bytes 2 and 3 hold ID 0x320, byte 5 is P0 = 4 and byte 7 is P1 = 0.
            Assert.True(Eventually(() => usb.TryTake(out report) && report[2] == 0x20 && report[3] == 0x03 && report[5] == 4 && report[7] == 0));
            Assert.NotNull(Receive(_wandler, 0x320, d => d[4] == 4 && d[6] == 0));

            var buffer = new byte[1500];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            int n = icmp.ReceiveFrom(buffer, ref from);
            // The low nibble of the first IP header byte times 4 is where the ICMP header starts.
            // Type 8 is an echo request.
            Assert.Equal(8, buffer[(buffer[0] & 0x0F) * 4]);   // echo request
            Assert.True(bus.IsDigitalAnalogWandler);           // the converter answered
        }
        finally
        {
            icmp.Close();
            HidDevices.Detach(adapter);
        }
    }

    [Fact]
    public void HW08_UsbMeterCounterReportGivesMeters()
    {
        var zaehler = new HidDevice(0x0483, 0xFFF1);
        HidDevices.Attach(zaehler);
        try
        {
            var bus = OpenBus();
            bus.CreateStationierung();
            Assert.NotNull(bus.Stationierung);

            // frame 0x706 with 1234 (12.34 m) as int32 big-endian
            zaehler.FeedReport(new byte[] { 0, 0, 0x06, 0x07, 4, 0x00, 0x00, 0x04, 0xD2, 0, 0, 0, 0 });

            // The report holds ID 0x706 as 06 07, LEN 4, then 00 00 04 D2, which is 1234
            // big-endian, or 12.34 m.
            Assert.True(Eventually(() => bus.Stationierung.StationierungMeter == 12.34M));
        }
        finally
        {
            HidDevices.Detach(zaehler);
        }
    }

    [Fact]
    public void ExternalMeterCountingReportAddsPulsesAndResets()
    {
        var extern_ = new HidDevice(0x0483, 0xFFFD);
        HidDevices.Attach(extern_);
        try
        {
            var bus = OpenBus();
            bus.CreateStationierung();
            // With this adapter attached, CreateStationierung yields the external meter counting
            // type.
            var st = Assert.IsType<StationierungExterneMeterzaehlung>(bus.Stationierung);
            st.ExtMeterzRadUmfang = 100;   // wheel of pi/1 m ...
            st.ExtMeterzPulseProU = 100;   // ... and 100 pulses per turn

            extern_.FeedReport(new byte[] { 3, 50, 0 });   // 50 pulses
            // 50 of 100 pulses is half a turn, and the expected 1.5708 is π/2.
            Assert.True(Eventually(() => Math.Abs(st.StationierungMeter - 1.5708M) < 0.001M));

            // A report with byte 2 set to 1 clears the count back to 0.
            extern_.FeedReport(new byte[] { 3, 0, 1 });    // reset
            Assert.True(Eventually(() => st.StationierungMeter == 0));
        }
        finally
        {
            HidDevices.Detach(extern_);
        }
    }
}
