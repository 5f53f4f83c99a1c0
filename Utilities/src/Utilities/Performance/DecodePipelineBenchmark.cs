/*
 * Groups timestamped step messages by frame number and, every 200th new frame, derives per-step
 * and whole-frame timings from them before clearing everything. Log builds an entry and hands it
 * to AddLogMessage, which runs only in DEBUG builds. AddLogMessage both appends entries and, when
 * a new frame arrives at the threshold, fills in the gaps between steps and computes the
 * summaries. Measure hands out a disposable whose stopwatch runs from creation until Dispose,
 * which raises Disposed so the benchmark can unsubscribe its handler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Utilities.Performance
{
    /// <summary>
    /// Singleton used to benchmark decoding pipeline
    /// </summary>
    public class DecodePipelineBenchmark
    {
        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static DecodePipelineBenchmark _instance;

        /// <summary>
        /// Maps each frame number to its entries in arrival order; entries are appended while
        /// holding a lock on the list itself.
        /// </summary>
        private ConcurrentDictionary<uint, List<LogMessage>> _dict =
            new ConcurrentDictionary<uint, List<LogMessage>>();

        protected DecodePipelineBenchmark()
        {
        }

        public static DecodePipelineBenchmark Instance
        {
            get
            {
                if (_instance == null)
                {
                    Interlocked.CompareExchange(ref _instance, new DecodePipelineBenchmark(), null);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Records a timestamped message for the given frame (debug builds only)
        /// </summary>
        /// <param name="frameNo"></param>
        /// <param name="message"></param>
        public void Log(uint frameNo, string message)
        {
            // Because the callee is Conditional("DEBUG"), non-DEBUG builds drop the whole call, so
            // no entry is built and a null message cannot throw there.
            AddLogMessage(frameNo, new LogMessage(DateTime.UtcNow, message, null));
        }

        [Conditional("DEBUG")]
        private void AddLogMessage(uint key, LogMessage logMessage)
        {
            // A freshly added frame gets an empty list, so Count == 0 below means this is the
            // frame's first entry.
            var logs = _dict.GetOrAdd(key, _ => new List<LogMessage>());

            //log every 200 and not every frame is enough
            if (logs.Count == 0 && _dict.Count % 200 == 0 && _dict.Count > 0)
            {
                // Skips the summary when every collected list is still empty.
                if (_dict.Values.Any(a => a.Count > 0))
                {
                    // Sets each entry's gap to the next entry; the last entry keeps 0. Entries at
                    // 10, 25 and 40 ms get 15, 15 and 0.
                    _dict.Values.ToList().ForEach(l =>
                    {
                        lock (l)
                        {
                            for (var i = 1; i < l.Count; i++)
                            {
                                var a = l[i - 1];
                                var b = l[i];

                                a.DurationTillNextMs = (b.Time - a.Time).TotalMilliseconds;
                            }
                        }
                    });

                    // Flattens all frames and groups entries by their message text, so one step is
                    // averaged across frames.
                    var grouped = _dict.Values.ToList().SelectMany(l => { lock (l) { return l.ToArray(); } }).GroupBy(a => a.Message);
                    // Average over the nullable durations ignores nulls and yields null if every
                    // entry came from Log.
                    grouped
                        .Select(g => new
                        {
                            Message = g.Key,
                            AverageMeasuredDurationMs = g.Select(a => a.MeasuredDurationMs).Average(),
                            AverageDurationTillNextMs = g.Select(a => a.DurationTillNextMs).Average()
                        })
                        .ToList().ForEach(a => { });

                    // Only frames with two or more entries count; each span is the last entry's
                    // time minus the first, e.g. 10 ms to 130 ms gives 120.
                    var durationTotalMs = _dict.Values.Select(l => { lock (l) { return l.ToArray(); } }).Where(l => l.Length > 1)
                        .Select(l => (l.LastOrDefault().Time - l.FirstOrDefault().Time).TotalMilliseconds).ToArray();

                    // Average, Min and Max throw on an empty array.
                    if (durationTotalMs.Length > 0)
                    {
                        var averageDurationTotalMs = durationTotalMs.Average();
                        var minDurationTotalMs = durationTotalMs.Min();
                        var maxDurationTotalMs = durationTotalMs.Max();
                    }

                    // After clearing, the next summary needs the count to reach 200 again.
                    _dict.Clear();
                    logs = _dict.GetOrAdd(key, _ => new List<LogMessage>());
                }
            }

            // List<T> is not thread-safe, and several threads may log the same frame.
            lock (logs)
            {
                logs.Add(logMessage);
            }
        }

        /// <summary>
        /// Measure by using the returned object in a using statement
        /// </summary>
        /// <param name="frameNo"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public IDisposable Measure(uint frameNo, string message)
        {
            // The stopwatch starts here, so the timing covers the span from this call to Dispose.
            var result = new DisposableMeasureLifeTime(frameNo, message);

            result.Disposed += Result_Disposed;

            return result;
        }

        private void Result_Disposed(DisposableMeasureLifeTime obj)
        {
            obj.Disposed -= Result_Disposed;
        }

        /// <summary>
        /// Stops its stopwatch on Dispose and reports itself through Disposed.
        /// </summary>
        private class DisposableMeasureLifeTime : IDisposable
        {
            public event Action<DisposableMeasureLifeTime> Disposed;
            public uint Key { get; }
            public string Message { get; }
            public Stopwatch Stopwatch { get; }

            public DisposableMeasureLifeTime(uint key, string message)
            {
                Stopwatch = Stopwatch.StartNew();
                Key = key;
                Message = message;
            }

            public void Dispose()
            {
                Stopwatch.Stop();
                // After the first Dispose the handler has unsubscribed, so a later Dispose finds
                // no handler to invoke.
                Disposed?.Invoke(this);
            }
        }

        [DebuggerDisplay("{ExactTime} {Message}")]
        private class LogMessage
        {
            public DateTime Time { get; }
            public string Message { get; }
            /// <summary>
            /// Null for entries created by Log.
            /// </summary>
            public long? MeasuredDurationMs { get; }
            /// <summary>
            /// Stays 0 until a summary fills it in.
            /// </summary>
            public double DurationTillNextMs { get; set; }

            public string ExactTime
            {
                get { return Time.ToString("HH:mm:ss.fff"); }
            }

            public LogMessage(DateTime time, string message, long? measuredDurationMs)
            {
                Time = time;
                Message = message ?? throw new ArgumentNullException(nameof(message));
                MeasuredDurationMs = measuredDurationMs;
            }
        }
    }
}
