/*
 * Runs the house-coordinate update view model against a local HttpListener that plays the update
 * server. One test covers a full download and unpack followed by a second query; the other covers
 * a download that fails. Each test picks a free loopback port, then answers requests by path on a
 * background task. It also points the process-wide update URL setting and data folder at that
 * server and a temp folder before calling UpdateHauskoordinaten. The finally blocks stop the
 * server and reset both globals, so later tests see neither.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CamEasy;
using CamEasy.ViewModels;
using Xunit;
using Settings = CamEasy.Properties.Settings;

// CE-27: the house-coordinate server is an HTTP peer on 127.0.0.1 (setting HauskoordinatenUpdateUrl),
// the data folder C:\Hausumringe\ a temporary folder (Global.Paths.HAUSKOORDINATEN_ORDNER).
public class HauskoordinatenJobTests
{
    [Fact]
    public void CE27_HouseCoordinatesDownloadedUnpackedAndAskedForWithTheInstalledVersion()
    {
        // A GUID makes the folder name unique. The folder is not created here, so cleanup deletes
        // it only if the update made it.
        var ordner = Path.Combine(Path.GetTempPath(), "EasyHK_" + Guid.NewGuid().ToString("N"));
        // Port 0 lets the OS choose a free port. The listener is stopped right away so
        // HttpListener can bind the same port number.
        var frei = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        frei.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)frei.LocalEndpoint).Port;
        frei.Stop();

        // Each entry's content is its own file name, so reading a file back shows which entry
        // landed there. leaveOpen keeps the MemoryStream usable after the archive is disposed, and
        // disposing the archive is what writes a complete zip before ToArray reads it.
        var zip = new MemoryStream();
        using (var archiv = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var name in new[] { "HauskoordinatenUTM.bin", "HauskoordinatenPGO.bin", "HauskoordinatenPGOSH.bin" })
                using (var w = new StreamWriter(archiv.CreateEntry(name).Open()))
                    w.Write(name);

        // The server task appends request paths and the test thread reads them, so both sides lock
        // the list.
        var anfragen = new List<string>();
        var server = new HttpListener();
        server.Prefixes.Add(url + "/");
        server.Start();
        Task.Run(() =>
        {
            while (server.IsListening)
            {
                HttpListenerContext c;
                // GetContext throws once server.Close runs in finally, which ends this loop and
                // the task.
                try { c = server.GetContext(); } catch (Exception) { return; }
                var pfad = c.Request.Url.AbsolutePath;
                lock (anfragen) anfragen.Add(pfad);
                // A 0/0/0 version query gets a JSON string holding the zip URL, and the zip path
                // gets the archive bytes. Every other path gets 204 with no body; that is how the
                // later query with version 2099/1/1 learns there is nothing newer.
                byte[] antwort = pfad == "/files/HK_2024.zip" ? zip.ToArray()
                    : pfad == "/api/Hauskoordinaten/0/0/0" ? Encoding.UTF8.GetBytes("\"" + url + "/files/HK_2024.zip\"")
                    : null;
                if (antwort == null)
                    c.Response.StatusCode = 204;
                else
                    c.Response.OutputStream.Write(antwort, 0, antwort.Length);
                // Closing the response sends it; the client would otherwise keep waiting.
                c.Response.Close();
            }
        });

        Settings.Default.HauskoordinatenUpdateUrl = url;
        // The folder is handed over with a trailing separator, while the assertions build file
        // paths from ordner with Path.Combine.
        Global.Paths.HAUSKOORDINATEN_ORDNER = ordner + Path.DirectorySeparatorChar;
        try
        {
            // nothing installed: version 0.0.0 is asked for, the zip is loaded and unpacked
            var update = new HauskoordinatenUpdateViewModel();
            update.UpdateHauskoordinaten().Wait();
            // The PGO file's text equals its entry name, which proves the archive was unpacked
            // into the data folder.
            Assert.Equal("HauskoordinatenPGO.bin", File.ReadAllText(Path.Combine(ordner, "HauskoordinatenPGO.bin")));
            Assert.EndsWith("HK_2024.zip", update.HkOnline);

            // the unpacked data now count as installed (unknown sizes = 2099.1.1), nothing newer
            update.UpdateHauskoordinaten().Wait();
            Assert.Equal(new Version(2099, 1, 1), update.HkInstalliert);
            // Exactly three requests in this order show that the 204 answer to the second query
            // caused no second download.
            lock (anfragen)
                Assert.Equal(new[] { "/api/Hauskoordinaten/0/0/0", "/files/HK_2024.zip", "/api/Hauskoordinaten/2099/1/1" }, anfragen);
        }
        finally
        {
            server.Close();
            Global.Paths.HAUSKOORDINATEN_ORDNER = null;
            Settings.Default.HauskoordinatenUpdateUrl = "http://update-files.example";
            if (Directory.Exists(ordner))
                Directory.Delete(ordner, true);
        }
    }

    // CE-27: a download that fails (HTTP 404) ends the update without an error and unpacks nothing
    [Fact]
    public void CE27_FailedDownloadEndsTheUpdateWithoutUnpacking()
    {
        var ordner = Path.Combine(Path.GetTempPath(), "EasyHK_" + Guid.NewGuid().ToString("N"));
        var frei = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        frei.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)frei.LocalEndpoint).Port;
        frei.Stop();

        var server = new HttpListener();
        server.Prefixes.Add(url + "/");
        server.Start();
        Task.Run(() =>
        {
            while (server.IsListening)
            {
                HttpListenerContext c;
                try { c = server.GetContext(); } catch (Exception) { return; }
                // Only the version query is answered; it points to a zip that the else branch
                // turns into a 404.
                if (c.Request.Url.AbsolutePath == "/api/Hauskoordinaten/0/0/0")
                {
                    var antwort = Encoding.UTF8.GetBytes("\"" + url + "/files/HK_2025.zip\"");
                    c.Response.OutputStream.Write(antwort, 0, antwort.Length);
                }
                else
                    c.Response.StatusCode = 404;
                c.Response.Close();
            }
        });

        Settings.Default.HauskoordinatenUpdateUrl = url;
        Global.Paths.HAUSKOORDINATEN_ORDNER = ordner + Path.DirectorySeparatorChar;
        try
        {
            var update = new HauskoordinatenUpdateViewModel();
            update.UpdateHauskoordinaten().Wait();
            Assert.False(File.Exists(Path.Combine(ordner, "HauskoordinatenPGO.bin")));
            // After the failed download HkOnline stays null, and no file is unpacked.
            Assert.Null(update.HkOnline);
        }
        finally
        {
            server.Close();
            Global.Paths.HAUSKOORDINATEN_ORDNER = null;
            Settings.Default.HauskoordinatenUpdateUrl = "http://update-files.example";
            if (Directory.Exists(ordner))
                Directory.Delete(ordner, true);
        }
    }
}
