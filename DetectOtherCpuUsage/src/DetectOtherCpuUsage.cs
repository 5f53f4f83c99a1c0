/*
 * Samples whole-machine processor load once a second on a worker thread and splits off the share
 * used by a fixed list of processes. Start builds one total counter and one counter per listed
 * name, then launches the loop. Each pass reads every counter, scales the per-process readings to
 * machine capacity, subtracts them from the total and publishes all three through change-notifying
 * properties. Stop clears the flag the loop checks.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;

namespace DetectOtherCpuUsage
{
    public class DetectOtherCpuUsage: INotifyPropertyChanged
    {
        #region FIELDS

        private PerformanceCounter _performanceCounterTotal;
        /// <summary>
        /// Holds one counter per entry of _processNamesOk, at the same index. It stays null when
        /// the list is null or empty, and DoWork checks for that.
        /// </summary>
        private PerformanceCounter[] _performanceCounterOk;
        private Thread _thread;
        /// <summary>
        /// The loop tests this flag once per pass, so one more sample may still be published
        /// while Stop waits for the pass to end.
        /// </summary>
        private Boolean _threadRunning;

        private Boolean _isOpen;

        private string[] _processNamesOk;

        private float _otherCpuUsage;
        private float _totalCpuUsage;
        private float _okCpuUsage;

        #endregion


        #region EVENTS

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region PROPERTIES

        public Boolean IsOpen
        {
            get
            {
                return this._isOpen;
            }

            set
            {
                if(this._isOpen != value)
                {
                    this._isOpen = value;

                    OnPropertyChanged("IsOpen");
                }

            }
        }

        void OnPropertyChanged(string propertyName)
        {
            // For the CPU properties this is raised on the worker thread, so handlers that touch
            // UI must marshal the call themselves.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public float TotalCpuUsage
        {
            get
            {
                return this._totalCpuUsage;
            }
            private set
            {
                if (this._totalCpuUsage != value)
                {
                    this._totalCpuUsage = value;

                    OnPropertyChanged("TotalCpuUsage");
                }

            }
        }

        public float OkCpuUsage
        {
            get
            {
                return this._okCpuUsage;
            }
            private set
            {
                if (this._okCpuUsage != value)
                {
                    this._okCpuUsage = value;

                    OnPropertyChanged("OkCpuUsage");
                }

            }
        }

        public float OtherCpuUsage
        {
            get
            {
                return this._otherCpuUsage;
            }
            private set
            {
                if (this._otherCpuUsage != value)
                {
                    this._otherCpuUsage = value;

                    OnPropertyChanged("OtherCpuUsage");
                }

            }
        }

        #endregion


        public DetectOtherCpuUsage(String[] processNamesOk)
        {
            this._processNamesOk = processNamesOk;
        }

        public void Start()
        {
            // The _Total instance gives a percentage of whole-machine capacity, the scale the
            // per-process readings are converted to.
            this._performanceCounterTotal = new PerformanceCounter("Processor", "% Processor Time", "_Total");

            if(this._processNamesOk != null && this._processNamesOk.Length != 0)
            {
                this._performanceCounterOk = new PerformanceCounter[this._processNamesOk.Length];

                for (int i = 0; i < this._processNamesOk.Length; i++)
                {
                    this._performanceCounterOk[i] = new PerformanceCounter("Process", "% Processor Time", this._processNamesOk[i]);
                }
            }

            // The counters and the flag are set before the thread starts because DoWork reads both
            // on its first pass.
            this._threadRunning = true;

            this._thread = new Thread(this.DoWork);
            this._thread.Start();


            this.IsOpen = true;
        }

        void DoWork()
        {
            while (this._threadRunning)
            {
                // Rate counters need two readings, so the first NextValue of each counter returns
                // 0.
                float totalCpuUsage = this._performanceCounterTotal.NextValue();
                
                float okCpuUsage = 0;

                if(this._performanceCounterOk != null && this._performanceCounterOk.Length != 0)
                {
                    for (int i = 0; i < this._performanceCounterOk.Length; i++)
                    {
                        //This is how many cores you have times 100, so if you have 8 cores you will get 800
                        try
                        {
                            // Reading throws when no running process has this instance name, and
                            // the empty catch leaves that name out of this pass's sum.
                            float value = this._performanceCounterOk[i].NextValue();


                            // With 8 cores, a reading of 200 becomes 25, on the same scale as the
                            // total.
                            float result = value / System.Environment.ProcessorCount;

                            okCpuUsage += result;
                        }
                        catch(Exception)
                        {

                        }
                    }
                }

                // A total of 60 with allowed programs at 25 gives 35.
                float otherCpuUsage = totalCpuUsage - okCpuUsage;

                this.TotalCpuUsage = totalCpuUsage;
                this.OkCpuUsage = okCpuUsage;
                this.OtherCpuUsage = otherCpuUsage;

                System.Diagnostics.Debug.WriteLine("otherCpuUsage: " + otherCpuUsage);

                Thread.Sleep(1000);
            }
        }

        public void Stop()
        {
            this.IsOpen = false;

            this._threadRunning = false;
            if (this._thread != null && this._thread != Thread.CurrentThread)
            {
                this._thread.Join();
            }
            this._thread = null;

            this._performanceCounterTotal?.Dispose();
            this._performanceCounterTotal = null;
            if (this._performanceCounterOk != null)
            {
                foreach (PerformanceCounter counter in this._performanceCounterOk)
                {
                    counter?.Dispose();
                }
                this._performanceCounterOk = null;
            }
        }
    }
}
