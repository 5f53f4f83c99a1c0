using Xunit;

public class LeadToolsMultimediaTests
{
    // VI-14: as MainViewModel.OnActivate/OnDeactivate: the wrapper DLL is found and loaded, the unlock
    // is refused (UnlockModules false, exception kept for the message), and the modules are locked again.
    [Fact]
    public void UnlockIsRefusedAndModulesAreLockedAgain()
    {
        var lt = new LeadToolsMultimedia.LeadToolsMultimedia();
        Assert.False(lt.UnlockModules());
        Assert.NotNull(lt.UnlockException);

        lt.LockModules();
    }
}
