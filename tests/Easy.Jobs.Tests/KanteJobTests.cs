using System;
using System.IO;
using CamEasy;
using CamEasy.Kante;
using CamEasy.Projekt;
using Xunit;

// CE-05: MainViewModel.ErzeugeKante reloads the pipe sections of the project (ProjektChanged) and creates the
// new one right after (KanteViewModel.AddKante); LOCAL_ROOT is a temporary folder.
public class KanteJobTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "EasyJobs_" + Guid.NewGuid().ToString("N"));

    public KanteJobTests()
    {
        Directory.CreateDirectory(_root);
        Global.Paths.LOCAL_ROOT = _root;
    }

    public void Dispose()
    {
        Global.Paths.LOCAL_ROOT = null;
        Directory.Delete(_root, true);
    }

    [Fact]
    public void CE05_PipeSectionCreatedRightAfterTheReloadIsInTheReloadedList()
    {
        var projekt = new ProjektManager().CreateNewProjekt();
        var manager = new KantenManager();
        manager.SetzeAktuellenProjektPfad(projekt.SpeicherPfad);
        manager.CreateNewKante();

        var laden = manager.LoadKanten();
        var neu = manager.CreateNewKante();
        laden.Wait();

        Assert.Contains(neu, manager.Kanten);
    }
}
