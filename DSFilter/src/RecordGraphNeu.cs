/*
 * Builds and drives a DirectShow recording graph in which a push source feeds frames through an
 * OSD sample grabber, an MPEG-2 or H.264 encoder and a multiplexer into a file sink, with encoder,
 * multiplexer and sink chosen by the container format. The constructor assembles and connects the
 * whole chain. SetFileName then points the sink at a target file and seeds the frame counters.
 * StartRecord, PauseRecord and the stop methods drive the graph through IMediaControl, and Dispose
 * tears it down. Frames reported by the grabber's FrameRecorded event are relayed as
 * FrameNrChanged, together with an auto-pause countdown measured from the last reset.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using DirectShowLib.Utils;
using VideoContract;
using static DSFilter.FilterMPEG2Multiplexer;

namespace DSFilter
{
    /// <summary>
    /// filterGraph and hr are inherited from Graph and shared by every method here; filterGraph is
    /// null again after Dispose.
    /// </summary>
    public class RecordGraphNeu : Graph
    {

        #region Felder

        /// <summary>
        /// Sits between the push source and the encoder; its callback counts frames and raises
        /// FrameRecorded.
        /// </summary>
        private SampleGrabberRecord _sampleGrabberRecord;

        private FilterMPEG2Encoder _filterMPEG2Encoder;
        private FilterLEADH264Encoder _filterLEADH264Encoder;
        private FilterMPEG2Multiplexer _filterMPEG2Multiplexer;

        private FilterLEADMPEG2TransportMultiplexer _filterLEADMPEG2TransportMultiplexer;
        private FilterLEADISODemultiplexer _filterLEADISODemultiplexer;
        private FilterLEADMPEG2ProgramDemultiplexer _filterLEADMPEG2ProgramDemultiplexer;

        private FilterFileSink _filterFileSink;

        private FilterCamMobilePushSource _camMobilePushSource;
        private MpegInfo _mpegInfo;

        private int _videoWidth;
        private int _videoHeight;
        private FilterMP4Multiplexer _filterMP4Multiplexer;

        /// <summary>
        /// Reference time for the auto-pause countdown; reset by StartRecord and ResetAutoPause.
        /// </summary>
        private DateTime _letzteÄnderung = DateTime.Now;
        /// <summary>
        /// The constructor overwrites this from the frame format; SetFrameNr and SetFileName use it
        /// to convert between frames and time.
        /// </summary>
        private readonly int _frameRate = 25;
        /// <summary>
        /// Seconds until auto-pause; 0 switches the AutoPauseIn countdown off.
        /// </summary>
        private int _autoPause = 300;
        /// <summary>
        /// Used only for MP4_H264CUSTOM, where a stock File Writer replaces FilterFileSink, so
        /// after construction exactly one of the two is non-null.
        /// </summary>
        private IFileSinkFilter2 _filterFileWriter;
        /// <summary>
        /// Remembers which file name FileSizeBytesInitRecord was measured for, so the size is
        /// measured once per name.
        /// </summary>
        private string _lastFileNameUpdateFileSizeBytesInitRecord;
        /// <summary>
        /// StopRecord accepts this result from WaitForCompletion as a timeout rather than an error.
        /// </summary>
        private const int HR_TIMEOUT = unchecked((int)0x80004004);

        #endregion Felder

        #region Properties

        public IMediaControl MediaControl
        {
            // A cast of the same graph object; once Dispose has set filterGraph to null this
            // yields null.
            get { return (IMediaControl) filterGraph; }
        }


        public int VideoWidth
        {
            get { return _videoWidth; }
        }

        public int VideoHeight
        {
            get { return _videoHeight; }
        }

        public int FrameRate
        {
            get { return _frameRate; }
        }

        /// <summary>
        /// Dateigröße des Videos, MS Dateisystem FileInfo
        /// </summary>
        public long FileSizeBytes
        {
            // Reads the on-disk length of the sink's current file; returns 0 without a
            // FilterFileSink (MP4 recordings) or while the file doesn't exist yet.
            get
            {
                if (_filterFileSink != null)
                {
                    string fileName = _filterFileSink.FileName;
                    if (File.Exists(fileName))
                    {
                        var fileInfo = new FileInfo(fileName);
                        return fileInfo.Length;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Last known unchanged file size before record started. Is 0 if base file didn't exist.
        /// </summary>
        public long? FileSizeBytesInitRecord { get; set; }

        /// <summary>
        /// Dateigröße des Videos, DirectShow LibFileSink
        /// </summary>
        public long FileSizeBytesFromSinkFilter
        {
            // Adds the bytes the sink reports to the size the target had before recording, e.g.
            // 10,000,000 existing bytes plus 2,000,000 from the sink gives 12,000,000; an unset
            // init size counts as 0.
            get
            {
                if (_filterFileSink != null)
                {
                    long initBytes = 0;
                    if (FileSizeBytesInitRecord.HasValue)
                    {
                        initBytes = FileSizeBytesInitRecord.Value;
                    }

                    return initBytes + _filterFileSink.GetFileBytes();
                }

                return 0;
            }
        }

        public string FileName
        {
            get
            {
                // An empty string, not null, when there is no FilterFileSink, as for MP4
                // recordings.
                if (_filterFileSink != null)
                {
                    return _filterFileSink.FileName;
                }

                return "";
            }
        }


        public double FileSizeMB
        {
            // Binary megabytes: 5,242,880 bytes gives 5.0.
            get { return FileSizeBytes/1024.0/1024.0; }
        }

        /// <summary>
        /// Also raised via the grabber's FrameRecorded, so handlers can run on the thread that
        /// delivers samples.
        /// </summary>
        public event EventFrameNrChanged FrameNrChanged;
        public event EventAutoPauseIn AutoPauseIn;

        #endregion Properties

        /// <summary>
        /// Derives size and frame rate from the frame format, then builds the chain in order:
        /// source, grabber, encoder, multiplexer, sink. A container format with no encoder branch
        /// throws.
        /// </summary>
        public RecordGraphNeu(VideoContainerFormat videoContainerFormat, VideoFrameFormat videoFrameFormat,
            VideoQuality videoQuality, int autoPause, Brush backgroundBrush, Brush foregroundBrush, Map map)
        {
            _autoPause = autoPause;

            // FPS und Videogröße aus VideoFrameFormat ermitteln
            switch (videoFrameFormat)
            {
                case VideoFrameFormat.SD720x720_20FPS_H264_MKV:
                    _frameRate = 20;
                    _videoWidth = 720;
                    _videoHeight = 720;
                    break;
                case VideoFrameFormat.HD1080x1080_20FPS_H264_MKV:
                    _frameRate = 20;
                    _videoWidth = 1080;
                    _videoHeight = 1080;
                    break;
                case VideoFrameFormat.QHD1440x1440_20FPS_H264_MKV:
                    _frameRate = 20;
                    _videoWidth = 1440;
                    _videoHeight = 1440;
                    break;
                case VideoFrameFormat.SD720x576_25FPS_H264_MP2:
                    _frameRate = 25;
                    _videoWidth = 720;
                    _videoHeight = 576;
                    break;
                // Any other frame format falls back to 720x576 at 25 fps, the same as the SD MP2
                // case.
                default:
                    _frameRate = 25;
                    _videoWidth = 720;
                    _videoHeight = 576;
                    break;
            }

            // dshow.FilterGraph mit allen Filtern erstellen
            filterGraph = new FilterGraph() as IFilterGraph2;

            Marshal.ThrowExceptionForHR(hr);


            _camMobilePushSource = new FilterCamMobilePushSource();
            if (filterGraph != null)
            {
                filterGraph.AddFilter(_camMobilePushSource.BaseFilter, _camMobilePushSource.Name);
            }


            // Passes the dimensions and rate from the switch to the source before anything is
            // connected to its output.
            _camMobilePushSource.set_VideoSize(_videoWidth, _videoHeight, _frameRate);


            // outPin tracks the tail of the chain; each stage connects it to its own input and
            // then replaces it with its own output.
            IPin outPin = _camMobilePushSource.PinOut;

            _sampleGrabberRecord = new SampleGrabberRecord(backgroundBrush, foregroundBrush, map);
            // Each frame the grabber records is relayed as FrameNrChanged with the auto-pause
            // countdown.
            _sampleGrabberRecord.FrameRecorded += SampleGrabberRecordFrameRecorded;

            // If the graph could not be created, the constructor stops here, leaving the grabber
            // unconnected and the encoder, multiplexer and sink null.
            if (filterGraph == null)
            {
                return;
            }

            filterGraph.AddFilter(_sampleGrabberRecord.BaseFilter, _sampleGrabberRecord.Name);

            filterGraph.Connect(outPin, _sampleGrabberRecord.PinIn);
            outPin = _sampleGrabberRecord.PinOut;


            // MPEG-2 containers get the MPEG-2 encoder at fixed medium quality; the H.264
            // containers get the LEAD encoder at fixed high quality.
            if ((videoContainerFormat == VideoContainerFormat.DVVR_MPEG2) ||
                (videoContainerFormat == VideoContainerFormat.ISO_MPEG2))
            {
                _filterMPEG2Encoder = new FilterMPEG2Encoder(videoContainerFormat, videoFrameFormat,
                    VideoQuality.CCIR_xxx_Medium, FilterMPEG2Encoder.AspectRatio.UNKNOWN, dInterlacing: 1,
                    bMode1080P: false);
                filterGraph.AddFilter(_filterMPEG2Encoder.BaseFilter, _filterMPEG2Encoder.Name);
                filterGraph.Connect(outPin, _filterMPEG2Encoder.PinIn);
                outPin = _filterMPEG2Encoder.PinOut;
            }
            else if ((videoContainerFormat == VideoContainerFormat.MKV_H264) ||
                     (videoContainerFormat == VideoContainerFormat.MKV_H264CUSTOM) ||
                     (videoContainerFormat == VideoContainerFormat.MP4_H264CUSTOM))
            {
                _filterLEADH264Encoder = new FilterLEADH264Encoder(VideoQuality.CCIR_xxx_High);
                filterGraph.AddFilter(_filterLEADH264Encoder.BaseFilter, _filterLEADH264Encoder.Name);
                filterGraph.Connect(outPin, _filterLEADH264Encoder.PinIn);
                outPin = _filterLEADH264Encoder.PinOut;
            }
            else
            {
                throw new Exception("Nicht unterstütztes Video Format: " + videoContainerFormat.ToString());
            }

            // Must run after the grabber's input and output are connected, because it reads the
            // grabber's connected media type; it sets the frame size that BufferCB uses.
            _sampleGrabberRecord.SaveSizeInfo();

            // All containers except MP4_H264CUSTOM use FilterMPEG2Multiplexer, built with the
            // container format; MP4 gets FilterMP4Multiplexer.
            if (videoContainerFormat == VideoContainerFormat.ISO_MPEG2)
            {
                _filterMPEG2Multiplexer = new FilterMPEG2Multiplexer(videoContainerFormat, false);
                filterGraph.AddFilter(_filterMPEG2Multiplexer.BaseFilter, _filterMPEG2Multiplexer.Name);
                filterGraph.Connect(outPin, _filterMPEG2Multiplexer.PinIn);
                outPin = _filterMPEG2Multiplexer.PinOut;
            }

            else if (videoContainerFormat == VideoContainerFormat.DVVR_MPEG2)
            {
                _filterMPEG2Multiplexer = new FilterMPEG2Multiplexer(videoContainerFormat, false);
                filterGraph.AddFilter(_filterMPEG2Multiplexer.BaseFilter, _filterMPEG2Multiplexer.Name);
                filterGraph.Connect(outPin, _filterMPEG2Multiplexer.PinIn);
                outPin = _filterMPEG2Multiplexer.PinOut;
            }
            else if (videoContainerFormat == VideoContainerFormat.MKV_H264)
            {
                _filterMPEG2Multiplexer = new FilterMPEG2Multiplexer(videoContainerFormat, false);
                filterGraph.AddFilter(_filterMPEG2Multiplexer.BaseFilter, _filterMPEG2Multiplexer.Name);
                filterGraph.Connect(outPin, _filterMPEG2Multiplexer.PinIn);
                outPin = _filterMPEG2Multiplexer.PinOut;
            }
            else if (videoContainerFormat == VideoContainerFormat.MP4_H264CUSTOM)
            {
                _filterMP4Multiplexer = new FilterMP4Multiplexer();
                filterGraph.AddFilter(_filterMP4Multiplexer.BaseFilter, _filterMP4Multiplexer.Name);
                filterGraph.Connect(outPin, _filterMP4Multiplexer.PinIn);
                outPin = _filterMP4Multiplexer.PinOut;
            }
            else if (videoContainerFormat == VideoContainerFormat.MKV_H264CUSTOM)
            {
                _filterMPEG2Multiplexer = new FilterMPEG2Multiplexer(videoContainerFormat, false);
                filterGraph.AddFilter(_filterMPEG2Multiplexer.BaseFilter, _filterMPEG2Multiplexer.Name);
                filterGraph.Connect(outPin, _filterMPEG2Multiplexer.PinIn);
                outPin = _filterMPEG2Multiplexer.PinOut;
            }
            else
            {
                throw new Exception("Nicht unterstütztes Video Format: " + videoContainerFormat.ToString());
            }


            // MKV_H264 writes a transport stream, the other FilterFileSink cases write a program
            // stream, and MP4 uses a stock File Writer instead.
            if (videoContainerFormat == VideoContainerFormat.ISO_MPEG2)
            {
                _filterFileSink = new FilterFileSink(OutputStreamType.RESULT_STREAM_PROGRAM);
                filterGraph.AddFilter(_filterFileSink.BaseFilter, _filterFileSink.Name);
                filterGraph.Connect(outPin, _filterFileSink.PinIn);
            }
            else if (videoContainerFormat == VideoContainerFormat.DVVR_MPEG2)
            {
                _filterFileSink = new FilterFileSink(OutputStreamType.RESULT_STREAM_PROGRAM);

                filterGraph.AddFilter(_filterFileSink.BaseFilter, _filterFileSink.Name);
                filterGraph.Connect(outPin, _filterFileSink.PinIn);
            }
            else if (videoContainerFormat == VideoContainerFormat.MKV_H264)
            {
                _filterFileSink = new FilterFileSink(OutputStreamType.RESULT_STREAM_TRANSPORT);

                filterGraph.AddFilter(_filterFileSink.BaseFilter, _filterFileSink.Name);
                filterGraph.Connect(outPin, _filterFileSink.PinIn);
            }
            else if (videoContainerFormat == VideoContainerFormat.MP4_H264CUSTOM)
            {
                // Initially writes to temp.mp4 in the temp folder; SetFileName later redirects the
                // writer to the real target.
                _filterFileWriter = new FileWriter() as IFileSinkFilter2;

                hr = _filterFileWriter.SetFileName(
                    Path.Combine(Path.GetTempPath(), "temp.mp4"), null);
                DsError.ThrowExceptionForHR(hr);


                hr = filterGraph.AddFilter((IBaseFilter) _filterFileWriter, "File Writer");
                DsError.ThrowExceptionForHR(hr);

                IPin ipinInMp4 = DsFindPin.ByDirection((IBaseFilter) _filterFileWriter, PinDirection.Input, 0);


                hr = filterGraph.Connect(outPin, ipinInMp4);
                DsError.ThrowExceptionForHR(hr);
                // Only the pin reference from the lookup is released; the connection itself stays
                // in the graph.
                Marshal.ReleaseComObject(ipinInMp4);
            }
            else if (videoContainerFormat == VideoContainerFormat.MKV_H264CUSTOM)
            {
                _filterFileSink = new FilterFileSink(OutputStreamType.RESULT_STREAM_PROGRAM);

                filterGraph.AddFilter(_filterFileSink.BaseFilter, _filterFileSink.Name);
                filterGraph.Connect(outPin, _filterFileSink.PinIn);
            }
            else
            {
                throw new Exception("Nicht unterstütztes Video Format: " + videoContainerFormat.ToString());
            }
        }

        /// <summary>
        /// Reports the grabber's current frame and diff factor. If a handler exists and auto-pause
        /// is on, it also reports the seconds left: with _autoPause 300 and 42.7 s elapsed it
        /// passes 300 - 42 = 258, going negative once the time has run out.
        /// </summary>
        private void PublishFrameNrChanged()
        {
            FrameNrChanged?.Invoke(_sampleGrabberRecord.AktFrameNr, _sampleGrabberRecord.ImageDiffFactor);

            if (AutoPauseIn == null || _autoPause == 0)
            {
                return;
            }

            var zeitSeitÄnderung = DateTime.Now - _letzteÄnderung;
            AutoPauseIn(_autoPause - (int) zeitSeitÄnderung.TotalSeconds);
        }

        /// <summary>
        /// Detaches the sinks first, then stops the graph if its state (queried with a 100 ms
        /// timeout) is not Stopped. After all pins are disconnected, each remaining wrapper is
        /// disposed and nulled.
        /// </summary>
        public override void Dispose()
        {
            if (_filterFileSink != null)
            {
                _filterFileSink.SetSinkToNull();
                _filterFileSink.Dispose();
                _filterFileSink = null;
            }

            if (_filterFileWriter != null)
            {
                // Clears the writer's target file name before the graph is stopped.
                _filterFileWriter.SetFileName(null, null);
                _filterFileWriter = null;
            }

            MediaControl.GetState(100, out var filterState);

            if (filterState != FilterState.Stopped)
            {
                MediaControl.Stop();
            }

            FilterGraphTools.DisconnectAllPins((IGraphBuilder) filterGraph);

            if (_sampleGrabberRecord != null)
            {
                _sampleGrabberRecord.UnregisterCallback();
                _sampleGrabberRecord.Dispose();
                _sampleGrabberRecord = null;
            }

            if (_filterFileSink != null)
            {
                _filterFileSink.Dispose();
                _filterFileSink = null;
            }

            if (_filterMPEG2Multiplexer != null)
            {
                _filterMPEG2Multiplexer.Dispose();
                _filterMPEG2Multiplexer = null;
            }

            if (_filterMP4Multiplexer != null)
            {
                _filterMP4Multiplexer.Dispose();
                _filterMP4Multiplexer = null;
            }

            if (_filterLEADISODemultiplexer != null)
            {
                _filterLEADISODemultiplexer.Dispose();
                _filterLEADISODemultiplexer = null;
            }

            if (_filterLEADMPEG2ProgramDemultiplexer != null)
            {
                _filterLEADMPEG2ProgramDemultiplexer.Dispose();
                _filterLEADMPEG2ProgramDemultiplexer = null;
            }

            if (_filterLEADH264Encoder != null)
            {
                _filterLEADH264Encoder.Dispose();
                _filterLEADH264Encoder = null;
            }

            if (_filterMPEG2Encoder != null)
            {
                _filterMPEG2Encoder.Dispose();
                _filterMPEG2Encoder = null;
            }

            if (_camMobilePushSource != null)
            {
                _camMobilePushSource.Dispose();
                _camMobilePushSource = null;
            }

            filterGraph = null;
        }

        /// <summary>
        /// Restarts the countdown, so the next AutoPauseIn reports the full _autoPause again.
        /// </summary>
        public void ResetAutoPause()
        {
            _letzteÄnderung = DateTime.Now;
        }


        /// <summary>
        /// Runs the graph and restarts the auto-pause countdown; a failing HRESULT from Run throws.
        /// </summary>
        public void StartRecord()
        {
            Thread.Sleep(1);
            hr = MediaControl.Run();
            DsError.ThrowExceptionForHR(hr);

            Thread.Sleep(1);

            _letzteÄnderung = DateTime.Now;
        }

        /// <summary>
        /// When the graph is running and setEndOfStream is set, asks the grabber to emit
        /// end-of-stream and waits up to 5 s for completion. It then stops the graph, publishing
        /// the frame number both before and after Stop.
        /// </summary>
        public void StopRecord(bool setFileSinkToNull = true, bool setEndOfStream = true)
        {
            Thread.Sleep(1);

            // Waits without a timeout (-1) for the graph to settle before deciding whether
            // end-of-stream is needed.
            DsError.ThrowExceptionForHR(MediaControl.GetState(-1, out var graphState));

            if (graphState == FilterState.Running && setEndOfStream)
            {
                _sampleGrabberRecord.SetEndOfStream();
                Thread.Sleep(1);

                hr = ((IMediaEvent) MediaControl).WaitForCompletion(5000, out EventCode _);
                // A timeout is accepted; any other failure throws.
                if (hr != HR_TIMEOUT)
                    DsError.ThrowExceptionForHR(hr);
                Thread.Sleep(1);
            }

            PublishFrameNrChanged();


            var mediaControl = MediaControl;
            if (mediaControl != null)
            {
                DsError.ThrowExceptionForHR(mediaControl.Stop());
                Thread.Sleep(1);
            }

            PublishFrameNrChanged();

            // Resets the Output value that SetFileName sets to 2; skipped when the caller passes
            // setFileSinkToNull false.
            if (_filterFileSink != null & setFileSinkToNull)
            {
                _filterFileSink.Output = 0;
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Stops without the end-of-stream handshake, then stops the push source and resets the
        /// sink's Output.
        /// </summary>
        public void StopRecordEasy()
        {
            Thread.Sleep(1);

            var mediaControl = MediaControl;
            if (mediaControl != null)
            {
                DsError.ThrowExceptionForHR(mediaControl.Stop());
                Thread.Sleep(1);
            }

            StopPushSource();

            Thread.Sleep(1);

            if (_filterFileSink != null)
            {
                _filterFileSink.Output = 0;
                Thread.Sleep(1);
            }
        }

        public void SetFileSinkToNull()
        {
            if (_filterFileSink != null)
            {
                _filterFileSink.Output = 0;
                Thread.Sleep(1);
            }
        }

        public void PauseRecord()
        {
            Thread.Sleep(1);

            hr = MediaControl.Pause();
            DsError.ThrowExceptionForHR(hr);


            Thread.Sleep(1);
            PublishFrameNrChanged();
        }

        /// <summary>
        /// Sets the source's next frame number and aligns the multiplexer's start time: frame 500
        /// at 25 fps gives 500*1000/25 = 20000 ms.
        /// </summary>
        public void SetFrameNr(long frameNr)
        {
            _camMobilePushSource.SetFrameNr(frameNr);

            if (_filterMPEG2Multiplexer != null)
            {
                _filterMPEG2Multiplexer.InitialTimeMS = frameNr*1000/_frameRate;
            }
        }

        public void StopPushSource()
        {
            if (_camMobilePushSource != null)
            {
                _camMobilePushSource.Stop();
            }
        }

        public void StartPushSource()
        {
            _camMobilePushSource.Run();
        }

        /// <summary>
        /// Lets BufferCB stop waiting and pass the next frame.
        /// </summary>
        public void SetFrameChanged()
        {
            if (_sampleGrabberRecord != null)
            {
                _sampleGrabberRecord.IsNewFrame = true;
            }
        }

        /// <summary>
        /// Returns 0 once the grabber is gone, as after Dispose.
        /// </summary>
        public long GetFrameNr()
        {
            if (_sampleGrabberRecord == null)
            {
                return 0;
            }


            return _sampleGrabberRecord.AktFrameNr;
        }

        public void ClearFilterFileSinkFileName()
        {
            if (_filterFileSink != null)
            {
                // Replaces the sink's name with the fixed name old_video, so a later SetFileName
                // with the real name counts as a change and re-seeds the frame numbers.
                _filterFileSink.FileName = "old_video";
            }
        }

        /// <summary>
        /// With a FilterFileSink, first measures the file's pre-record size. Only if fileName
        /// differs from the sink's current name does it seed the grabber and source frame counters:
        /// from lastFrameNr when not -1, else from the existing file's parsed duration, else 0. MP4
        /// recordings only retarget the File Writer.
        /// </summary>
        public void SetFileName(string fileName, long lastFrameNr)
        {
            if (_filterFileSink != null)
            {
                UpdateFileSizeBytesInitRecord(fileName);

                if (_filterFileSink.FileName != fileName)
                {
                    if (lastFrameNr != -1)
                    {
                        _sampleGrabberRecord.AktFrameNr = lastFrameNr;
                        _camMobilePushSource.SetFrameNr(lastFrameNr);
                    }
                    else if (File.Exists(fileName))
                    {
                        _mpegInfo = new MpegInfo(fileName);
                        _mpegInfo.Parse();

                        // Rounds duration times frame rate to the nearest frame: a duration of 4.0
                        // at 20 fps gives 80.5, truncated to 80.
                        var newFrameNr = (long) (_mpegInfo.VideoInfo.Duration*_frameRate + 0.5);

                        _sampleGrabberRecord.AktFrameNr = newFrameNr;
                        _camMobilePushSource.SetFrameNr(newFrameNr);
                    }
                    else
                    {
                        _sampleGrabberRecord.AktFrameNr = 0;
                        _camMobilePushSource.SetFrameNr(0);
                    }
                }

                _filterFileSink.FileName = fileName;
                // Output 2 is set and committed on every call, even when the name is unchanged.
                _filterFileSink.Output = 2;
                _filterFileSink.ModulConfigCommit();
            }
            else
            {
                // MP4 Record
                if (_filterFileWriter != null)
                {
                    _filterFileWriter.SetFileName(fileName, null);
                }
            }
        }

        /// <summary>
        /// Measures only when no size is stored yet or the name has changed, so repeated calls for
        /// the same file keep the first measurement even after recording has grown the file. Empty
        /// names and missing files give 0.
        /// </summary>
        private void UpdateFileSizeBytesInitRecord(string fileName)
        {
            if (!FileSizeBytesInitRecord.HasValue || _lastFileNameUpdateFileSizeBytesInitRecord != fileName)
            {
                _lastFileNameUpdateFileSizeBytesInitRecord = fileName;
                if (!string.IsNullOrEmpty(fileName))
                {
                    FileInfo fi = new FileInfo(fileName);
                    if (fi.Exists)
                    {
                        FileSizeBytesInitRecord = fi.Length;
                    }
                    else
                    {
                        FileSizeBytesInitRecord = 0;
                    }
                }
                else
                {
                    FileSizeBytesInitRecord = 0;
                }
            }
        }

        /// <summary>
        /// Ignores its arguments and republishes from the grabber's own state.
        /// </summary>
        private void SampleGrabberRecordFrameRecorded(long frameNr, double? imgDiffFactor)
        {
            PublishFrameNrChanged();
        }

        /// <summary>
        /// Takes effect on the next publish; 0 stops the countdown events.
        /// </summary>
        public void UpdateAutoPauseZeit(int autoPause)
        {
            _autoPause = autoPause;
        }
    }
}
