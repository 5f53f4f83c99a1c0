/*
 * Test fixture that sets up the bus against two UDP peers playing the reel and the camera. It also
 * gives helpers to send 12-byte frames from a peer, wait for a frame of a given id, and poll a
 * condition.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Bus = PeripherieBus.PeripherieBus;
using Settings = PeripherieBus.Properties.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The devices 10.10.x.y are played by UDP peers on 127.10.x.y (024 setting GeraeteNetz), so every
// frame 007 sends stays on this machine. The bus and joystick manager are made as
// Global.PeripherieManagement / JoystickManagement do; HardwareManager opens the bus.
public sealed class Geraete : IDisposable
{
    public readonly UdpClient Haspel;   // 10.10.1.200, reel / Easy HD base unit
    public readonly UdpClient Kamera;   // 10.10.5.50
    public readonly IPEndPoint BusEndPoint;
    public readonly Bus Bus;
    public readonly Joystick.Manager.JoystickManager Joysticks;

    public Geraete()
    {
        // The reel binds an OS-chosen port, and the camera reuses that port on its own address,
        // since one GeraetePort serves all devices.
        Haspel = Peer("127.10.1.200", 0);
        int port = ((IPEndPoint)Haspel.Client.LocalEndPoint).Port;
        Kamera = Peer("127.10.5.50", port);

        // Binding port 0 and closing again yields a free loopback port number for the bus's own
        // endpoint.
        var frei = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        BusEndPoint = new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)frei.Client.LocalEndPoint).Port);
        frei.Close();

        Settings.Default.GeraeteNetz = "127.10.0.0";
        Settings.Default.GeraetePort = port;
        Settings.Default.LokalerPort = BusEndPoint.Port;

        Bus = new Bus(false);
        Joysticks = new Joystick.Manager.JoystickManager(Bus);
    }

    public void Dispose()
    {
        Joysticks.Close();
        Bus.Close();
        Haspel.Close();
        Kamera.Close();
    }

    public static UdpClient Peer(string address, int port)
    {
        var peer = new UdpClient(new IPEndPoint(IPAddress.Parse(address), port));
        // Receive then throws a SocketException after three seconds without a datagram, so it does
        // not block for good.
        peer.Client.ReceiveTimeout = 3000;
        return peer;
    }

    public void Sende(UdpClient von, ushort id, ushort len, params short[] p)
    {
        // Frame layout: id at 0, length at 2, and up to four int16 parameters at 4, 6, 8 and 10.
        // Unused parameters stay zero, and a fifth would not fit the 12 bytes.
        var d = new byte[12];
        BitConverter.GetBytes(id).CopyTo(d, 0);
        BitConverter.GetBytes(len).CopyTo(d, 2);
        for (int i = 0; i < p.Length; i++)
            BitConverter.GetBytes(p[i]).CopyTo(d, 4 + 2 * i);
        von.Send(d, d.Length, BusEndPoint);
    }

    public static byte[] Empfange(UdpClient peer, ushort id)
    {
        // Datagrams with another id are dropped. After 100 of them, null is returned.
        for (int i = 0; i < 100; i++)
        {
            IPEndPoint from = null;
            var d = peer.Receive(ref from);
            if (BitConverter.ToUInt16(d, 0) == id)
                return d;
        }
        return null;
    }

    public static bool Irgendwann(Func<bool> bedingung)
    {
        // Up to 60 checks are made 50 ms apart, about three seconds in all. Then the condition's
        // last value is returned.
        for (int i = 0; i < 60 && !bedingung(); i++)
            Thread.Sleep(50);
        return bedingung();
    }
}
