using System.Collections.Generic;
using System.Diagnostics;
using Xunit;

public class LeadToolsMultimediaTests
{
    private class Recorder : TraceListener
    {
        public readonly List<string> Lines = new List<string>();
        public override void Write(string message) { }
        public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }
    }

    // VI-14: as MainViewModel.OnActivate/OnDeactivate: the wrapper DLL is found and loaded, the unlock
    // is refused (UnlockModules false, exception kept for the message), and locking reaches the SDK.
    [Fact]
    public void UnlockIsRefusedAndLockReachesTheSdk()
    {
        var rec = new Recorder();
        Trace.Listeners.Add(rec);
        try
        {
            var lt = new LeadToolsMultimedia.LeadToolsMultimedia();
            Assert.False(lt.UnlockModules());
            Assert.NotNull(lt.UnlockException);

            lt.LockModules();
            Assert.Contains("Leadtools stand-in: UnlockModule(Multimedia) refused", rec.Lines);
            Assert.Contains("Leadtools stand-in: LockModules(Multimedia)", rec.Lines);
        }
        finally
        {
            Trace.Listeners.Remove(rec);
        }
    }
}
