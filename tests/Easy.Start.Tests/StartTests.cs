using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CamEasy.Hardware;
using HidLibrary;
using Xunit;
using Settings = PeripherieBus.Properties.Settings;

// CE-01 without WPF: MainViewModel's first step, new HardwareManager(), opens the bus and the joysticks.
// Global.PeripherieManagement also hands the bus to Global.State's video manager (WPF bitmaps, not
// loadable under Mono), so the bus and joystick manager are made here as Global makes them and given
// to HardwareManager's second constructor. The devices 10.10.x.y are UDP peers on 127.10.x.y (024
// setting GeraeteNetz), the Compact HD joystick is a device attached to the HidLibrary stand-in.
public class StartTests
{
    [Fact]
    public void CE01_HardwareManagerOpensBusAndJoystick_CompactHdPoweredOn()
    {
        var joystick = new HidDevice(0x0483, 0xFFDB);   // Compact HD joystick
        var written = new List<byte[]>();
        joystick.ReportWritten += r => { lock (written) written.Add(r); };
        HidDevices.Attach(joystick);

        var haspel = new UdpClient(new IPEndPoint(IPAddress.Parse("127.10.1.200"), 0));
        var frei = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var busEndPoint = new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)frei.Client.LocalEndPoint).Port);
        frei.Close();
        Settings.Default.GeraeteNetz = "127.10.0.0";
        Settings.Default.GeraetePort = ((IPEndPoint)haspel.Client.LocalEndPoint).Port;
        Settings.Default.LokalerPort = busEndPoint.Port;

        var bus = new PeripherieBus.PeripherieBus(false);
        var hwm = new HardwareManager(new Joystick.Manager.JoystickManager(bus), bus);
        try
        {
            Assert.True(hwm.JoystickManager.IsJoystickCompactHdConnected);
            Assert.True(hwm.IsCompactHd);
            Assert.False(hwm.IsEasyHd);
            // SendStromAn: output report 2 with the 48 V bit (bit 1 of byte 1)
            lock (written)
                Assert.Contains(written, r => r[0] == 0x02 && (r[1] & 0x02) != 0);

            // the bus listens: a board software report of the reel arrives
            var d = new byte[12];
            BitConverter.GetBytes((ushort)1929).CopyTo(d, 0);
            BitConverter.GetBytes((ushort)8).CopyTo(d, 2);
            BitConverter.GetBytes((short)34).CopyTo(d, 8);
            haspel.Send(d, d.Length, busEndPoint);
            for (int i = 0; i < 60 && !(hwm.PeripherieBus.PlatinenSoftwareNummern?.Count > 0); i++)
                Thread.Sleep(50);
            Assert.Equal(34, hwm.PeripherieBus.PlatinenSoftwareNummern.First().SoftwareID);
        }
        finally
        {
            hwm.JoystickManager.Close();
            hwm.PeripherieBus.Close();
            haspel.Close();
            HidDevices.Detach(joystick);
        }
    }
}
