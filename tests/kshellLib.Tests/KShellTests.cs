using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using kshellLib;
using kshellLib.Helpers;
using Xunit;

public class KShellTests
{
    // MI-06: the start screen's helper finds the installed program under the program-files folder
    // and starts it, but refuses while an instance of it runs.
    [Fact]
    public void MI06_FindsInstalledProgramAndRefusesStartWhileOneRuns()
    {
        if (Environment.OSVersion.Platform != PlatformID.Unix) return; // uses a shell script as the program

        var root = Path.Combine(Path.GetTempPath(), "kshell_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        var programFiles = Path.Combine(root, "pf");
        Environment.SetEnvironmentVariable("PROGRAMFILES(X86)", programFiles);
        Environment.SetEnvironmentVariable("PROGRAMFILES", programFiles);

        // The helper builds Windows paths (base + "\Renveno GmbH\..."). On Linux File.Exists takes
        // that whole string as one file name, while Mono's process start turns the backslashes
        // into folders, so the program is put at both places.
        var exe = programFiles + @"\Renveno GmbH\CompactPlus\CompactPlus.exe";
        var marker = Path.Combine(root, "started.txt");
        foreach (var path in new[] { exe, exe.Replace('\\', '/') })
        {
            Directory.CreateDirectory(path.Substring(0, path.LastIndexOfAny(new[] { '\\', '/' })));
            File.WriteAllText(path, "#!/bin/sh\necho started >> '" + marker + "'\n");
            Process.Start("chmod", "+x '" + path + "'").WaitForExit();
        }

        Process running = null;
        try
        {
            // The helper's BackgroundWorker polls forever; without this it would register with
            // xunit's test context, which waits for every started async operation to end.
            SynchronizationContext.SetSynchronizationContext(null);
            var helper = new RenvenoApplicationHelper(false);
            Assert.Equal(1, helper.FoundApplictions);
            Assert.Equal("CompactPlus", helper.ApplicationName);
            Assert.Equal(exe, helper.CompactPlusSoftwarePath);
            Assert.Equal(string.Empty, helper.ZalvoDorSoftwarePath);

            // An instance named CompactPlus runs: the start is refused.
            var fake = Path.Combine(root, "CompactPlus");
            File.Copy("/bin/sleep", fake);
            Process.Start("chmod", "+x '" + fake + "'").WaitForExit();
            running = Process.Start(new ProcessStartInfo(fake, "30") { UseShellExecute = false });
            Thread.Sleep(300);
            StartUnderMono(helper);
            Thread.Sleep(1000);
            Assert.False(File.Exists(marker));

            running.Kill();
            running.WaitForExit();
            running = null;
            StartUnderMono(helper);
            for (var i = 0; i < 50 && !File.Exists(marker); i++) Thread.Sleep(100);
            Assert.True(File.Exists(marker));
        }
        finally
        {
            if (running != null && !running.HasExited) running.Kill();
            Directory.Delete(root, true);
        }
    }

    // Mono reads a process name only when asked, so a process of this busy machine that ends
    // during the helper's scan of the process list throws there (Windows takes the names with the
    // list); such a scan is repeated.
    private static void StartUnderMono(RenvenoApplicationHelper helper)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                helper.StartCompactPlusSoftware();
                return;
            }
            catch (InvalidOperationException) when (attempt < 10)
            {
            }
        }
    }

    // MI-07: the PIN check stays in force; a wrong PIN or no input keeps the kiosk locked.
    // (No test enters a valid PIN.)
    [Theory]
    [InlineData("")]
    [InlineData("12345")]
    public void MI07_WrongPinStaysLocked(string input)
    {
        Assert.Equal(UnlockState.LOCKED, PasswordHelper.UnlockAttempt(input));
    }
}
