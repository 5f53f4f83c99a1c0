/*
 * Runs the export and import of a project over a stick folder, and the takeover of a damage
 * catalog file from that folder. The static Global.Paths roots point at temporary folders. Because
 * those roots are static, the tests rely on the assembly-wide disabled parallelization set in
 * Geraete.cs. Dispose resets the roots to null and deletes the whole tree.
 */
using System;
using System.IO;
using System.Linq;
using CamEasy;
using CamEasy.Projekt;
using CamEasy.Schadenskatalog;
using CamEasy.ViewModels;
using Xunit;

// CE-24, CE-33: a folder stands in for the USB stick (Global.Paths.USB_ROOT_ORDNER), LOCAL_ROOT and
// ProgramData are temporary folders.
public class DatentraegerJobTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "EasyJobs_" + Guid.NewGuid().ToString("N"));
    private readonly string _stick;

    public DatentraegerJobTests()
    {
        _stick = Path.Combine(_root, "stick");
        foreach (var d in new[] { "local", "programdata", "stick" })
            Directory.CreateDirectory(Path.Combine(_root, d));
        Global.Paths.LOCAL_ROOT = Path.Combine(_root, "local");
        Global.Paths.PROGRAMDATA_ROOT = Path.Combine(_root, "programdata");
        Global.Paths.USB_ROOT_ORDNER = _stick;
    }

    public void Dispose()
    {
        Global.Paths.LOCAL_ROOT = null;
        Global.Paths.PROGRAMDATA_ROOT = null;
        Global.Paths.USB_ROOT_ORDNER = null;
        Directory.Delete(_root, true);
    }

    [Fact]
    public void CE24_ProjectExportedToTheStickAndImportedBack()
    {
        var manager = new ProjektManager();
        var projekt = manager.CreateNewProjekt();
        projekt.Ort = "Musterstadt";
        manager.SaveAll().Wait();
        // The project's files live at LOCAL_ROOT combined with its SpeicherPfad. The dummy photo
        // lets the test follow the copy to the stick and back.
        var lokal = Path.Combine(Global.Paths.LOCAL_ROOT, projekt.SpeicherPfad);
        File.WriteAllText(Path.Combine(lokal, "Foto1.jpg"), "bild");

        // Export: the selected project is copied to <stick>\Easy\<name> and marked exported
        var verwaltung = new ProjektverwaltungViewModel(manager, null);   // loads the projects
        // Projects appear in AktProjekte only after some time, so the test polls with Irgendwann
        // for about three seconds before reading the list.
        Assert.True(Geraete.Irgendwann(() => verwaltung.AktProjekte?.Count > 0));
        var eintrag = Assert.Single(verwaltung.AktProjekte);
        eintrag.IsSelected = true;
        verwaltung.SelectedProjekt = eintrag;
        var aufStick = Path.Combine(_stick, "Easy", projekt.Name);
        verwaltung.CopyDirectory(lokal, aufStick);
        manager.SaveAll().Wait();

        Assert.True(Assert.Single(manager.Projekte).IsExportiert);
        Assert.Equal("bild", File.ReadAllText(Path.Combine(aufStick, "Foto1.jpg")));

        // Import: gone from the disk, the stick's project is copied back and loads again
        Directory.Delete(lokal, true);
        // A fresh manager and view model are used after the local folder was deleted. Setting
        // IsUSBMenu switches AktProjekte to the stick list, which must hold exactly the exported
        // project.
        var neu = new ProjektManager();
        var import = new ProjektverwaltungViewModel(neu, null);
        Assert.True(Geraete.Irgendwann(() => neu.USBProjekte.Count > 0));
        import.IsUSBMenu = true;
        var vomStick = Assert.Single(import.AktProjekte);
        vomStick.IsSelected = true;
        import.Import().Wait();

        // Import copies back to the same local path. A third manager loading from disk then shows
        // that Name and Ort were restored, not only the files.
        Assert.Equal("bild", File.ReadAllText(Path.Combine(lokal, "Foto1.jpg")));
        var geladen = new ProjektManager();
        geladen.LoadProjekte().Wait();
        var wieder = Assert.Single(geladen.Projekte);
        Assert.Equal(projekt.Name, wieder.Name);
        Assert.Equal("Musterstadt", wieder.Ort);
    }

    [Fact]
    public void CE33_CatalogImportedFromTheStickAndReloaded()
    {
        // The catalog file is written straight onto the stick root, under the same file name the
        // text storage editor uses.
        File.WriteAllText(Path.Combine(_stick, "TextStorage.cpp.xml"),
            "<StorageManager><Storages><Storage><Bezeichnung>DWA-M 149-2</Bezeichnung></Storage></Storages></StorageManager>");
        var manager = new SchadenskatalogManager();
        // A fresh SchadenskatalogManager starts empty, so the single storage afterwards can only
        // come from the stick file.
        Assert.Empty(manager.StorageList);

        var auswahl = new LaufwerkAuswahlViewModel(manager) { CurrentDrive = _stick };
        // LaufwerkOk: the file on the chosen drive, taken after the question s2620 is answered
        auswahl.TextStoragePath = Path.Combine(auswahl.CurrentDrive, "TextStorage.cpp.xml");
        Assert.True(auswahl.SchadenskatalogÜbernehmen());

        Assert.Equal("DWA-M 149-2", Assert.Single(manager.StorageList).Bezeichnung);
        // A second, newly made manager also sees the storage, so the takeover was saved and not
        // only held in memory.
        Assert.Equal("DWA-M 149-2", Assert.Single(new SchadenskatalogManager().StorageList).Bezeichnung);
    }
}
