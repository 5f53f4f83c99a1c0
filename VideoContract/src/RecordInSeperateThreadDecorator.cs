/*
 * Runs most recorder calls on a dedicated background thread with its own WPF Dispatcher. The
 * constructor starts the thread and waits until the dispatcher is created. The overridden members
 * then call the wrapped recorder through a synchronous Invoke, so the caller blocks until the work
 * is done on that thread. IsRecording, ResetAutoPause and every member not overridden here, such
 * as the events and StopRecordEasy, run on the caller's thread instead.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VideoContract
{
    public class RecordInSeperateThreadDecorator : IRecordDecoratorBase
    {
        private readonly Thread _thread;
        private Dispatcher _dispatcher;

        private readonly AutoResetEvent _areDispatcherCreated = new AutoResetEvent(false);


        public RecordInSeperateThreadDecorator(IRecord record)
            : base(record)
        {
            _thread = new Thread(DoWork);
            // As a background thread it does not keep the process running once all foreground
            // threads have ended.
            _thread.IsBackground = true;
            _thread.Start();

            // Blocks until DoWork has stored the dispatcher, so every member below finds
            // _dispatcher already set.
            _areDispatcherCreated.WaitOne();
        }

        void DoWork()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _areDispatcherCreated.Set();

            // Runs the message loop on this thread until Dispose calls InvokeShutdown.
            Dispatcher.Run();
        }
        public void Dispose()
        {
            _dispatcher.InvokeShutdown();
            _areDispatcherCreated.Dispose();
        }

        #region IRecord Member

        public override long FileSizeBytes
        {
            get
            {
                long result = 0;
                // The captured local is assigned on the dispatcher thread. Because Invoke waits
                // for the lambda to complete, the value is in place before it is returned.
                _dispatcher.Invoke(new Func<long>(() => result = base.FileSizeBytes));

                return result;
            }
        }

        public override double FileSizeMB
        {
            get
            {
                double result = 0;
                _dispatcher.Invoke(new Func<double>(() => result = base.FileSizeMB));

                return result;
            }
        }

        public override int FrameRate
        {
            get
            {
                int result = 0;
                _dispatcher.Invoke(new Func<int>(() => result = base.FrameRate));

                return result;
            }
        }

        public override bool IsRecording
        {
            get
            {
                // Read directly on the caller's thread, without waiting for work queued on the
                // dispatcher.
                return base.IsRecording;
            }
        }

        public override int VideoHeightRecord
        {
            get
            {
                int result = 0;
                _dispatcher.Invoke(new Func<int>(() => result = base.VideoHeightRecord));

                return result;
            }
        }

        public override int VideoWidthRecord
        {
            get
            {
                int result = 0;
                _dispatcher.Invoke(new Func<int>(() => result = base.VideoWidthRecord));

                return result;
            }
        }

        public override long GetFrameNr()
        {
            long result = 0;
            _dispatcher.Invoke(new Func<long>(() => result = base.GetFrameNr()));

            return result;
        }

        public override void CloseRecord()
        {
            _dispatcher.Invoke(new Action(() => base.CloseRecord()));
        }

        public override void InitRecord(VideoContainerFormat videoContainerFormat, VideoFrameFormat videoFrameFormat, VideoQuality aVideoQuality, int autopause, System.Drawing.Brush backgroundBrush, System.Drawing.Brush foregroundBrush, Map map)
        {
            // All InitRecord arguments are captured by the lambda and passed unchanged to the
            // wrapped recorder on the dispatcher thread.
            _dispatcher.Invoke(new Action(() => base.InitRecord(videoContainerFormat, videoFrameFormat, aVideoQuality, autopause, backgroundBrush, foregroundBrush, map)));
        }

        public override void PauseRecord()
        {
            _dispatcher.Invoke(new Action(() => base.PauseRecord()));
        }

        public override void ResetAutoPause()
        {
            // Calls the wrapped recorder on the caller's thread, exactly as the base class would.
            base.ResetAutoPause();
        }

        public override void SetFileName(string fileName, long lastFrameNr)
        {
            _dispatcher.Invoke(new Action(() => base.SetFileName(fileName, lastFrameNr)));
        }

        public override void SetFrameChanged()
        {
            _dispatcher.Invoke(new Action(() => base.SetFrameChanged()));
        }

        public override void SetFrameNr(long frameNr)
        {
            _dispatcher.Invoke(new Action(() => base.SetFrameNr(frameNr)));
        }

        public override void StartRecord()
        {
            // Start and stop run on the dispatcher thread one at a time, so they never overlap
            // with each other or with other marshalled calls to the recorder.
            _dispatcher.Invoke(new Action(() => base.StartRecord()));
        }

        public override void StopRecord()
        {
            _dispatcher.Invoke(new Action(() => base.StopRecord()));
        }

        #endregion
    }
}
