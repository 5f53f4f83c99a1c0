using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Video;
using VideoContract;
using Xunit;

public class VideoRecordTests : IDisposable
{
    private const int W = 720, H = 576;
    private readonly IntPtr _frame = Marshal.AllocHGlobal(W * H * 4);
    private readonly string _file = Path.Combine(Path.GetTempPath(), "vr_" + Guid.NewGuid().ToString("N") + ".mpg");

    public void Dispose()
    {
        Marshal.FreeHGlobal(_frame);
        File.Delete(_file);
    }

    // VI-11: record as UntersuchungLiveViewModel does (InitRecord, SetFileName, StartRecord; the auto-pause
    // countdown pauses through StopPushSource; resume with ResetAutoPause + StartPushSource; StopRecordEasy).
    // Every frame given while recording is in the file (the stand-in filters write each frame as it is);
    // while paused nothing is counted; a new graph that appends to the file continues it and the frame count.
    [Fact]
    public void RecordAutoPauseResumeStopWritesEveryGivenFrame()
    {
        var map = new FakeMap(W * H * 4, W * 4, _frame);
        var rec = new Video.VideoRecord();
        var ack = new AutoResetEvent(false);
        var paused = new ManualResetEventSlim();
        long frameEvents = 0;
        rec.FrameNrChanged += (nr, diff) => Interlocked.Increment(ref frameEvents);
        rec.AutoPauseIn += sec =>
        {
            if (sec <= 0)
            {
                rec.StopPushSource(); // as AutoPauseRecord
                paused.Set();
            }
            ack.Set();
        };

        rec.InitRecord(VideoContainerFormat.DVVR_MPEG2, VideoFrameFormat.SD720x576_25FPS_H264_MP2, VideoQuality.CCIR_xxx_Medium,
            1, null, null, map);
        try
        {
            rec.SetFileName(_file, -1);
            rec.ResetAutoPause();
            rec.StartRecord();
            Assert.True(rec.IsRecording);

            int given = GiveUntilAutoPause(rec, map, ack, paused, 0);
            Assert.False(rec.IsRecording);
            Assert.Equal(given, rec.GetFrameNr());
            Thread.Sleep(1000); // longer than the grabber waits for a frame
            Assert.Equal(given, rec.GetFrameNr()); // paused: nothing counted

            paused.Reset();
            rec.ResetAutoPause();
            rec.StartPushSource();
            given = GiveUntilAutoPause(rec, map, ack, paused, given);
            rec.StopRecordEasy();
            Assert.Equal(given, rec.GetFrameNr());
            Assert.Equal(given, Interlocked.Read(ref frameEvents));
            Assert.Equal((long)given * W * H * 4, rec.FileSizeBytes);
            // the grabber hands the top-down picture on bottom-up (DIB order): a frame starts with its bottom row
            byte[] head = new byte[W * 4 + 1];
            using (var f = File.OpenRead(_file))
                f.Read(head, 0, head.Length);
            Assert.Equal(0xEE, head[0]);
            Assert.Equal(0x11, head[W * 4]);

            rec.InitRecord(VideoContainerFormat.DVVR_MPEG2, VideoFrameFormat.SD720x576_25FPS_H264_MP2, VideoQuality.CCIR_xxx_Medium,
                1, null, null, map);
            rec.SetFileName(_file, given);
            paused.Reset();
            rec.ResetAutoPause();
            rec.StartRecord();
            given = GiveUntilAutoPause(rec, map, ack, paused, given);
            rec.StopRecordEasy();
            Assert.Equal(given, rec.GetFrameNr());
            Assert.Equal((long)given * W * H * 4, new FileInfo(_file).Length);
        }
        finally
        {
            rec.CloseRecord();
        }
    }

    // VI-11: appending to a recording without its frame count goes on from the length of the file (MpegInfo:
    // first to last video time stamp plus one frame). The stand-ins write no MPEG, so the file is made here.
    [Fact]
    public void AppendingGoesOnFromTheLengthOfTheFile()
    {
        // sequence header 720x576 at 25 frames/s; video packets with time stamps 0 and 176400 (49 frames at 90 kHz)
        File.WriteAllBytes(_file, new byte[]
        {
            0, 0, 1, 0xB3, 0x2D, 0x02, 0x40, 0x13,
            0, 0, 1, 0xE0, 0, 8, 0x80, 0x80, 5, 0x21, 0x00, 0x01, 0x00, 0x01,
            0, 0, 1, 0xE0, 0, 8, 0x80, 0x80, 5, 0x21, 0x00, 0x0B, 0x62, 0x21
        });
        var rec = new Video.VideoRecord();
        rec.InitRecord(VideoContainerFormat.DVVR_MPEG2, VideoFrameFormat.SD720x576_25FPS_H264_MP2, VideoQuality.CCIR_xxx_Medium,
            1, null, null, new FakeMap(W * H * 4, W * 4, _frame));
        try
        {
            rec.SetFileName(_file, -1);
            Assert.Equal(50, rec.GetFrameNr());
        }
        finally
        {
            rec.CloseRecord();
        }
    }

    // CE-08: 007 records CamEasy's live Map (1080x1080, 20 fps) with InitRecord(MPEG4, RGB32, High, ...)
    [Fact]
    public void CE08_RecordCallOf007SetsTheGraphUpFor1080x1080At20Fps()
    {
        IntPtr buffer = Marshal.AllocHGlobal(1080 * 1080 * 4);
        var rec = new Video.VideoRecord();
        try
        {
            rec.InitRecord(VideoContainerFormat.MPEG4, VideoFrameFormat.RGB32, VideoQuality.High, 1, null, null,
                new FakeMap(1080 * 1080 * 4, 1080 * 4, buffer));
            Assert.Equal(1080, rec.VideoWidthRecord);
            Assert.Equal(1080, rec.VideoHeightRecord);
            Assert.Equal(20, rec.FrameRate);
        }
        finally
        {
            rec.CloseRecord();
            Marshal.FreeHGlobal(buffer);
        }
    }

    private int GiveUntilAutoPause(Video.VideoRecord rec, Map map, AutoResetEvent ack, ManualResetEventSlim paused, int given)
    {
        while (!paused.IsSet)
        {
            given++;
            var row = new byte[W * 4];
            for (int i = 0; i < row.Length; i++)
                row[i] = (byte)(0x10 + given);
            for (int y = 0; y < H; y++)
                Marshal.Copy(row, 0, _frame + y * W * 4, row.Length);
            for (int i = 0; i < row.Length; i++)
                row[i] = 0xEE; // bottom row of the picture
            Marshal.Copy(row, 0, _frame + (H - 1) * W * 4, row.Length);
            map.ShouldRecord = true;
            rec.SetFrameChanged();
            Assert.True(ack.WaitOne(3000), "frame " + given + " not recorded");
            Thread.Sleep(100);
        }
        return given;
    }
}
