/*
 * Feeds received frames into a bus model and checks which device objects it builds: cameras,
 * crawlers, stationing counters, locator sondes and firmware update packets. It also checks which
 * frames those objects send back. DeviceTestBus extends TestBus with a lock around the sent-frame
 * list, since some device objects send later than the call that triggered them. It also picks a
 * stationing object from the last counter kind or the digital feed switch, runs macros one tick at
 * a time, and polls for frames until they arrive or time out. Tests that create objects which keep
 * sending after construction dispose them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PeripherieBus.Contract;
using PeripherieBus.Contract.CanDelegates;
using PeripherieBus.Contract.HardwareUpdate;
using PeripherieBus.Contract.MakroBefehle;
using Xunit;
using static TestBus;

/// <summary>
/// TestBus with the rest of what PeripherieBusIPConnect (024) adds around CCanBus: the stationing
/// it builds per counter kind (an analog counter as its USB listener reports a Renveno counter),
/// the digital feed switch, and the 200 ms macro tick of its time worker.
/// </summary>
public class DeviceTestBus : TestBus
{
    /// <summary>
    /// Guards the inherited Sent list. Every read and write in this class goes through it, so a
    /// test thread taking snapshots never enumerates the list while another thread adds to it.
    /// </summary>
    private readonly object _sentLock = new object();

    public override void SendToCan(CANMsg canMsg)
    {
        lock (_sentLock)
        {
            Sent.Add(canMsg);
        }
    }

    /// <summary>
    /// Returns a copy, so callers can run LINQ over it without holding the lock while sending
    /// continues.
    /// </summary>
    public CANMsg[] SentFrames()
    {
        lock (_sentLock)
        {
            return Sent.ToArray();
        }
    }

    public void ClearSent()
    {
        lock (_sentLock)
        {
            Sent.Clear();
        }
    }

    /// <summary>
    /// The digital feed switch takes priority over LastHaspelArtNr. Only when the feed is off does
    /// the counter kind choose the object. A kind outside the listed cases leaves the current
    /// object in place, yet listeners are still notified.
    /// </summary>
    public override void CreateStationierung()
    {
        if (_digitalVorschubAngeschlossen)
        {
            // The `as` cast yields null when the previous object is not a plain digital
            // stationing. In that case the new feed keeps its default address instead of
            // inheriting the reel's.
            var vorher = Stationierung as StationierungRenvenoDigital;
            var vorschub = new StationierungRenvenoDigitalVorschub(this);
            if (vorher != null)
            {
                vorschub.IPAdresse = vorher.IPAdresse;
            }

            Stationierung = vorschub;
            OnStationierungObjektChanged();
            // Returning here skips the switch below, so the feed object just created is not
            // replaced by the one the counter kind would pick.
            return;
        }

        switch (LastHaspelArtNr)
        {
            case RenvenoMeterzählungen.Keine:
                Stationierung = new StationierungRenveno();
                break;
            case RenvenoMeterzählungen.Renveno_Fahrwagen_Altes_Kabel:
                // The last offset and last reel value are passed in so counting resumes from
                // stored values. In HW08_ReelAbove2m a restored 5.00 m plus a reading of 1.00 m
                // gives 6.00 m.
                Stationierung = new StationierungRenvenoFahrwagen(_lastOffsetValue, _lastStationierungHaspel, this);
                break;
            // Both digital kinds give a plain digital stationing here. The feed variant only comes
            // from the switch above.
            case RenvenoMeterzählungen.Digital:
            case RenvenoMeterzählungen.Digital_Vorschub:
                Stationierung = new StationierungRenvenoDigital();
                break;
        }

        OnStationierungObjektChanged();
    }

    public override void SetDigitalVorschub(bool digitalVorschubAngeschlossen)
    {
        // Only a real change rebuilds. Calling again with the same value keeps the current object
        // and its counted meters.
        if (_digitalVorschubAngeschlossen != digitalVorschubAngeschlossen)
        {
            _digitalVorschubAngeschlossen = digitalVorschubAngeschlossen;
            CreateStationierung();
        }
    }

    public override void SetDigitalVorschubStationierung(decimal newStationierung)
    {
        // Outside the feed variant the value is ignored, so a plain digital or analog counter
        // cannot be set this way.
        if (Stationierung is StationierungRenvenoDigitalVorschub)
        {
            Stationierung.SetStationierungHaspel(newStationierung);
        }
    }

    /// <summary>
    /// One step of the time worker: a running macro is updated, otherwise the queue is processed.
    /// </summary>
    public void MakroTick()
    {
        if (Makro != null)
        {
            // A tick either advances the running macro or dequeues the next entry, never both. In
            // HW13 the macro ends on one tick and the DoAfterMakros callback only runs on the
            // following tick.
            UpdateMakro();
        }
        else
        {
            VerarbeiteMakro();
        }
    }

    public static CANMsg FrameVon(IP_Devices absender, ushort id, ushort len, short p0 = 0, short p1 = 0, short p2 = 0, short p3 = 0)
    {
        var msg = Frame(id, len, p0, p1, p2, p3);
        // Frame leaves IP_ADDRESS at 0. Here the sender is stamped in so the bus can tell which
        // device replied, for example an F200 reply versus a K70 HD reply to the same ID 1931.
        msg.IP_ADDRESS = (uint)absender;
        return msg;
    }

    /// <summary>
    /// Polls a fresh snapshot every 20 ms until at least anzahl frames match or timeoutMs passes.
    /// It returns whatever matched at that moment, which may be fewer or more than anzahl, so the
    /// caller's assertion reports the timeout.
    /// </summary>
    public CANMsg[] WarteAufFrames(Func<CANMsg, bool> filter, int anzahl = 1, int timeoutMs = 3000)
    {
        var ende = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        CANMsg[] gefunden;
        while ((gefunden = SentFrames().Where(filter).ToArray()).Length < anzahl && DateTime.UtcNow < ende)
        {
            Thread.Sleep(20);
        }

        return gefunden;
    }
}

public class DeviceModelTests
{
    [Fact]
    public void HW02_VersionRepliesBuildTheDeviceAndRaiseKameraChanged()
    {
        var bus = new DeviceTestBus();
        int kameraChanged = 0;
        bus.KameraChanged += (s, e) => kameraChanged++;

        // 1943: group 3, article 5629 (K70 / HR07 motor board), dated 17.04.2019
        bus.ProcessMsg(Frame(1943, 8, 3, 5629, 17 | (4 << 8), 2019));
        // The date is packed as day in the low byte and month in the high byte of P2 (17 + 4 × 256
        // = 1041), with the year in P3, which the assertion below reads back as 17 April 2019.
        Assert.IsType<KameraRenvenoK70>(bus.KameraRenveno);
        // TestBus rebuilds the camera on every KameraChanged, so one version reply gives exactly
        // one event and one new camera object.
        Assert.Equal(1, kameraChanged);
        var version = bus.VersionsInfos.Single();
        Assert.Equal(Artikelnummer.K70_HR07S_Motor, version.Artikelnummer);
        Assert.Equal(SchrittArtikelnummer.K70_HR07S_Motor, version.SchrittArtikelnummer);
        Assert.Equal(new DateTime(2019, 4, 17), version.VersionsDatum);

        // 1931 from the K70 HD address: HD swivel-head camera, calibration + 304 laser distances requested
        bus.ClearSent();
        bus.ProcessMsg(DeviceTestBus.FrameVon(IP_Devices.K70_HD, 1931, 8));
        var k70hd = Assert.IsType<KameraRenvenoK70HD>(bus.KameraRenveno);
        Assert.Equal(2, kameraChanged);
        Assert.Contains(bus.SentFrames(), m => m.ID == 0x787 && m.P0 == 304 && m.IP_ADDRESS == (uint)IP_Devices.K70_HD);

        // 1931 from F200: the HD crawler is crawler and camera at once
        bus.ProcessMsg(DeviceTestBus.FrameVon(IP_Devices.F200, 1931, 8));
        var fw = Assert.IsType<FahrwagenRenvenoHD>(bus.KameraRenveno);
        // The HD crawler is one object serving as both camera and crawler, so both properties hold
        // the same reference.
        Assert.Same(fw, bus.FahrwagenRenveno);
        k70hd.Dispose();

        // 1929 board reply of length 105 (Cyclone A5), repeated: kept once; 1944 goes to the reel list
        var platine = Frame(1929, 105, 12, 3, 34, 7);
        bus.ProcessMsg(platine);
        bus.ProcessMsg(platine);
        var nummer = bus.PlatinenSoftwareNummern.Single();
        Assert.Equal(34, nummer.SoftwareID);
        Assert.Equal(FPGA_TYP.CYCLONE_A5, nummer.FpgaTyp);
        // 1944 uses the same layout as 1929 but fills a separate list, so the reel board does not
        // mix with the camera boards.
        bus.ProcessMsg(Frame(1944, 8, 12, 3, 52, 2));
        Assert.Equal(52, bus.PlatinenSoftwareNummernHaspel.Single().SoftwareID);
    }

    [Fact]
    public void HW02_LaserBitTurnsK70IntoK70LAndVariantArticlesMapToTheirStep()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(Frame(1943, 8, 3, 5629));
        // Before any 1805 frame the article number alone yields the plain K70, which has no laser
        // measurement.
        Assert.False(bus.KameraRenveno is IKameraLasermessung);

        // 1805 bit 1: the same type number is the laser variant
        bus.ProcessMsg(Frame(1805, 2, 1));
        Assert.IsType<KameraRenvenoK70L>(bus.KameraRenveno);

        // a variant article maps to the step number of its board, an unknown one to itself
        Assert.Equal((int)SchrittArtikelnummer.CamFlex_Motor, new VersionsInfo(Frame(1943, 8, 0, (short)Artikelnummer.CamFlex_Motor_0031)).ArtNr);
        Assert.Equal(4711, new VersionsInfo(Frame(1943, 8, 0, 4711)).ArtNr);
    }

    [Fact]
    public void HW05_CrawlerDriveAndLiftFrames()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(Frame(1943, 8, 0, 11963));
        var camRover = Assert.IsType<FahrwagenRenveno>(bus.FahrwagenRenveno);
        bus.ClearSent();

        // forward at 50 %: 3 mm/s per percent on both sides, wheel diameter 125 mm
        camRover.SetMillimeterProSekundeY(50);
        // P0 and P1 are the two side speeds: 50 % × 3 = 150 mm/s each. P2 carries the wheel
        // diameter of 125 mm.
        var fahren = bus.SentFrames().Last(m => m.ID == 0x203);
        Assert.Equal(new short[] { 150, 150, 125 }, new[] { fahren.P0, fahren.P1, fahren.P2 });

        // steering right takes a quarter of the speed off the right side
        camRover.SetMillimeterProSekundeX(50);
        fahren = bus.SentFrames().Last(m => m.ID == 0x203);
        // A quarter of 150 is 37.5, so P0 becomes 112.5, stored as 112. P1 keeps 150.
        Assert.Equal(new short[] { 112, 150 }, new[] { fahren.P0, fahren.P1 });

        // lift arm to the middle of a 300 mm pipe: angle (tenths) and diameter
        bus.ClearSent();
        var winkel = camRover.SetHubarmRohrmitte(300);
        // The returned angle is sent in tenths of a degree, so the assertion scales it the same
        // way and truncates with the short cast.
        Assert.Contains(bus.SentFrames(), m => m.ID == 0x20D && m.P0 == (short)(winkel * 10));
        Assert.Contains(bus.SentFrames(), m => m.ID == 0x20E && m.P0 == 300);

        // camera head: raw joystick 0x20C, absolute head direction 0x20F
        camRover.SetMove(10, -20);
        Assert.Contains(bus.SentFrames(), m => m.ID == 0x20C && m.P0 == 10 && m.P1 == -20);
        camRover.SetMoveAbsolute(0, 50);
        Assert.Contains(bus.SentFrames(), m => m.ID == 0x20F);

        // the HD crawler drives with the same frame, addressed to F200
        var hdBus = new DeviceTestBus();
        hdBus.ProcessMsg(DeviceTestBus.FrameVon(IP_Devices.F200, 1931, 8));
        hdBus.ClearSent();
        hdBus.FahrwagenRenveno.SetMillimeterProSekundeY(-20);
        fahren = hdBus.SentFrames().Single(m => m.ID == 0x203);
        // −20 % × 3 = −60. The sign carries reverse travel in the same frame.
        Assert.Equal(-60, fahren.P0);
        // The HD crawler's frame is addressed to its own IP instead of 0.
        Assert.Equal((uint)IP_Devices.F200, fahren.IP_ADDRESS);
    }

    [Fact]
    public void HW05_TempomatHoldsSpeedUntilTheStickIsPulledBack()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(Frame(1943, 8, 0, 11963));
        var fw = bus.FahrwagenRenveno;

        fw.SetMillimeterProSekundeY(60);
        fw.SetTempomat();
        Assert.True(fw.IsTempomat);

        // releasing the stick keeps the speed, pulling it back stops the crawler
        fw.SetMillimeterProSekundeY(0);
        // With the cruise control on, a stick value of 0 keeps sending the held 60 % × 3 = 180.
        Assert.Equal(180, bus.SentFrames().Last(m => m.ID == 0x203).P0);
        fw.SetMillimeterProSekundeY(-30);
        Assert.False(fw.IsTempomat);
        // Any negative stick value cancels the cruise control and sends 0, not −90, so the crawler
        // stops instead of reversing.
        Assert.Equal(0, bus.SentFrames().Last(m => m.ID == 0x203).P0);
    }

    [Fact]
    public void HW05_ZoomingOutPastTheDigitalZoomTakesOnlyTheRestFromTheAnalogZoom()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(Frame(1943, 8, 0, 11963));
        var camRover = Assert.IsType<FahrwagenRenveno>(bus.FahrwagenRenveno);

        // analog zoom up to 100, then 20 more digital
        camRover.SetZoom((short)100);
        camRover.SetZoom((short)20);
        var zoom = bus.SentFrames().Last(m => m.ID == 0x20B);
        // P0 is the analog zoom and P1 the total with the digital part: 100 + 20 = 120.
        Assert.Equal(new short[] { 100, 120 }, new[] { zoom.P0, zoom.P1 });

        // zooming out by 50 uses up the 20 digital and takes the other 30 from the analog zoom
        camRover.SetZoom((short)-50);
        zoom = bus.SentFrames().Last(m => m.ID == 0x20B);
        // 120 − 50 = 70 in total. The 20 digital are used up first, so the analog zoom drops by 30
        // to 70 and P1 reads back 100.
        Assert.Equal(new short[] { 70, 100 }, new[] { zoom.P0, zoom.P1 });
    }

    [Fact]
    public void HW08_MeterCounterFramesDriveTheStationing()
    {
        var bus = new DeviceTestBus();
        // first counter frame without stationing: a standard counter is created, the reading dropped
        bus.ProcessMsg(Frame(1793, 2, unchecked((short)0xD204)));
        // The first frame only creates the counter and its reading is dropped, so the handler
        // below counts only later changes.
        var stationierung = Assert.IsType<StationierungRenveno>(bus.Stationierung);
        int changes = 0;
        stationierung.StationierungChange += () => changes++;

        // 1793, two bytes big-endian in hundredths: 04 D2 = 12.34 m
        bus.ProcessMsg(Frame(1793, 2, unchecked((short)0xD204)));
        // The short is written as 0xD204 because Frame stores the low byte first, which puts the
        // bytes 04, D2 on the wire. Read big-endian that is 1234 hundredths.
        Assert.Equal(12.34m, bus.Stationierung.StationierungMeter);

        // the operator sets 20.00 m, counting goes on from there
        bus.Stationierung.SetStationierungMeter(20.00m);
        bus.ProcessMsg(Frame(1793, 2, unchecked((short)0x2505)));
        // 0x2505 arrives as 05 25, which is 0x0525 = 1317, or 13.17 m. The 0.83 m moved since
        // 12.34 m is added to the set 20.00 m, giving 20.83 m.
        Assert.Equal(20.83m, bus.Stationierung.StationierungMeter);

        // 1798 (little-endian) replaces 1793 from then on
        bus.ProcessMsg(Frame(1798, 2, 1334));
        // 1334 read little-endian is 13.34 m. The 0.17 m step from 13.17 m lifts the stationing to
        // 21.00 m.
        Assert.Equal(21.00m, bus.Stationierung.StationierungMeter);
        bus.ProcessMsg(Frame(1793, 2, unchecked((short)0xD204)));
        Assert.Equal(21.00m, bus.Stationierung.StationierungMeter);
        // After 1798 has been seen, 1793 is ignored, so both the stationing and the total stay at
        // the last 1798 reading.
        Assert.Equal(13.34m, bus.Stationierung.StationierungMeterGesamt);
        Assert.Equal(4, changes);

        bus.Stationierung.IsRückwärts = true;
        // Backwards only flips the sign of the reported value. The counted distance stays 21.00 m.
        Assert.Equal(-21.00m, bus.Stationierung.StationierungMeter);
    }

    [Fact]
    public void HW08_DigitalReelKeepsCountingFromTheWishedStationing()
    {
        var bus = new DeviceTestBus();
        var reel = (IP_Devices)((0xA0A01u << 8) | 0x47);
        bus.ProcessMsg(DeviceTestBus.FrameVon(reel, 1809, 2, 550));
        var digital = Assert.IsType<StationierungRenvenoDigital>(bus.Stationierung);
        Assert.Equal(reel, digital.IPAdresse);
        // 550 hundredths gives 5.50 m. The sender becomes the address the stationing follows.
        Assert.Equal(5.50m, digital.StationierungMeter);
        Assert.True(digital.CheckHaspelVerfügbar(true));

        // a new digital stationing continues at the wished value with the reel's next reading
        var neu = new StationierungRenvenoDigital { WunschStationierung = 40.00m };
        neu.SetStationierungHaspel(5.50m);
        neu.SetStationierungHaspel(6.00m);
        // The first reading of 5.50 m only sets the base. The second adds its 0.50 m to the wished
        // 40.00 m, giving 40.50 m.
        Assert.Equal(40.50m, neu.StationierungMeter);
    }

    [Fact]
    public void HW08_WatchdogResetsTheDigitalStationingSetLastWhenItsReelFallsSilent()
    {
        var bus = new DeviceTestBus();
        bus.LastHaspelArtNr = CCanBus.RenvenoMeterzählungen.Digital;
        // Building digital, crawler and then digital again leaves the first digital object alive
        // while a second one is current on the bus.
        bus.CreateStationierung();
        var erste = (StationierungRenvenoDigital)bus.Stationierung;
        bus.LastHaspelArtNr = CCanBus.RenvenoMeterzählungen.Renveno_Fahrwagen_Altes_Kabel;
        bus.CreateStationierung();
        bus.LastHaspelArtNr = CCanBus.RenvenoMeterzählungen.Digital;
        bus.CreateStationierung();

        // the first reel still reports, the one now counting does not: after 3 s it is reset
        var ende = DateTime.UtcNow.AddSeconds(6);
        // The loop ends as soon as the bus drops its stationing. The 6 s bound stops the test from
        // hanging if that never happens.
        while (bus.Stationierung != null && DateTime.UtcNow < ende)
        {
            erste.SetStationierungHaspel(1.00m);
            Thread.Sleep(100);
        }
        Assert.Null(bus.Stationierung);
    }

    [Fact]
    public void HW08_ReelAbove2mStaysMasterWhenCountingBackwards()
    {
        var bus = new DeviceTestBus();
        // restored total of 5 m: the reel is master
        var stationierung = new StationierungRenvenoFahrwagen(0m, 5.00m, bus);
        stationierung.SetStationierungHaspel(1.00m);
        // Restored 5.00 m plus a reel reading of 1.00 m gives 6.00 m.
        Assert.Equal(6.00m, stationierung.StationierungMeter);

        stationierung.IsRückwärts = true;
        Assert.Equal(-6.00m, stationierung.StationierungMeter);
        stationierung.SetStationierungHaspel(1.50m);
        Assert.Equal(StationierungMaster.Kabeltrommel, stationierung.Master);
        // The reel moves another 0.50 m, so the total becomes 6.50 m, reported negative while
        // counting backwards. The reel remains master throughout.
        Assert.Equal(-6.50m, stationierung.StationierungMeter);
    }

    [Fact]
    public void HW09_DigitalFeedSendsSpreaderAndReelType()
    {
        var bus = new DeviceTestBus();
        // Turning the switch on rebuilds the stationing at once as the feed variant.
        bus.SetDigitalVorschub(true);
        var vorschub = Assert.IsType<StationierungRenvenoDigitalVorschub>(bus.Stationierung);
        try
        {
            // the feed reports from 10.10.11.65: its address is taken and it gets its reel type (0x5FF)
            var feed = (IP_Devices)((0xA0A0Bu << 8) | 65);
            bus.ProcessMsg(DeviceTestBus.FrameVon(feed, 1809, 2, 100));
            Assert.Equal(feed, vorschub.IPAdresse);
            // The reel type frame goes back to the feed's address with P0 equal to the last byte
            // of that address, here 65.
            Assert.Contains(bus.SentFrames(), m => m.ID == 0x5FF && m.P0 == 65 && m.IP_ADDRESS == (uint)feed);

            vorschub.SpreizerRichtung = 2;
            // WarteAufFrames is used because the spreader frame may not have been sent yet when
            // the setter returns.
            Assert.Equal(2, bus.WarteAufFrames(m => m.ID == 0x205).Single().P0);

            // the program sets the stationing of the feed from outside
            bus.SetDigitalVorschubStationierung(12.5m);
            Assert.Equal(12.5m, bus.Stationierung.StationierungMeter);
        }
        finally
        {
            // The feed keeps sending after creation, so it is disposed even when an assertion
            // fails.
            vorschub.Dispose();
        }
    }

    [Fact]
    public void HW09_SlowBackModeOnlyLetsFastReverseThrough()
    {
        var bus = new DeviceTestBus();
        bus.SetDigitalVorschub(true);
        var vorschub = (StationierungRenvenoDigitalVorschub)bus.Stationierung;
        try
        {
            vorschub.SetzeAktModus(StationierungRenvenoDigitalVorschub.Modus.LANGSAM_ZURÜCK);
            vorschub.SetGeschwindigkeit(10, true, true);
            // In slow-back mode a forward request of 10 is forced to 0.
            Assert.Equal(0, vorschub.Geschwindigkeit);
            vorschub.SetGeschwindigkeit(-20, false, true);
            Assert.Equal(-20, vorschub.Geschwindigkeit);
            // Zero speed frames may also be sent, so only frames with P0 other than 0 are counted,
            // and exactly one must carry −20.
            Assert.Equal(-20, bus.WarteAufFrames(m => m.ID == 0x203 && m.P0 != 0).Single().P0);
        }
        finally
        {
            vorschub.Dispose();
        }
    }

    [Fact]
    public void HW13_AlignMacroRunsToItsEnd()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(Frame(1943, 8, 3, 5629));
        var k70 = Assert.IsType<KameraRenvenoK70>(bus.KameraRenveno);
        // 1795 reports the head position. P0 of 45 keeps the align macro from finishing, as noted
        // below.
        bus.ProcessMsg(Frame(1795, 2, 45));
        bus.ClearSent();

        bool danach = false;
        k70.MakroAusrichten();
        // The callback is queued behind the macro, so it may only run once the macro has finished.
        bus.DoAfterMakros(() => danach = true);

        // The first tick dequeues the macro and starts it, which sends the two 0x50B settings and
        // the head-home 0x50D at once.
        bus.MakroTick();
        var frames = bus.SentFrames();
        Assert.Contains(frames, m => m.ID == 0x50B && m.P0 == 1 && m.P1 == 100);
        Assert.Contains(frames, m => m.ID == 0x50B && m.P0 == 2 && m.P1 == 70);
        Assert.Contains(frames, m => m.ID == 0x50D && m.P0 == 0 && m.P1 == 0);

        // the head still looks 45 degrees aside: the macro waits, the next one stays queued
        bus.MakroTick();
        Assert.NotNull(bus.Makro);
        Assert.False(danach);

        // joystick moves are not sent while the head is driven by the macro
        bus.ClearSent();
        k70.SetMove(50, 0);
        // While the macro drives the head, SetMove sends no 0x50A joystick frame.
        Assert.DoesNotContain(bus.SentFrames(), m => m.ID == 0x50A);

        bus.ProcessMsg(Frame(1795, 2, 1));
        bus.MakroTick();
        // With the head reported at 1 the macro ends on this tick, and the queued callback runs on
        // the next.
        Assert.Null(bus.Makro);
        bus.MakroTick();
        Assert.True(danach);
    }

    [Fact]
    public void HW13_SecondCircleIsDroppedAndClearStopsTheRunningOne()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(Frame(1943, 8, 3, 5629));
        var k70 = (KameraRenvenoK70)bus.KameraRenveno;
        bus.ClearSent();

        k70.MakroMuffeAbfahren();
        // The second identical circle request is dropped, so only one circle macro exists.
        k70.MakroMuffeAbfahren();
        bus.MakroTick();
        var kreis = Assert.IsType<KameraK70VertikalerKreis>(bus.Makro);
        bus.MakroTick();
        Assert.Same(kreis, bus.Makro);

        // the head circles at the pipe wall (90 degrees) in steps of one degree
        var schritte = bus.WarteAufFrames(m => m.ID == 0x50D, 3);
        // The first three 0x50D steps carry 0, 10 and 20, the angle in tenths of a degree. P1 of
        // 900 is 90.0 degrees.
        Assert.Equal(new short[] { 0, 10, 20 }, schritte.Take(3).Select(m => m.P0).ToArray());
        Assert.All(schritte, m => Assert.Equal(900, m.P1));

        bus.ClearMakros();
        // ClearMakros marks the running macro as aborted and clears its wait flag.
        Assert.True(kreis.IsAbbruch);
        Assert.False(kreis.Wait);
        // The first pause lets a step already in flight land. The second count must match the
        // first, proving the circle sends no more steps.
        Thread.Sleep(150);
        var anzahl = bus.SentFrames().Count(m => m.ID == 0x50D);
        Thread.Sleep(200);
        Assert.Equal(anzahl, bus.SentFrames().Count(m => m.ID == 0x50D));
    }

    [Fact]
    public void HW13_K35HDJoystickMoveSendsTheImageShift()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(DeviceTestBus.FrameVon(IP_Devices.K35_HD, 1931, 8));
        var k35 = Assert.IsType<KameraRenvenoK35HD>(bus.KameraRenveno);
        bus.ClearSent();

        // 50 % to the right: direction 90.0 degrees, 150 of the 300 shift pixels
        k35.SetMove(50, 0);
        // Half deflection to the right gives direction 900, which is 90.0 degrees in tenths, and
        // P3 = 50 % of 300 = 150 shift pixels.
        Assert.Contains(bus.SentFrames(), m => m.ID == 0x517 && m.P0 == 900 && m.P3 == 150
            && m.IP_ADDRESS == (uint)IP_Devices.K35_HD);
    }

    [Fact]
    public void HW13_K60HDImageShiftIsSentAgainWhenTheImageTurnsInNormalMode()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(DeviceTestBus.FrameVon(IP_Devices.K60_HD, 1931, 8));
        var k60 = Assert.IsType<KameraRenvenoK60HD>(bus.KameraRenveno);
        try
        {
            Thread.Sleep(300);   // the first ticks of the image-shift timer send the start position
            bus.ClearSent();

            // The rotation event is published with delivery on the calling thread. The resend is
            // still awaited with WarteAufFrames because it may come from the timer.
            EventAggregator.EventAggregator.Instance.Publish(new EventAggregator.Events.Hardware.BildRotationChanged { BildRotationInGrad = 90 },
                EventAggregator.PublishThread.CURRENT_THREAD);
            Assert.NotEmpty(bus.WarteAufFrames(m => m.ID == 0x517 && m.IP_ADDRESS == (uint)IP_Devices.K60_HD));
        }
        finally
        {
            k60.Dispose();
        }
    }

    [Fact]
    public void HW14_LocatorSondeModeFrames()
    {
        var bus = new DeviceTestBus();
        bus.ProcessMsg(Frame(1943, 8, 0, 12425));
        bus.ClearSent();

        bus.Ortungssonde.SetModus(OrtungssondeModus.AN, 33);
        bus.Ortungssonde.SetModus(OrtungssondeModus.AN, 33);
        bus.Ortungssonde.SetModus(OrtungssondeModus.PULSEN, 33);
        bus.Ortungssonde.SetModus(OrtungssondeModus.AUS, 0);
        // The repeated AN and the PULSEN call add no 0x5B0 frame, so only AN's 33 and AUS's 0
        // appear.
        Assert.Equal(new short[] { 33, 0 }, bus.SentFrames().Where(m => m.ID == 0x5B0).Select(m => m.P0).ToArray());

        // HD camera: to its own address; crawler: 0x223
        var hd = new DeviceTestBus();
        hd.ProcessMsg(DeviceTestBus.FrameVon(IP_Devices.K35_HD, 1931, 8));
        hd.ClearSent();
        ((IKameraOrtung)hd.KameraRenveno).SetOrtung(512);
        var sonde = hd.SentFrames().Single(m => m.ID == 0x5B0);
        Assert.Equal(512, sonde.P0);
        Assert.Equal((uint)IP_Devices.K35_HD, sonde.IP_ADDRESS);

        var rover = new DeviceTestBus();
        rover.ProcessMsg(Frame(1943, 8, 0, 11963));
        ((IFahrwagenOrtung)rover.FahrwagenRenveno).OrtungFrequenz = 33;
        // On the crawler, setting the locator frequency sends 0x223 with the frequency in P0.
        Assert.Equal(33, rover.SentFrames().Single(m => m.ID == 0x223).P0);
    }

    [Fact]
    public void HW15_LaserPointsFoundInSyntheticFrameGiveThePipeDiameter()
    {
        // 80x60 RGBA frame, dark, with two laser dots (5x5) in the blue channel at x 20 and x 60
        const int breite = 80, höhe = 60;
        // Four bytes per pixel, all zero, gives a dark frame.
        var rgba = new byte[breite * höhe * 4];
        foreach (var mitteX in new[] { 20, 60 })
        {
            for (int y = 28; y <= 32; y++)
            {
                for (int x = mitteX - 2; x <= mitteX + 2; x++)
                {
                    // The byte offset is (y × width + x) × 4 + 2, the blue byte of that pixel. For
                    // x 20, y 30 that is (2400 + 20) × 4 + 2 = 9682.
                    rgba[(y * breite + x) * 4 + 2] = 250;
                }
            }
        }

        // The 4 and 2 passed here are the same stride and channel offset used above to fill the
        // buffer.
        var ergebnis = LasermessungHelper.LaserMessung.GetLaserPointsFromBufferBytes(rgba, breite, höhe, 4, 2,
            new LasermessungHelper.LaserMessung.Configuration());
        Assert.Equal(LasermessungHelper.LaserMessung.MessErgebnis.State.SUCCESSFUL, ergebnis.Zustand);
        var xs = ergebnis.LaserPoints.Select(p => p.X).OrderBy(x => x).ToArray();
        // The dots are centred at x 20 and x 60, rows 28 to 32, so the found centres must match to
        // one decimal.
        Assert.Equal(20.0, xs[0], 1);
        Assert.Equal(60.0, xs[1], 1);

        // K61 HD: laser mode frames, correction points from 1928 (150 mm = 60 px, 600 mm = 30 px)
        var bus = new DeviceTestBus();
        bus.ProcessMsg(DeviceTestBus.FrameVon(IP_Devices.K61_HD, 1931, 8));
        var k61 = Assert.IsType<KameraRenvenoK61HD>(bus.KameraRenveno);
        try
        {
            bus.ClearSent();
            k61.StartLaserMode();
            Assert.Equal(new ushort[] { 0x788, 0x50E }, bus.SentFrames().Select(m => m.ID).ToArray());
            // Before correction points have arrived, the diameter calculation returns −1.
            Assert.Equal(-1, k61.CalculateRohrdurchmesser(40, false, false));

            // Pixel values in 1928 are in tenths: 600 is 60.0 px at 150 mm and 300 is 30.0 px at
            // 600 mm.
            bus.ProcessMsg(Frame(1928, 8, 150, 600, 600, 300));
            // The 40 px distance between the synthetic dots must convert to 300 mm with these
            // correction points.
            Assert.Equal(300.0, k61.CalculateRohrdurchmesser(xs[1] - xs[0], false, false), 1);
            Assert.Equal(60.0, k61.GetVorgabePixelFromMm(150), 6);

            bus.ClearSent();
            k61.StopLaserMode();
            k61.WriteLasermessungKorrekturenToCamera(150, 600, 61.5, 29.5);
            var frames = bus.SentFrames();
            Assert.Equal(new ushort[] { 0x50F, 0x57F, 0x788 }, frames.Select(m => m.ID).ToArray());
            // The pixel corrections go out in tenths: 61.5 becomes 615 and 29.5 becomes 295.
            Assert.Equal(new short[] { 150, 600, 615, 295 }, new[] { frames[1].P0, frames[1].P1, frames[1].P2, frames[1].P3 });
            Assert.All(frames, m => Assert.Equal((uint)IP_Devices.K61_HD, m.IP_ADDRESS));
        }
        finally
        {
            k61.Dispose();
        }
    }

    [Fact]
    public void HW15_LaserPointsInAnImageWithPaddedRowsStayInPlace()
    {
        // 81 pixels of 3 bytes make rows of 243 bytes, padded to 244; two red laser dots at x 20 and x 60
        byte[] png;
        using (var bmp = new System.Drawing.Bitmap(81, 60, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
        {
            foreach (var mitteX in new[] { 20, 60 })
            {
                for (int y = 38; y <= 42; y++)
                {
                    for (int x = mitteX - 2; x <= mitteX + 2; x++)
                    {
                        // Red at 250 on black, centred at x 20 and x 60 over rows 38 to 42.
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(250, 0, 0));
                    }
                }
            }

            using (var stream = new MemoryStream())
            {
                bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }
        }

        var ergebnis = LasermessungHelper.LaserMessung.GetLaserPointsFromImageBytes(png,
            new LasermessungHelper.LaserMessung.Configuration());
        Assert.Equal(LasermessungHelper.LaserMessung.MessErgebnis.State.SUCCESSFUL, ergebnis.Zustand);
        var punkte = ergebnis.LaserPoints.OrderBy(p => p.X).ToArray();
        Assert.Equal(20.0, punkte[0].X, 1);
        Assert.Equal(60.0, punkte[1].X, 1);
        // Rows 38 to 42 centre at y 40. This only holds if the decoded image's row padding does
        // not shift the pixels.
        Assert.All(punkte, p => Assert.Equal(40.0, p.Y, 1));
    }

    [Fact]
    public void HW16_FirmwarePacketsArePaddedAndChecksummed()
    {
        var datei = Path.GetTempFileName();
        try
        {
            // The byte cast wraps i × 7, so the content is not a plain count and a misplaced
            // offset would show.
            var inhalt = Enumerable.Range(0, 1500).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(datei, inhalt);
            var progress = new UpdateFileProgress(new UpdateFile(datei, IP_Devices.K50_HD, 34, "K50 HD"));

            var init = progress.GetInitPackage();
            Assert.Equal((int)SW_UpdateHandCube.CanMsgToMCU.InitUpdate, init.ID);
            Assert.Equal(34, init.P1);
            Assert.Equal((uint)IP_Devices.K50_HD, init.IP_ADDRESS);

            // while flashing only the update answers reach the listener
            var bus = new DeviceTestBus { IsFlashing = true };
            var antworten = new List<CANMsg>();
            bus.ReceivedCanBus += antworten.Add;
            // While flashing, the version reply is not acted on, so no camera is built. Only the
            // update answer reaches ReceivedCanBus.
            bus.ProcessMsg(Frame(1943, 8, 0, 5629));
            bus.ProcessMsg(DeviceTestBus.FrameVon(IP_Devices.K50_HD, (ushort)SW_UpdateHandCube.CanMsgFromMCU.InitUpdateAck, 2));
            Assert.Single(antworten);
            Assert.Null(bus.KameraRenveno);

            progress.UpdateBeginnen();
            var paket1 = progress.GetNextPackage();
            Assert.Equal(7, paket1.ID);
            // Each packet is 2 header bytes, with the packet index in P0, followed by 1024 data
            // bytes.
            Assert.Equal(1026, paket1.LEN);
            Assert.Equal(0, paket1.P0);
            Assert.Equal(inhalt.Take(1024), paket1.DATA.Skip(2).Take(1024));
            Assert.Equal(Adler(paket1), (progress.PrüfSumme_S1, progress.PrüfSumme_S2));
            Assert.True(progress.IsLastPaket == false);

            var paket2 = progress.GetNextPackage();
            Assert.Equal(1, paket2.P0);
            Assert.Equal(inhalt.Skip(1024), paket2.DATA.Skip(2).Take(476));
            // The second packet holds the remaining 1500 − 1024 = 476 bytes, and the other 548
            // bytes are filled with 0xFF.
            Assert.All(paket2.DATA.Skip(2 + 476).Take(1024 - 476), b => Assert.Equal(0xFF, b));
            Assert.Equal(Adler(paket2), (progress.PrüfSumme_S1, progress.PrüfSumme_S2));
            Assert.True(progress.IsLastPaket);

            // a bad answer restarts the transfer with packet 1 (offset 0) and the same checksum
            progress.UpdateBeginnen();
            // UpdateBeginnen resets the packet index, so the next packet is index 0 again, with
            // the same checksum as the first time.
            var wiederholung = progress.GetNextPackage();
            Assert.Equal(0, wiederholung.P0);
            Assert.Equal(Adler(paket1), (progress.PrüfSumme_S1, progress.PrüfSumme_S2));
        }
        finally
        {
            File.Delete(datei);
        }
    }

    /// <summary>
    /// Computes Adler-32 style sums over the 1024 data bytes after the 2-byte header, modulo 65521,
    /// with s1 starting at 1 and s2 at 0. The two sums are returned as a pair instead of being
    /// combined into one value.
    /// </summary>
    private static (uint, uint) Adler(CANMsg paket)
    {
        uint s1 = 1, s2 = 0;
        for (int i = 2; i < 1026; i++)
        {
            s1 = (s1 + paket.DATA[i]) % 65521;
            s2 = (s2 + s1) % 65521;
        }

        return (s1, s2);
    }
}
