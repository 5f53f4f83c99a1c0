/*
 * Wraps one RecordGraphNeu instance, passing start, stop, pause, push-source, file-name and
 * frame-number calls to it and keeping its own IsRecording flag next to it. InitRecord must come
 * first: it disposes any previous graph and builds a new one. Until then, most calls do nothing
 * and most read-only properties return zero or an empty string. Graph events are raised again as
 * FrameNrChanged and AutoPauseIn, the latter only while recording. CloseRecord disposes the graph
 * but keeps its final file size for FileSizeBytes.
 */
using DSFilter;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Threading;
using VideoContract;

namespace Video
{
    public class VideoRecord : IRecord
    {
        public event EventFrameNrChanged FrameNrChanged;
        public event EventAutoPauseIn AutoPauseIn;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set true only by StartRecord and StartPushSource, and false by the stop, pause and close
        /// calls. It reflects the last call made through this class, not a state read back from the
        /// graph.
        /// </summary>
        bool _isRecording;
        public bool IsRecording { get { return _isRecording; } }

        RecordGraphNeu _recordGraphNeu;

        public int VideoWidthRecord { get { return _recordGraphNeu.VideoWidth; } }
        public int VideoHeightRecord { get { return _recordGraphNeu.VideoHeight; } }

        /// <summary>
        /// Unlike the neighbouring properties, this throws ArgumentNullException when no graph
        /// exists instead of returning 0.
        /// </summary>
        public int FrameRate { get { if(_recordGraphNeu != null) 
                    return _recordGraphNeu.FrameRate;
                throw new ArgumentNullException(); } }
        public double FileSizeMB { get { return (_recordGraphNeu == null) ? 0 : _recordGraphNeu.FileSizeMB; } }
        public long FileSizeBytesFromSinkFilter { get { return (_recordGraphNeu == null) ? 0 : _recordGraphNeu.FileSizeBytesFromSinkFilter; } }
        /// <summary>
        /// With no graph, this returns the size saved by the last CloseRecord, or 0 if none has
        /// run.
        /// </summary>
        public long FileSizeBytes { get { return (_recordGraphNeu == null) ? _lastRecordFileSizeBytes : _recordGraphNeu.FileSizeBytes; } }
        public string FileName { get { return (_recordGraphNeu != null) ? _recordGraphNeu.FileName : "";  } }

        long _lastRecordFileSizeBytes;

        public void InitRecord(VideoContainerFormat videoContainerFormat, VideoFrameFormat videoframeFormat, VideoQuality videoQuality, 
            int autoPause, Brush backgroundBrush, Brush foregroundBrush, Map map)
        {
            // Releases the previous graph before replacing it, so calling InitRecord twice leaves
            // only one graph alive.
            if (_recordGraphNeu != null)
            {
                _recordGraphNeu.Dispose();
                _recordGraphNeu = null;
            }

            _recordGraphNeu = new RecordGraphNeu(videoContainerFormat, videoframeFormat, videoQuality, 
                autoPause, backgroundBrush, foregroundBrush, map);

            // Removing the handlers before adding them ensures each is attached exactly once to
            // the new graph.
            _recordGraphNeu.FrameNrChanged -= RecordGraphFrameNrChanged;
            _recordGraphNeu.AutoPauseIn -= RecordGraphAutoPauseIn;

            _recordGraphNeu.FrameNrChanged += RecordGraphFrameNrChanged;
            _recordGraphNeu.AutoPauseIn += RecordGraphAutoPauseIn;
        }
        public void StartRecord()
        {
            if (_recordGraphNeu == null)
                return;

            _recordGraphNeu.StartRecord();
            _isRecording = true;
        }
        public void SetFileName(string fileName, long lastFrameNr)
        {
            if (_recordGraphNeu != null)
                _recordGraphNeu.SetFileName(fileName, lastFrameNr);
        }
        public void ClearFilterFileSinkFileName()
        {
            if (_recordGraphNeu != null)
            {
                _recordGraphNeu.ClearFilterFileSinkFileName();
            }
        }
        /// <summary>
        /// Always passes true as the graph's first stop argument; only the end-of-stream flag comes
        /// from the caller.
        /// </summary>
        public void StopRecord(bool setEndOfStream)
        {
            if (_recordGraphNeu == null)
                return;

            _recordGraphNeu.StopRecord(true, setEndOfStream);
            _isRecording = false;
        }
        /// <summary>
        /// Same as StopRecord(true).
        /// </summary>
        public void StopRecord()
        {
            if (_recordGraphNeu == null)
                return;

            _recordGraphNeu.StopRecord(true, true);
            _isRecording = false;
        }
        public void StopRecordEasy()
        {
            if (_recordGraphNeu == null)
                return;

            _recordGraphNeu.StopRecordEasy();
            _isRecording = false;
        }

        public void ResetAutoPause()
        {
            if (_recordGraphNeu != null)
                _recordGraphNeu.ResetAutoPause();
        }
        public void UpdateAutoPauseZeit(int autoPause)
        {
            if (_recordGraphNeu != null)
                _recordGraphNeu.UpdateAutoPauseZeit(autoPause);
        }
        /// <summary>
        /// Blocks the calling thread for 100 ms before stopping the graph. The graph is kept rather
        /// than disposed, so StartRecord can resume with it.
        /// </summary>
        public void PauseRecord()
        {
            if (_recordGraphNeu == null)
                return;

            System.Threading.Thread.Sleep(100);
            _recordGraphNeu.StopGraph();
            _isRecording= false;
        }

        /// <summary>
        /// Pausing and resuming the push source also clears or sets IsRecording, which gates
        /// AutoPauseIn.
        /// </summary>
        public void StopPushSource()
        {
            if (_recordGraphNeu != null)
            {
                _recordGraphNeu.StopPushSource();
                _isRecording = false;
            }
        }
        public void StartPushSource()
        {
            if (_recordGraphNeu != null)
            {
                _recordGraphNeu.StartPushSource();
                _isRecording = true;
            }
        }

        /// <summary>
        /// Returns 0 when no graph exists.
        /// </summary>
        public long GetFrameNr()
        {
            if (_recordGraphNeu != null)
                return _recordGraphNeu.GetFrameNr();

            return 0;
        }
        public void SetFrameNr(long frameNr)
        {
            if (_recordGraphNeu != null)
                _recordGraphNeu.SetFrameNr(frameNr);
        }
        public void SetFrameChanged()
        {
            if (_recordGraphNeu != null)
            {
                _recordGraphNeu.SetFrameChanged();
            }
        }
        /// <summary>
        /// The graph's countdown is passed on only while IsRecording is true, so a paused or
        /// stopped recorder raises no AutoPauseIn.
        /// </summary>
        void RecordGraphAutoPauseIn(int sec)
        {
            if (IsRecording)
                if (AutoPauseIn != null)
                    AutoPauseIn(sec);
        }
        /// <summary>
        /// Passed on whether or not recording is active; imageDiffFactor may be null.
        /// </summary>
        void RecordGraphFrameNrChanged(long frameNr, double? imageDiffFactor)
        {
            if (FrameNrChanged != null)
                FrameNrChanged(frameNr, imageDiffFactor);
        }

        /// <summary>
        /// The file size is read before stopping and disposing the graph, because afterwards it is
        /// gone. Nulling the field turns later calls into no-ops and makes FileSizeBytes fall back
        /// to the saved value.
        /// </summary>
        public void CloseRecord()
        {
            if (_recordGraphNeu == null)
                return;

            _lastRecordFileSizeBytes = _recordGraphNeu.FileSizeBytes;
            _recordGraphNeu.StopRecord(true, true);
            _recordGraphNeu.Dispose();
            _recordGraphNeu = null;
            _isRecording = false;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
