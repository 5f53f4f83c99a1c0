/*
 * Drives a camera firmware update from end to end. HardwareUpdateInfo picks up a .bin file, and
 * HardwareUpdateViewModel sends it over the bus. A background task plays the camera's boot loader
 * on a UDP peer, collecting every data packet and answering each with Adler-32 sums.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CamEasy;
using CamEasy.Hardware;
using CamEasy.ViewModels;
using PeripherieBus.Contract;
using PeripherieBus.Contract.HardwareUpdate;
using Xunit;

// CE-30: firmware update of a camera board over the bus, as MainViewModel.UpdateKamera starts it.
public class FirmwareJobTests : IDisposable
{
    private readonly string _ordner = Path.Combine(Path.GetTempPath(), "EasyJobs_" + Guid.NewGuid().ToString("N"));

    public FirmwareJobTests()
    {
        Directory.CreateDirectory(_ordner);
    }

    public void Dispose()
    {
        Directory.Delete(_ordner, true);
    }

    [Fact]
    public void CE30_FirmwareUpdateOverTheBusEndsInSuccess()
    {
        // 1500 bytes of i * 7 truncated to a byte give a non-uniform image, so misordered or
        // shifted data would show.
        var firmware = Enumerable.Range(0, 1500).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(_ordner, "32_1921_Kamera K61HD.bin"), firmware);
        var info = new HardwareUpdateInfo();
        info.LoadHardwareUpdateFiles(_ordner);
        // Revision 1920 on the board against 1921 in the file name makes the file an available
        // update.
        var datei = info.CheckUpdateVerfügbar(new PlatinenSoftwareNummer { SoftwareID = 32, SoftwareRevision = 1920, IpAdresse = (IP_Devices)0x0A0A0532 });
        Assert.Equal(1921, datei.SoftwareRevision);

        using (var g = new Geraete())
        {
            Assert.True(g.Bus.Open());
            var empfangen = new System.Collections.Generic.List<byte>();
            // the camera's boot loader: acknowledges the start and answers each packet with its checksums
            var kamera = Task.Run(() =>
            {
                var init = Geraete.Empfange(g.Kamera, 0);
                Assert.Equal(32, BitConverter.ToInt16(init, 6));
                g.Sende(g.Kamera, 0, 8);
                // The loop expects exactly three 1024-byte packets. If one is missing, Empfange's
                // receive times out and the task fails.
                for (int paket = 0; paket < 3; paket++)
                {
                    var d = Geraete.Empfange(g.Kamera, 7);
                    var daten = d.Skip(6).Take(1024).ToArray();
                    empfangen.AddRange(daten);
                    uint s1 = 1, s2 = 0;
                    // Adler-32 sums of the packet data. The reply echoes the int16 at offset 4 of
                    // the packet, with both sums cut to 16 bits.
                    foreach (var b in daten) { s1 = (s1 + b) % 65521; s2 = (s2 + s1) % 65521; }
                    g.Sende(g.Kamera, 7, 8, BitConverter.ToInt16(d, 4), (short)(ushort)s1, (short)(ushort)s2);
                }
            });

            var update = new HardwareUpdateViewModel(g.Bus, Global.State.LiveVideoProviderManager, new UpdateFileProgress(datei));
            // Wait rethrows an assertion failure from the task. A false result means the boot
            // loader did not finish within ten seconds.
            Assert.True(kamera.Wait(10000));
            Assert.True(Geraete.Irgendwann(() => update.CanOk));
            update.Dispose();

            // The 1500 firmware bytes must be followed by 0xFF up to the 3072 bytes of three
            // packets.
            Assert.Equal(firmware, empfangen.Take(1500));
            Assert.All(empfangen.Skip(1500), b => Assert.Equal(0xFF, b));
            Assert.Equal(3 * 1024, empfangen.Count);
        }
    }
}
