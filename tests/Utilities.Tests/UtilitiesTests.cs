/*
 * Checks helpers from Utilities: Chunk and AsNormalized, SignalingConcurrentQueue handing batches
 * from a producer thread to a waiting consumer, and DirectoryCopierSync. In DirectoryCopierSync,
 * CopyDirectory queues a copy that Start then runs, raising progress events and returning the
 * files it left out. The copy tests build a tree under a GUID-named temp folder and delete it in
 * finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Utilities;
using Utilities.IO;
using Xunit;

public class UtilitiesTests
{
    // MI-15
    [Fact]
    public void MI15_ChunkAndVectorExtensions()
    {
        // Five items in chunks of two give [1,2], [3,4] and a short last chunk [5].
        var chunks = new[] { 1, 2, 3, 4, 5 }.Chunk(2).Select(c => c.ToArray()).ToArray();
        Assert.Equal(new[] { new[] { 1, 2 }, new[] { 3, 4 }, new[] { 5 } }, chunks);

        // The length of (3, 4) is 5, so the unit vector is (0.6, 0.8).
        var n = new System.Numerics.Vector2(3, 4).AsNormalized();
        Assert.Equal(0.6f, n.X, 5);
        Assert.Equal(0.8f, n.Y, 5);
    }

    [Fact]
    public void Chunk_RejectsNonPositiveSizeWhenEnumerated()
    {
        // No exception is thrown yet: the size check runs only once the sequence is enumerated.
        var chunks = new[] { 1 }.Chunk(0);
        Assert.Throws<ArgumentException>(() => chunks.ToList());
    }

    // MI-15/16 helpers other parts call: SignalingConcurrentQueue (009, 020, 024, 007)
    [Fact]
    public void SignalingConcurrentQueue_DeliversBatchesInOrderAcrossThreads()
    {
        using (var queue = new SignalingConcurrentQueue<string>(SignalingConcurrentQueue<string>.SignalingStrategy.MONITOR))
        {
            var producer = new Thread(() => { for (var i = 0; i < 100; i++) queue.Enqueue(i.ToString()); });
            producer.Start();
            var received = new System.Collections.Generic.List<string>();
            while (received.Count < 100)
                received.AddRange(queue.WaitForNextItems());
            producer.Join();
            Assert.Equal(Enumerable.Range(0, 100).Select(i => i.ToString()), received);
            // Everything was taken, so the non-blocking GetNextItems finds nothing left.
            Assert.Empty(queue.GetNextItems());
        }
    }

    [Fact]
    public void SignalingConcurrentQueue_SignalWakesWaiterEvenWhenGivenBeforeTheWait()
    {
        var queue = new SignalingConcurrentQueue<object>(1500);
        queue.Signal();
        // The signal given before waiting is kept, so this wait returns at once with an empty
        // batch.
        Assert.Empty(queue.WaitForNextItems());

        string[] got = null;
        var waiter = new Thread(() => got = queue.WaitForNextItems().Select(o => (string)o).ToArray());
        waiter.Start();
        // Gives the waiter time to block, so the next Signal tests waking a thread that is already
        // waiting.
        Thread.Sleep(50);
        queue.Signal();
        Assert.True(waiter.Join(2000));
        Assert.Empty(got);

        queue.Dispose();
        // After Dispose a wait still returns, with no items.
        Assert.Empty(queue.WaitForNextItems());
    }

    // DirectoryCopierSync (007 project export/import)
    [Fact]
    public void DirectoryCopierSync_CopiesTreeWithProgress()
    {
        var root = Path.Combine(Path.GetTempPath(), "dcs_" + Guid.NewGuid().ToString("N"));
        var src = Path.Combine(root, "src");
        var dst = Path.Combine(root, "dst");
        try
        {
            Directory.CreateDirectory(Path.Combine(src, "sub", "empty"));
            File.WriteAllBytes(Path.Combine(src, "a.bin"), new byte[3000000]);
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "Haltung 1");
            File.WriteAllText(Path.Combine(src, "Thumbs.db"), "x");

            // The ignore name is lower case while the file is Thumbs.db, so matching ignores case;
            // the skipped file adds nothing to the total.
            var copier = new DirectoryCopierSync { FileNamesToIgnore = new[] { "thumbs.db" } };
            long total = -1, last = -1;
            var completed = false;
            copier.TotalBytesToCopyChanged += t => total = t;
            copier.BytesCopiedChanged += b => { Assert.True(b >= last); last = b; };
            copier.Completed += () => completed = true;

            copier.CopyDirectory(src, dst, true);
            var notCopied = copier.Start();

            Assert.Empty(notCopied);
            Assert.True(completed);
            // 3000000 bytes of a.bin plus the 9 ASCII bytes of "Haltung 1".
            Assert.Equal(3000000 + 9, total);
            Assert.Equal(total, last);
            Assert.Equal("Haltung 1", File.ReadAllText(Path.Combine(dst, "sub", "b.txt")));
            Assert.Equal(3000000, new FileInfo(Path.Combine(dst, "a.bin")).Length);
            Assert.True(Directory.Exists(Path.Combine(dst, "sub", "empty")));
            Assert.False(File.Exists(Path.Combine(dst, "Thumbs.db")));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void DirectoryCopierSync_ExistingTargetWithoutOverwriteIsReportedNotCopied()
    {
        var root = Path.Combine(Path.GetTempPath(), "dcs_" + Guid.NewGuid().ToString("N"));
        var src = Path.Combine(root, "src");
        var dst = Path.Combine(root, "dst");
        try
        {
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(dst);
            File.WriteAllText(Path.Combine(src, "a.txt"), "new");
            File.WriteAllText(Path.Combine(src, "b.txt"), "b");
            File.WriteAllText(Path.Combine(dst, "a.txt"), "old");

            var copier = new DirectoryCopierSync();
            // Overwrite is false, so the existing a.txt must stay unchanged and be reported.
            copier.CopyDirectory(src, dst, false);
            var notCopied = copier.Start();

            Assert.Equal(new[] { "a.txt" }, notCopied.Select(f => f.Name));
            Assert.Equal("old", File.ReadAllText(Path.Combine(dst, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dst, "b.txt")));
            // The refused file is also kept as the last job error, with the job's source file in
            // Item2.
            Assert.Equal("a.txt", copier.LastCopyJobException.Item2.Source.Name);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
