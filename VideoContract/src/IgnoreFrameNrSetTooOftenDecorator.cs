using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace VideoContract
{
    public class IgnoreFrameNrSetTooOftenDecorator : IPlayDecoratorBase
    {
        #region MEMBERS

        private readonly SingleThreadWorkerQueue<int> _stwq = new SingleThreadWorkerQueue<int>(true);
        private int _currentPositionFrameNr;
        private bool _active = true;

        #endregion

        public IgnoreFrameNrSetTooOftenDecorator(IPlay play) : base(play)
        {
            _stwq.DoWork += _stwq_DoWork;
        }

        void _stwq_DoWork(int item)
        {
            base.CurrentPositionFrameNr = item;
            base.WaitForRender(150);
        }

        public override int CurrentPositionFrameNr
        {
            get
            {
                if (_active == false)
                {
                    // im playMode kommt die RückgabeVariable, welche sehr oft gesetzt wird
                    return base.CurrentPositionFrameNr;
                }

                // aktuell ist Pausiert ...
                return _currentPositionFrameNr;
            }
            set
            {
                if (_active == true)
                {
                    _currentPositionFrameNr = value;

                    _stwq.AddItem(value);
                }
                else
                {
                    base.CurrentPositionFrameNr = value;
                }
            }
        }

        public override void Play()
        {
            _active = false;
            base.Play();
        }

        public override void Pause()
        {
            _currentPositionFrameNr = base.CurrentPositionFrameNr;
            _active = true;
            base.Pause();
        }

        public override void Stop()
        {
            _currentPositionFrameNr = base.CurrentPositionFrameNr;
            _active = true;
            base.Stop();
        }

        #region Subclasses

        #region class SingleThreadWorkerQueue

        /// <summary>
        /// This class defines a queue and a worker thread that operates in a single thread through the queue.  The class is type-parameterized.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private class SingleThreadWorkerQueue<T> : IDisposable
        {
            #region member vars

            private readonly Thread _tWorker;
            private bool _keepWorking;
            private bool _disposed;
            private readonly object _lockObject = new object();

            private readonly Queue<T> _queue = new Queue<T>();
            private readonly ManualResetEvent _mre = new ManualResetEvent(false);

            private readonly bool _discardIntermediateItems;

            #endregion

            #region Events

            public event Action<T> DoWork;

            #endregion

            #region Ctors

            /// <summary>
            /// Initializes a new instance of the SingleThreadWorkerQueue class.
            /// </summary>
            /// <param name="discardIntermediateItems">if set to <c>true</c> [discard intermediate items].</param>
            public SingleThreadWorkerQueue(bool discardIntermediateItems)
            {
                _discardIntermediateItems = discardIntermediateItems;
                _keepWorking = true;
                _tWorker = new Thread(Worker) { Name = "SingleThreadWorkerQueue" };
                _tWorker.IsBackground = true;
                _tWorker.Start();

                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
            }

            #endregion

            /// <summary>
            /// Aufräumen falls kein Dispose erfolgt ist
            /// </summary>
            void CurrentDomain_ProcessExit(object sender, EventArgs e)
            {
                AppDomain.CurrentDomain.ProcessExit -= CurrentDomain_ProcessExit;
                Dispose();
            }

            /// <summary>
            /// Dies ist der Worker, der die Dispatcher-Warteschlange durchläuft und ausführt.
            /// </summary>
            private void Worker()
            {
                while (_keepWorking)
                {
                    _mre.WaitOne(); // blockt den Thread

                    // Wird beim Disposen ausgelöst
                    if (!_keepWorking)
                        break;

                    // alle Einträge in dieser Warteschlange über ein Element extrahieren
                    var itemsToProcess = new List<T>();
                    lock (_lockObject)
                    {
                        while (_queue.Count > 0)
                        {
                            itemsToProcess.Add(_queue.Dequeue());
                        }
                    }

                    if (_keepWorking && itemsToProcess.Count > 0)
                    {
                        if (_discardIntermediateItems)
                        {
                            // das letzte wird aufgerufen
                            if (DoWork != null)
                                DoWork(itemsToProcess[itemsToProcess.Count - 1]);
                        }
                        else
                        {
                            // alle werden aufgerufen
                            for (int i2 = 0; i2 < itemsToProcess.Count && _keepWorking; i2++)
                            {
                                if (DoWork != null)
                                    DoWork(itemsToProcess[i2]);
                            }
                        }
                    }

                    if (_keepWorking)
                    {
                        lock (_lockObject)
                        {
                            if (_queue.Count == 0)
                                _mre.Reset();
                        }
                    }
                }
            }

            #region Publics

            /// <summary>
            /// Fügt ein Element in die Verarbeitungswarteschlange ein.
            /// </summary>
            /// <param name="item"> The item. </param>
            public void AddItem(T item)
            {
                if (!_disposed)
                {
                    lock (_lockObject)
                    {
                        _queue.Enqueue(item);
                    }
                }

                _mre.Set(); // weckt der Thread auf um die Elemente zu verarbeiten
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                _keepWorking = false;
                _mre.Set(); // weckt der Thread auf um die Elemente zu verarbeiten
                if (_tWorker != null)
                {
                    _tWorker.Join();
                }
                _mre.Dispose();
                _disposed = true;
            }

            #endregion
        }

        #endregion

        #endregion
    }
}
