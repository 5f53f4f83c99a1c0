/*
 * Builds a tiny house-coordinate data set in a temp folder and runs Hauskoordinaten searches
 * against it. Each search runs asynchronously and reports through an event. The Await helper
 * subscribes a handler, starts the search, blocks until the handler fires or 10 seconds pass, and
 * unsubscribes. The first test chains postcode, street, house number and radius searches, each
 * using a result of the one before; the second sets a radius and checks which postcodes and places
 * remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Hauskoordinaten;
using Xunit;

public class HauskoordinatenTests : IDisposable
{
    private readonly string _dir;

    // Small data set in the layout Hauskoordinaten reads: text lists (line number = id),
    // PGO (3 x u16 + 2 pad per link), PGOSH (3 x u16, u32 street, u16 house per address)
    // and UTM (2 x float32 east/north minus 32000000/5000000 per address).
    public HauskoordinatenTests()
    {
        // The trailing separator is needed because file paths are built by plain concatenation, as
        // the writes below show.
        _dir = Path.Combine(Path.GetTempPath(), "hk_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(_dir);
        // Ids are line indexes, so postcode 0 is 12345, place 1 is Anderdorf and district 1 is
        // Nord.
        File.WriteAllLines(_dir + "PLZ.txt", new[] { "12345", "12399", "54321" });
        File.WriteAllLines(_dir + "Orte.txt", new[] { "Musterstadt", "Anderdorf" });
        File.WriteAllLines(_dir + "Ortsteile.txt", new[] { "Mitte", "Nord" });
        File.WriteAllLines(_dir + "Straßen.txt", new[] { "Hauptstraße", "Hafenweg", "Bergstraße" });
        File.WriteAllLines(_dir + "HausNummern.txt", new[] { "1", "2a", "7" });

        using (var w = new BinaryWriter(File.Create(_dir + "HauskoordinatenPGO.bin")))
            foreach (var l in new[] { new ushort[] { 0, 0, 0 }, new ushort[] { 1, 0, 1 }, new ushort[] { 2, 1, 1 } })
            {
                // Each link is postcode, place and district ids plus a zero pad, 8 bytes per
                // record. The links are 12345 Musterstadt-Mitte, 12399 Musterstadt-Nord and 54321
                // Anderdorf-Nord.
                w.Write(l[0]); w.Write(l[1]); w.Write(l[2]); w.Write((ushort)0);
            }

        // plz, ort, ortsteil, street, house, east, north
        var adressen = new[]
        {
            new object[] { 0, 0, 0, 0, 0, 500100f, 700100f },
            new object[] { 0, 0, 0, 0, 1, 500120f, 700100f },
            new object[] { 1, 0, 1, 1, 2, 500900f, 700900f },
            new object[] { 2, 1, 1, 2, 0, 600000f, 800000f },
        };
        using (var s = new BinaryWriter(File.Create(_dir + "HauskoordinatenPGOSH.bin")))
        using (var u = new BinaryWriter(File.Create(_dir + "HauskoordinatenUTM.bin")))
            foreach (var a in adressen)
            {
                // PGOSH and UTM are written in step, so record i in both files is the same
                // address.
                s.Write((ushort)(int)a[0]); s.Write((ushort)(int)a[1]); s.Write((ushort)(int)a[2]);
                s.Write((uint)(int)a[3]); s.Write((ushort)(int)a[4]);
                u.Write((float)a[5]); u.Write((float)a[6]);
            }
    }

    public void Dispose()
    {
        // IOException is ignored, for example while a file is still held open, so cleanup never
        // fails the test.
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    private static T Await<T>(Action<Action<T>> subscribe, Action<Action<T>> unsubscribe, Action start)
    {
        T result = default(T);
        using (var done = new ManualResetEventSlim())
        {
            // The result is stored before the event is set, so it is ready when Wait returns.
            Action<T> handler = r => { result = r; done.Set(); };
            subscribe(handler);
            start();
            Assert.True(done.Wait(10000), "search did not finish");
            unsubscribe(handler);
        }
        return result;
    }

    // MI-03: postcode prefix -> street -> house number -> coordinates; radius search around them.
    [Fact]
    public void SearchPostcodeStreetHouseAndRadius()
    {
        var hk = new Hauskoordinaten.Hauskoordinaten(_dir);
        try
        {
            // The prefix 123 matches 12345 and 12399 but not 54321.
            var plz = Await<List<IIds>>(h => hk.SearchFinished += h, h => hk.SearchFinished -= h, () => hk.Search("123"));
            Assert.Equal(new[] { "12345", "12399" }, plz.Select(p => p.AnzeigeText));

            var strassen = Await<SortedDictionary<int, Strasse>>(h => hk.SearchStrasseFinished += h, h => hk.SearchStrasseFinished -= h,
                () => hk.Search("Haupt", plz[0]));
            var strasse = Assert.Single(strassen.Values);
            Assert.Equal("Hauptstraße", strasse.StrassenName);
            Assert.Equal(new[] { "1", "2a" }, strasse.Hausnummern.Values.Select(n => n.Hausnr));

            var adresse = Await<List<AdressResult>>(h => hk.SearchAdressFinished += h, h => hk.SearchAdressFinished -= h,
                () => hk.Search(plz[0], strasse, strasse.Hausnummern.Values.Single(n => n.Hausnr == "2a")));
            var a = Assert.Single(adresse);
            Assert.Equal(32500120d, a.UtmO);
            Assert.Equal(5700100d, a.UtmN);
            Assert.Equal("Hauptstraße 2a" + Environment.NewLine + "12345 Musterstadt-Mitte", a.GesamtText);

            var umkreis = Await<List<AdressResult>>(h => hk.SearchAdressFinished += h, h => hk.SearchAdressFinished -= h,
                () => hk.Search(32500110d, 5700100d, 50d));
            Assert.Equal(new[] { "Hauptstraße 1", "Hauptstraße 2a" }, umkreis.Select(r => r.Strassetext).OrderBy(t => t));
        }
        finally
        {
            hk.Dispose();
        }
    }

    // A set radius limits the postcode and place lists to those with an address inside it.
    [Fact]
    public void UmkreissucheFiltersPostcodesAndPlaces()
    {
        var hk = new Hauskoordinaten.Hauskoordinaten(_dir);
        try
        {
            // The first search lists 12345 and 12399. Setting the radius raises SearchFinished
            // again with the list filtered.
            Await<List<IIds>>(h => hk.SearchFinished += h, h => hk.SearchFinished -= h, () => hk.Search("1"));
            var plz = Await<List<IIds>>(h => hk.SearchFinished += h, h => hk.SearchFinished -= h,
                () => hk.SetUmkreissuche(32500100d, 5700100d, 50d));
            Assert.Equal(new[] { "12345" }, plz.Select(p => p.AnzeigeText));

            var orte = Await<List<IIds>>(h => hk.SearchFinished += h, h => hk.SearchFinished -= h, () => hk.Search(""));
            // The empty search returns the district and place of the in-radius addresses, Mitte
            // and Musterstadt. Nord and Anderdorf have no address inside the radius.
            Assert.Equal(new[] { "Mitte", "Musterstadt" }, orte.Select(o => o.AnzeigeText));
        }
        finally
        {
            hk.Dispose();
        }
    }
}
