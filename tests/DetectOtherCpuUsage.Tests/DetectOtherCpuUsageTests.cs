using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

public class DetectOtherCpuUsageTests
{
    // MI-02: a busy allowed process shows up in OkCpuUsage; the rest of the total is "other".
    [Fact]
    public void BusyAllowedProcessIsCountedAsOk()
    {
        var me = Process.GetCurrentProcess();
        // Windows names "Process" counter instances by process name, Mono by process id.
        string instance = Type.GetType("Mono.Runtime") != null ? me.Id.ToString() : me.ProcessName;
        bool busy = true;
        var spinner = new Thread(() => { while (Volatile.Read(ref busy)) { } }) { IsBackground = true };
        spinner.Start();

        var detect = new DetectOtherCpuUsage.DetectOtherCpuUsage(new[] { instance });
        try
        {
            detect.Start();
            Assert.True(detect.IsOpen);
            var sw = Stopwatch.StartNew();
            while (detect.OkCpuUsage <= 0 && sw.ElapsedMilliseconds < 6000)
                Thread.Sleep(100);

            // the busy thread of this process is counted as allowed use (its share depends on the machine's load)
            Assert.True(detect.OkCpuUsage > 0f, "ok " + detect.OkCpuUsage);
            Assert.True(detect.TotalCpuUsage > 0f, "total " + detect.TotalCpuUsage);
        }
        finally
        {
            detect.Stop();
            Volatile.Write(ref busy, false);
        }
        Assert.False(detect.IsOpen);
    }
}
