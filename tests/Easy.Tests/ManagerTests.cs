/*
 * Exercises the project, pipe-section, inspection, damage-catalogue and phrase managers against
 * real files in a fresh temp folder. The constructor points the global LOCAL_ROOT and
 * PROGRAMDATA_ROOT at two subfolders, and Dispose resets them and deletes everything. These roots
 * are process-wide statics, which is why the assembly attribute turns off parallel runs. Tests
 * that chain managers must keep an order: create a project, give its SpeicherPfad to the
 * pipe-section manager, then give a pipe section to the inspection manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CamEasy;
using CamEasy.Festwortspeicher;
using CamEasy.Kante;
using CamEasy.Projekt;
using CamEasy.Schadenskatalog;
using CamEasy.Untersuchung;
using CamEasy.ViewModels;
using Easy.DTO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Projects, pipe sections, inspections, damage catalogue and phrases of 007 (jobs CE-04, CE-05,
// CE-06, CE-10, CE-39), with LOCAL_ROOT and ProgramData in a temporary folder.
public class ManagerTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own root.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "EasyTests_" + Guid.NewGuid().ToString("N"));

    public ManagerTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "local"));
        Directory.CreateDirectory(Path.Combine(_root, "programdata"));
        Global.Paths.LOCAL_ROOT = Path.Combine(_root, "local");
        Global.Paths.PROGRAMDATA_ROOT = Path.Combine(_root, "programdata");
    }

    public void Dispose()
    {
        Global.Paths.LOCAL_ROOT = null;
        Global.Paths.PROGRAMDATA_ROOT = null;
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// SpeicherPfad is relative to LOCAL_ROOT, so it is combined with the root to reach the folder
    /// on disk.
    /// </summary>
    private static string Projektordner(ProjektInfoViewModel p) => Path.Combine(Global.Paths.LOCAL_ROOT, p.SpeicherPfad);

    // CE-04
    [Fact]
    public void SecondProjectGetsNextFreeNameAndFoldersWithoutPidAreNoProjects()
    {
        var manager = new ProjektManager();
        var erstes = manager.CreateNewProjekt();
        var zweites = manager.CreateNewProjekt();
        Assert.Equal("Projekt 1", erstes.Name);
        Assert.Equal("Projekt 2", zweites.Name);
        Assert.NotEqual(erstes.SpeicherPfad, zweites.SpeicherPfad);

        // A folder under Easy whose Projekt.pid is not XML. The reload below lists only Projekt 2,
        // so a folder with an unreadable pid is not taken as a project.
        Directory.CreateDirectory(Path.Combine(Global.Paths.LOCAL_ROOT, "Easy", "Fremd"));
        File.WriteAllText(Path.Combine(Global.Paths.LOCAL_ROOT, "Easy", "Fremd", "Projekt.pid"), "kein xml");
        manager.Delete(erstes);

        // A fresh manager is used so the list comes from disk and not from the first manager's
        // memory.
        var neu = new ProjektManager();
        neu.LoadProjekte().Wait();
        Assert.Equal(new[] { "Projekt 2" }, neu.Projekte.Select(p => p.Name));
        Assert.False(Directory.Exists(Projektordner(erstes)));
    }

    // CE-24: the Projekt tab's list (as its binding reads it) drops a project deleted in the project management when shown again
    [Fact]
    public void ProjectTabShownAgainNoLongerListsAProjectDeletedInTheManagement()
    {
        var manager = new ProjektManager();
        var projekt = manager.CreateNewProjekt();
        var tab = new ProjektViewModel(manager, null);
        var angezeigt = tab.Projekte;
        // Keeps the list the way a binding would, replacing it whenever PropertyChanged names
        // Projekte, so the assertion sees what the view would show after activation.
        tab.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(ProjektViewModel.Projekte)) angezeigt = tab.Projekte; };

        // Only the flag is set and Delete is never called; activating the tab alone has to drop
        // the flagged project.
        projekt.IsGeloescht = true;   // ProjektverwaltungViewModel.Löschen
        ((Caliburn.Micro.IActivate)tab).Activate();   // MainViewModel.ErzeugeProjekt: ActiveItem = ProjektViewModel

        Assert.Empty(angezeigt);
    }

    // CE-05
    [Fact]
    public void PipeSectionIsCreatedRenamedAndDeleted()
    {
        var projekt = new ProjektManager().CreateNewProjekt();
        var manager = new KantenManager();
        manager.SetzeAktuellenProjektPfad(projekt.SpeicherPfad);
        Assert.True(manager.CanAddKante);

        var kante = manager.CreateNewKante();
        var kid = Path.Combine(Global.Paths.LOCAL_ROOT, kante.SpeicherPfad, "Kante.kid");
        Assert.True(File.Exists(kid));

        kante.Name = "Hausanschluss";
        manager.Save(kante).Wait();

        // A second manager reads the section back from disk, proving that Save wrote the new name.
        var neu = new KantenManager();
        neu.SetzeAktuellenProjektPfad(projekt.SpeicherPfad);
        neu.LoadKanten().Wait();
        var gelesen = Assert.Single(neu.Kanten);
        Assert.Equal("Hausanschluss", gelesen.Name);
        // The folder name stays K1 whatever display name the section gets.
        Assert.Equal("K1", gelesen.OrdnerName);

        gelesen.IsGeloescht = true;
        neu.Delete(gelesen);
        Assert.Empty(neu.Kanten);
        Assert.False(File.Exists(kid));
    }

    [Fact]
    public void NewPipeSectionTakesNextFolderNumberAndDeletedOneIsNotSavedAgain()
    {
        var projekt = new ProjektManager().CreateNewProjekt();
        var manager = new KantenManager();
        manager.SetzeAktuellenProjektPfad(projekt.SpeicherPfad);

        var k1 = manager.CreateNewKante();
        var k2 = manager.CreateNewKante();
        Assert.Equal(new[] { "K1", "K2" }, new[] { k1.OrdnerName, k2.OrdnerName });
        Assert.Equal("Leitung 2", k2.Name);

        k2.IsGeloescht = true;
        manager.Delete(k2);
        k2.Name = "geändert";
        manager.Save(k2).Wait();
        // Saving a section after Delete must not create its folder again.
        Assert.False(Directory.Exists(Path.Combine(Global.Paths.LOCAL_ROOT, k2.SpeicherPfad)));

        // The next number is taken from the folders that exist, so the freed K2 is reused rather
        // than K3.
        Assert.Equal("K2", manager.CreateNewKante().OrdnerName);
    }

    // CE-06
    [Fact]
    public void InspectionIsSavedAndLoadedWithItsEntries()
    {
        var projekt = new ProjektManager().CreateNewProjekt();
        var kanten = new KantenManager();
        kanten.SetzeAktuellenProjektPfad(projekt.SpeicherPfad);
        var kante = kanten.CreateNewKante();

        var uid = Path.Combine(Global.Paths.LOCAL_ROOT, kante.SpeicherPfad, "Untersuchung.uid");
        var manager = new UntersuchungManager();
        manager.SetzeAktuellenKantePfad(kante);
        // With no inspection file yet, loading writes a new inspection in the background, so the
        // test polls for up to 5 seconds until the file can be opened.
        manager.LoadUntersuchung();
        // a new inspection is written at once, in the background
        Assert.True(SpinWait.SpinUntil(() => Geschrieben(uid), 5000));
        var untersuchung = manager.GetUntersuchung();
        untersuchung.AddFeststellung(new FeststellungInfoViewModel(new FeststellungInfo { FeststellungTyp = FESTSTELLUNG_TYP.ANFANG, FeststellungText = "Rohranfang" }));
        untersuchung.AddFeststellung(new FeststellungInfoViewModel(new FeststellungInfo { FeststellungTyp = FESTSTELLUNG_TYP.KNICK, FeststellungText = "Bogen 45°", Stationierung = 3.5m }));
        untersuchung.UntersuchungFertig = true;
        manager.Save(untersuchung).Wait();

        var neu = new UntersuchungManager();
        neu.SetzeAktuellenKantePfad(kante);
        neu.LoadUntersuchung();
        var gelesen = neu.GetUntersuchung();
        Assert.True(gelesen.UntersuchungFertig);
        // The video file name is a path relative to the pipe section's folder.
        Assert.Equal(Path.Combine(kante.SpeicherPfad, "Video.mp4"), gelesen.VideoDateiName);
        Assert.Equal(new List<FESTSTELLUNG_TYP> { FESTSTELLUNG_TYP.ANFANG, FESTSTELLUNG_TYP.KNICK }, gelesen.Feststellungen.Select(f => f.FeststellungTyp).ToList());
        Assert.Equal("Bogen 45°", gelesen.Feststellungen[1].FeststellungText);
        Assert.Equal(3.5m, gelesen.Feststellungen[1].Stationierung);
    }

    /// <summary>
    /// Returns true only if the file can be opened exclusively and is not empty. A missing file or
    /// one still held open throws IOException and gives false.
    /// </summary>
    private static bool Geschrieben(string pfad)
    {
        try
        {
            using (var datei = File.Open(pfad, FileMode.Open, FileAccess.Read, FileShare.None))
                return datei.Length > 0;
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Two storages whose Bezeichnung follows their Gruppen. The test expects the StorageList order
    /// to follow the file.
    /// </summary>
    private const string Katalog =
        "<?xml version=\"1.0\"?>\n<StorageManager xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\n" +
        "  <Storages>\n" +
        "    <Storage><Gruppen><Gruppe><Bezeichnung>Riss</Bezeichnung><Einträge><Eintrag><Bezeichnung>Längsriss</Bezeichnung></Eintrag><Eintrag><Bezeichnung>Querriss</Bezeichnung></Eintrag></Einträge></Gruppe></Gruppen><Bezeichnung>DIN EN 13508-2</Bezeichnung></Storage>\n" +
        "    <Storage><Gruppen><Gruppe><Bezeichnung>Wurzel</Bezeichnung><Einträge><Eintrag><Bezeichnung>Wurzeleinwuchs</Bezeichnung></Eintrag></Einträge></Gruppe></Gruppen><Bezeichnung>Hauskatalog</Bezeichnung></Storage>\n" +
        "  </Storages>\n</StorageManager>\n";

    // CE-10
    [Fact]
    public void DamageCatalogIsLoadedFromTheCatalogFile()
    {
        File.WriteAllText(Global.Paths.EASY_SCHADENSKATALOG_PFAD, Katalog);

        // Nothing is loaded explicitly; the assertions read StorageList right after construction,
        // so the file must be written first.
        var manager = new SchadenskatalogManager();

        Assert.Equal(new[] { "DIN EN 13508-2", "Hauskatalog" }, manager.StorageList.Select(s => s.Bezeichnung));
        var riss = manager.StorageList[0].Gruppen.Single();
        Assert.Equal("Riss", riss.Bezeichnung);
        Assert.Equal(new[] { "Längsriss", "Querriss" }, riss.Einträge.Select(e => e.Bezeichnung));
        // currentStorage starts as an object with no Bezeichnung, not as null, or this line would
        // throw.
        Assert.Null(manager.currentStorage.Bezeichnung);
    }

    [Fact]
    public void CatalogMissingOnTheDriveIsRefused()
    {
        var laufwerk = Path.Combine(_root, "usb");
        Directory.CreateDirectory(laufwerk);
        // The drive folder exists but holds no catalog file, so copying is refused with false
        // rather than an exception.
        Assert.False(new SchadenskatalogManager().KopiereSchadenskatalog(Path.Combine(laufwerk, "TextStorage.cpp.xml")));
    }

    // CE-39
    [Fact]
    public void PhrasesAreSavedAndSuggestedAgain()
    {
        // The manager is static; it is loaded before saving and loaded again below to read its
        // file.
        FestwortspeicherManager.LoadFestwortspeicher().Wait();
        FestwortspeicherManager.Save(GRUPPE.GrOrt, new FestwortspeicherEintrag { Bezeichnung = "Musterstadt" });
        // The same entry is saved twice, yet the reload below shows Musterstadt once.
        FestwortspeicherManager.Save(GRUPPE.GrOrt, new FestwortspeicherEintrag { Bezeichnung = "Musterstadt" });
        FestwortspeicherManager.Save(GRUPPE.GrBaustrasse, new FestwortspeicherEintrag { Bezeichnung = "Hauptstraße" });

        Assert.True(File.Exists(Path.Combine(Global.Paths.PROGRAMDATA_ROOT, "Renveno GmbH", "Easy", "Festwortspeicher.xml")));

        FestwortspeicherManager.LoadFestwortspeicher().Wait();
        Assert.Equal(new[] { "Musterstadt" }, FestwortspeicherManager.GetEinträgeFürGruppe(GRUPPE.GrOrt).Select(e => e.Bezeichnung));
        Assert.Equal(new[] { "Hauptstraße" }, FestwortspeicherManager.GetEinträgeFürGruppe(GRUPPE.GrBaustrasse).Select(e => e.Bezeichnung));
        // A group with no entries yields an empty sequence.
        Assert.Empty(FestwortspeicherManager.GetEinträgeFürGruppe(GRUPPE.GrKante));
    }
}
