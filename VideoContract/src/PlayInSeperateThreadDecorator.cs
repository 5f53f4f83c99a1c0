/*
 * Runs selected player calls on a dedicated background thread that owns a WPF Dispatcher. The
 * constructor starts the thread and blocks until the dispatcher exists. The overridden members
 * then hand their work to that thread with a synchronous Invoke, so the caller waits and the inner
 * player receives those calls on the one thread. Members not overridden here, and the
 * CurrentPositionFrameNr getter, still run on the caller's thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VideoContract
{
    public class PlayInSeperateThreadDecorator : IPlayDecoratorBase
    {
        private readonly Thread _thread;
        private Dispatcher _dispatcher;

        private readonly AutoResetEvent _areDispatcherCreated = new AutoResetEvent(false);


        public PlayInSeperateThreadDecorator(IPlay play)
            : base(play)
        {
            _thread = new Thread(DoWork);
            _thread.IsBackground = true;
            _thread.Start();

            // Without this wait, a call made right after construction could use _dispatcher before
            // the worker thread has assigned it.
            _areDispatcherCreated.WaitOne();
        }

        void DoWork()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _areDispatcherCreated.Set();

            // Processes queued work until the InvokeShutdown in Dispose ends the loop and lets the
            // thread finish.
            Dispatcher.Run();
        }

        public void Dispose()
        {
            _dispatcher.InvokeShutdown();
            _areDispatcherCreated.Dispose();
        }
        public override int CurrentPositionFrameNr
        {
            get
            {
                return base.CurrentPositionFrameNr;
            }
            set
            {
                // An assignment expression yields the assigned value, which lets the lambda fit
                // Func<int>.
                _dispatcher.Invoke(new Func<int>(() => base.CurrentPositionFrameNr = value));
            }
        }

        public override double Duration
        {
            get
            {
                double result = 0;
                // Invoke returns only after the lambda has run, so result already holds the inner
                // value when it is returned.
                _dispatcher.Invoke(new Func<double>(() => result = base.Duration));
                return result;
            }
        }

        public override double PlayRate
        {
            get
            {
                double result = 0;
                _dispatcher.Invoke(new Func<double>(() => result = base.PlayRate));
                return result;
            }
            set
            {
                _dispatcher.Invoke(new Func<double>(() => base.PlayRate = value));

            }
        }

        public override void ClosePlayer()
        {
            _dispatcher.Invoke(new Action(() => base.ClosePlayer()));
        }

        public override void OpenPlayer(string videoPfad, Brush backgroundBrush, Brush foregroundBrush, SampleGrabberOSD.SampleGrabberModus sampleGrabberModus, int videoWidth, int videoHeight, string infoText, double framesPerSecond, VideoContainerFormat videoTyp = VideoContainerFormat.MPEG2)
        {
            _dispatcher.Invoke(new Action(() => base.OpenPlayer(videoPfad, backgroundBrush, foregroundBrush, sampleGrabberModus, videoWidth, videoHeight, infoText, framesPerSecond, videoTyp)));
        }

        public override void Pause()
        {
            _dispatcher.Invoke(new Action(() => base.Pause()));
        }

        public override void Play()
        {
            _dispatcher.Invoke(new Action(() => base.Play()));
        }

        public override void Stop()
        {
            _dispatcher.Invoke(new Action(() => base.Stop()));
        }

        public override void WaitForRender(int millisecondsTimeout)
        {
            _dispatcher.Invoke(new Action(() => base.WaitForRender(millisecondsTimeout)));
            // Posts an empty action at ApplicationIdle priority and waits for it. This method
            // therefore returns only after the dispatcher has handled all higher-priority work
            // queued before it.
            _dispatcher.BeginInvoke(new Action(() => { }), DispatcherPriority.ApplicationIdle).Wait();
        }
    }
}
