/*
 * Drives PushBuddyManager against a UDP socket on loopback that plays the PushBuddy, with its
 * network registered through WlanHost and picked from a SimpleWifi scan. Each test connects
 * through Connect and waits for ConnectionResult. It then reads the manager's ASCII datagrams with
 * ReceiveUntil and answers with 18-byte replies sent to the endpoint that last wrote.
 * Settings.Default and WlanHost are static, so the constructor rewrites the settings for every
 * test, and each test disconnects and disposes its manager before the next one starts.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PushBodyManager;
using PushBodyManager.Properties;
using SimpleWifi;
using Xunit;

// The PushBuddy is played by a UDP peer on 127.0.0.1 and its WLAN by the SimpleWifi stand-in.
// All tests share the static WLAN, so they stay in this one class (run one after another).
public class PushBuddyManagerTests : IDisposable
{
    private readonly UdpClient _peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    private IPEndPoint _manager;

    /// <summary>
    /// xunit builds a new instance per test, so each test gets its own free peer port. Local port 0
    /// lets the manager's socket take any free port, which is learned later from the sender of its
    /// datagrams.
    /// </summary>
    public PushBuddyManagerTests()
    {
        Settings.Default.PushBuddyIpAdresse = "127.0.0.1";
        Settings.Default.PushBuddyPort = ((IPEndPoint)_peer.Client.LocalEndPoint).Port;
        Settings.Default.PushBuddyLokalerPort = 0;
        // Five seconds per Receive: if the manager stays silent, ReceiveUntil throws
        // SocketException instead of hanging.
        _peer.Client.ReceiveTimeout = 5000;
    }

    public void Dispose()
    {
        _peer.Close();
    }

    // As DigitalVorschubManager creates it; the PushBuddy is picked from the WLAN scan.
    private static (PushBuddyManager, BlockingCollection<bool>) Connect(string ssid, string key)
    {
        WlanHost.AddNetwork(ssid, 80, key);
        var manager = new PushBuddyManager(false, false);
        var results = new BlockingCollection<bool>();
        // Subscribed before ConnectPushBuddy, so a result raised right away is still queued for
        // TryTake.
        manager.ConnectionResult += r => results.Add(r);
        var ap = new Wifi().GetAccessPoints(true).Single(a => a.Name == ssid);
        manager.ConnectPushBuddy(new PushBuddyWlan(ap.Name, ap.Name, ap));
        return (manager, results);
    }

    /// <summary>
    /// Polls at most 100 times at 50 ms, about five seconds, then checks once more so that a
    /// condition met during the last sleep still counts.
    /// </summary>
    private static bool Eventually(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            System.Threading.Thread.Sleep(50);
        return condition();
    }

    /// <summary>
    /// Skips up to 200 datagrams, since the manager repeats its messages. It records each sender so
    /// replies reach the manager's own port, and returns null if none matches.
    /// </summary>
    private string ReceiveUntil(Func<string, bool> match)
    {
        for (int i = 0; i < 200; i++)
        {
            IPEndPoint from = null;
            var text = Encoding.ASCII.GetString(_peer.Receive(ref from));
            _manager = from;
            if (match(text))
                return text;
        }
        return null;
    }

    [Fact]
    public void HW18_KeyFromSsid_SpeedAndSettingsReachPeer_ReplyUpdatesValues()
    {
        var (manager, results) = Connect("PUSHBUDDY_1234", "10001234");
        try
        {
            Assert.True(results.TryTake(out var ok, 5000) && ok);

            manager.SetGeschwindigkeit(-250);
            // -250 goes out as a sign and four zero-padded digits.
            Assert.NotNull(ReceiveUntil(t => t == "0,-0250,0,0"));

            manager.SendSchlupfFaktor = 12;
            Assert.NotNull(ReceiveUntil(t => t == "3,0012,0000"));

            var stationierung = new BlockingCollection<decimal>();
            manager.StationierungChanged += s => stationierung.Add(s);
            var reply = new byte[18];
            reply[0] = 192;                    // 19.2 V
            reply[1] = 0x04; reply[2] = 0xD2;  // 1234 -> 12.34 m
            reply[17] = 0x01;                  // connection confirmed
            // Byte 0 holds tenths of a volt, bytes 1 and 2 a big-endian count of centimetres, and
            // byte 17 the confirmation flag; all other bytes stay zero.
            _peer.Send(reply, reply.Length, _manager);

            Assert.True(stationierung.TryTake(out var meter, 5000));
            Assert.Equal(12.34M, meter);
            Assert.Equal(19.2, manager.AkkuVoltage, 3);
            Assert.True(manager.IsConnectConfirmed);
            // The number equals the digits of the SSID passed to Connect.
            Assert.Equal("1234", manager.PushBuddyNummer);
        }
        finally
        {
            manager.DisconnectPushBuddy();
            manager.Dispose();
        }
    }

    [Fact]
    public void LowBatteryReplyRaisesTheWarning()
    {
        var (manager, results) = Connect("PUSHBUDDY_4321", "10004321");
        try
        {
            Assert.True(results.TryTake(out var ok, 5000) && ok);
            // Waiting for a speed message first sets _manager, which the reply below needs as its
            // target.
            Assert.NotNull(ReceiveUntil(t => t.StartsWith("0,")));

            var stationierung = new BlockingCollection<decimal>();
            manager.StationierungChanged += s => stationierung.Add(s);
            var reply = new byte[18];
            reply[0] = 180;                    // 18.0 V, below the 18.7 V warning
            reply[1] = 0x00; reply[2] = 0x64;  // 100 -> 1.00 m
            _peer.Send(reply, reply.Length, _manager);

            Assert.True(stationierung.TryTake(out var meter, 5000));
            Assert.Equal(1.00M, meter);
            Assert.True(manager.AkkuWarnung);
        }
        finally
        {
            manager.DisconnectPushBuddy();
            manager.Dispose();
        }
    }

    [Fact]
    public void CE23_ConnectAndDisconnect_LeavesWlanAndStopsSending()
    {
        var (manager, results) = Connect("PB815", "14000815");
        var lost = new BlockingCollection<bool>();
        manager.ConnectionLost += () => lost.Add(true);

        Assert.True(results.TryTake(out var ok, 5000) && ok);
        Assert.True(Eventually(() => manager.IsConnected));
        Assert.Equal("PB815", WlanHost.ConnectedNetwork);
        Assert.NotNull(ReceiveUntil(t => t.StartsWith("0,")));

        manager.DisconnectPushBuddy();

        Assert.False(manager.IsConnected);
        Assert.True(lost.TryTake(out _, 5000));
        Assert.Null(WlanHost.ConnectedNetwork);
        Assert.True(Eventually(() => manager.ConnectedPushBuddy == null));
        _peer.Client.ReceiveTimeout = 300;
        // Drains datagrams sent before the stop; the loop ends once 300 ms pass without one.
        while (true)
        {
            try { IPEndPoint from = null; _peer.Receive(ref from); }
            catch (SocketException) { break; }   // nothing more arrives
        }
        manager.Dispose();
    }

    [Fact]
    public void WrongWlanKey_IsRefusedAndProfileDeleted()
    {
        var (manager, results) = Connect("PUSHBUDDY#7", "07000008");
        try
        {
            // The key registered for this network is not the one the manager offers, so
            // ConnectionResult reports false and the saved profile is removed.
            Assert.True(results.TryTake(out var ok, 5000));
            Assert.False(ok);
            Assert.True(Eventually(() => !WlanHost.HasProfile("PUSHBUDDY#7")));
            Assert.False(manager.IsConnected);
        }
        finally
        {
            manager.Dispose();
        }
    }
}
