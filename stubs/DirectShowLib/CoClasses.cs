// Stand-in for DirectShowLib's coclasses (FilterGraph, SampleGrabber, FileWriter, AsyncReader) and the
// DirectShow filters behind them: managed filters running in the stand-in host (StandInHost.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib.StandIn;

namespace DirectShowLib
{
    [Guid("E436EBB3-524F-11CE-9F53-0020AF0BA770")]
    public class FilterGraph : IFilterGraph2, IMediaControl, IMediaEventEx, IMediaSeeking
    {
        private readonly List<KeyValuePair<string, StandInFilter>> _filters = new List<KeyValuePair<string, StandInFilter>>();
        private readonly ManualResetEvent _complete = new ManualResetEvent(false);
        private readonly HashSet<StandInFilter> _completed = new HashSet<StandInFilter>();
        private FilterState _state = FilterState.Stopped;

        /// <summary>
        /// Unlike the real filter graph manager, which accepts any IBaseFilter and gives a null or
        /// taken name a generated unique one (returning VFW_S_DUPLICATE_NAME), this stub takes only
        /// StandInFilter objects, giving E_POINTER otherwise, and fails a duplicate name with
        /// VFW_E_DUPLICATE_NAME.
        /// </summary>
        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            var filter = pFilter as StandInFilter;
            if (filter == null)
            {
                return HResult.E_POINTER;
            }

            lock (_filters)
            {
                pName = pName ?? filter.FilterName;
                if (_filters.Any(f => f.Key == pName))
                {
                    return HResult.VFW_E_DUPLICATE_NAME;
                }

                _filters.Add(new KeyValuePair<string, StandInFilter>(pName, filter));
                filter.Graph = this;
            }

            return HResult.S_OK;
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            var filter = pFilter as StandInFilter;
            lock (_filters)
            {
                int i = _filters.FindIndex(f => f.Value == filter);
                if (i < 0)
                {
                    return HResult.VFW_E_NOT_FOUND;
                }

                foreach (var pin in filter.Pins)
                {
                    Disconnect(pin);
                }

                filter.Stop();
                filter.Graph = null;
                _filters.RemoveAt(i);
            }

            return HResult.S_OK;
        }

        public int EnumFilters(out IEnumFilters ppEnum)
        {
            lock (_filters)
            {
                ppEnum = new FilterEnumerator(_filters.Select(f => (IBaseFilter)f.Value).ToList());
            }

            return HResult.S_OK;
        }

        public int FindFilterByName(string pName, out IBaseFilter ppFilter)
        {
            lock (_filters)
            {
                ppFilter = _filters.Where(f => f.Key == pName).Select(f => (IBaseFilter)f.Value).FirstOrDefault();
            }

            return ppFilter == null ? HResult.VFW_E_NOT_FOUND : HResult.S_OK;
        }

        /// <summary>Direct connection: the output offers one type, the input must take it.</summary>
        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            var output = ppinOut as StandInPin;
            var input = ppinIn as StandInPin;
            if (output == null || input == null)
            {
                return HResult.E_POINTER;
            }

            if (output.Owner.Graph != this || input.Owner.Graph != this)
            {
                return HResult.VFW_E_NOT_IN_GRAPH;
            }

            if (output.ConnectedTo != null || input.ConnectedTo != null)
            {
                return HResult.VFW_E_ALREADY_CONNECTED;
            }

            // The real IGraphBuilder.Connect can insert intermediate filters when a direct
            // connection fails; here only the single type the output offers is tried, with no
            // added filters.
            var type = output.Owner.GetOutputType(output);
            if (type == null || !input.Owner.AcceptInput(input, type))
            {
                return HResult.VFW_E_NO_ACCEPTABLE_TYPES;
            }

            output.MediaType = type;
            input.MediaType = StandInFilter.CopyType(type);
            output.ConnectedTo = input;
            input.ConnectedTo = output;
            return HResult.S_OK;
        }

        internal static void Disconnect(StandInPin pin)
        {
            var peer = pin.ConnectedTo;
            if (peer != null)
            {
                peer.ConnectedTo = null;
                pin.ConnectedTo = null;
            }
        }

        internal IEnumerable<StandInFilter> Filters
        {
            get
            {
                lock (_filters)
                {
                    return _filters.Select(f => f.Value).ToList();
                }
            }
        }

        /// <summary>
        /// The real IMediaControl.Run pauses a stopped graph first; this stub moves every filter
        /// straight to the requested state.
        /// </summary>
        private int ChangeState(FilterState state)
        {
            var filters = Filters;
            if (_state == FilterState.Stopped && state != FilterState.Stopped)
            {
                lock (_completed)
                {
                    _completed.Clear();
                    _complete.Reset();
                }
            }

            // downstream first when starting, sources first when stopping
            var ordered = state == FilterState.Stopped ? filters.OrderBy(Depth).ToList() : filters.OrderByDescending(Depth).ToList();
            foreach (var f in ordered)
            {
                int hr = state == FilterState.Running ? f.Run(0) : state == FilterState.Paused ? f.Pause() : f.Stop();
                if (hr < 0)
                {
                    return hr;
                }
            }

            _state = state;
            return HResult.S_OK;
        }

        /// <summary>Number of filters upstream of this one (sources are 0).</summary>
        private static int Depth(StandInFilter filter)
        {
            int depth = 0;
            var seen = new HashSet<StandInFilter>();
            var current = filter;
            while (current != null && seen.Add(current))
            {
                var input = current.Pins.FirstOrDefault(p => p.Direction == PinDirection.Input && p.ConnectedTo != null);
                current = input?.ConnectedTo.Owner;
                if (current != null)
                {
                    depth++;
                }
            }

            return depth;
        }

        internal void NotifyComplete(StandInFilter renderer)
        {
            lock (_completed)
            {
                _completed.Add(renderer);
                var renderers = Filters.Where(f => f.Pins.Any(p => p.Direction == PinDirection.Input && p.ConnectedTo != null)
                                                   && !f.Pins.Any(p => p.Direction == PinDirection.Output && p.ConnectedTo != null));
                if (renderers.All(_completed.Contains))
                {
                    _complete.Set();
                }
            }
        }

        public int Run() => ChangeState(FilterState.Running);

        public int Pause() => ChangeState(FilterState.Paused);

        public int Stop() => ChangeState(FilterState.Stopped);

        /// <summary>
        /// msTimeout is ignored and the stored state comes back at once with S_OK, whereas the real
        /// GetState may wait and return VFW_S_STATE_INTERMEDIATE while filters are still changing
        /// state.
        /// </summary>
        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = _state;
            return HResult.S_OK;
        }

        public int WaitForCompletion(int msTimeout, out EventCode pEvCode)
        {
            if (_complete.WaitOne(msTimeout < 0 ? Timeout.Infinite : msTimeout))
            {
                pEvCode = EventCode.Complete;
                return HResult.S_OK;
            }

            pEvCode = EventCode.None;
            return HResult.E_ABORT;
        }

        private class FilterEnumerator : IEnumFilters
        {
            private readonly List<IBaseFilter> _list;
            private int _pos;

            public FilterEnumerator(List<IBaseFilter> list)
            {
                _list = list;
            }

            public int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched)
            {
                int n = 0;
                while (n < cFilters && _pos < _list.Count)
                {
                    ppFilter[n++] = _list[_pos++];
                }

                if (pcFetched != IntPtr.Zero)
                {
                    Marshal.WriteInt32(pcFetched, n);
                }

                return n == cFilters ? HResult.S_OK : HResult.S_FALSE;
            }
        }
    }

    /// <summary>Sample Grabber: passes samples through, showing each to the callback first.</summary>
    [Guid("C1F400A0-3F08-11D3-9F0B-006008039E37")]
    public class SampleGrabber : StandInFilter, ISampleGrabber
    {
        private readonly StandInPin _in;
        private readonly StandInPin _out;
        private AMMediaType _wanted;
        private ISampleGrabberCB _callback;
        private int _callbackMethod;

        public SampleGrabber() : base("SampleGrabber")
        {
            _in = AddPin(PinDirection.Input);
            _out = AddPin(PinDirection.Output);
        }

        public int SetMediaType(AMMediaType pmt)
        {
            _wanted = pmt == null ? null : new AMMediaType { majorType = pmt.majorType, subType = pmt.subType, formatType = pmt.formatType };
            return HResult.S_OK;
        }

        public int GetConnectedMediaType(AMMediaType pmt)
        {
            if (_in.MediaType == null)
            {
                return HResult.VFW_E_NOT_CONNECTED;
            }

            CopyType(_in.MediaType, pmt);
            return HResult.S_OK;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            _callback = pCallback;
            _callbackMethod = WhichMethodToCallback;
            return HResult.S_OK;
        }

        public override bool AcceptInput(StandInPin input, AMMediaType type)
        {
            if (_wanted == null)
            {
                return true;
            }

            return (_wanted.majorType == Guid.Empty || _wanted.majorType == type.majorType)
                   && (_wanted.subType == Guid.Empty || _wanted.subType == type.subType)
                   && (_wanted.formatType == Guid.Empty || _wanted.formatType == type.formatType);
        }

        public override AMMediaType GetOutputType(StandInPin output)
        {
            return _in.MediaType == null ? null : CopyType(_in.MediaType);
        }

        public override int Receive(StandInPin input, StandInSample sample)
        {
            var callback = _callback;
            if (callback != null)
            {
                double time = sample.Start / 10000000.0;
                if (_callbackMethod == 1)
                {
                    callback.BufferCB(time, sample.Buffer, sample.Length);
                }
                else
                {
                    callback.SampleCB(time, sample);
                }
            }

            return _out.Deliver(sample);
        }
    }

    /// <summary>File Writer: writes every byte sample that reaches it to the file, in order.</summary>
    [Guid("8596E5F0-0DA5-11D0-BD21-00A0C911CE86")]
    public class FileWriter : StandInFilter, IFileSinkFilter2
    {
        private string _fileName;
        private AMFileSinkFlags _mode;
        private FileStream _stream;

        public FileWriter() : base("File Writer")
        {
            AddPin(PinDirection.Input);
        }

        public int SetFileName(string pszFileName, AMMediaType pmt)
        {
            lock (StateLock)
            {
                Close();
                _fileName = pszFileName;
            }

            return HResult.S_OK;
        }

        public int SetMode(AMFileSinkFlags dwFlags)
        {
            _mode = dwFlags;
            return HResult.S_OK;
        }

        protected override void OnStateChanging(FilterState from, FilterState to)
        {
            if (to == FilterState.Stopped)
            {
                Close();
            }
            else if (from == FilterState.Stopped && _fileName != null)
            {
                _stream = new FileStream(_fileName, _mode.HasFlag(AMFileSinkFlags.OverWrite) ? FileMode.Create : FileMode.OpenOrCreate,
                    FileAccess.Write, FileShare.Read);
            }
        }

        public override int Receive(StandInPin input, StandInSample sample)
        {
            lock (StateLock)
            {
                if (_stream == null)
                {
                    return HResult.S_FALSE;
                }

                var data = sample.ToArray();
                _stream.Write(data, 0, data.Length);
            }

            return HResult.S_OK;
        }

        public override void EndOfStream(StandInPin input)
        {
            lock (StateLock)
            {
                _stream?.Flush();
            }

            base.EndOfStream(input);
        }

        private void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }
    }

    /// <summary>File Source (Async): delivers the file's bytes as a byte stream when running.</summary>
    [Guid("E436EBB5-524F-11CE-9F53-0020AF0BA770")]
    public class AsyncReader : StandInFilter, IFileSourceFilter
    {
        private readonly StandInPin _out;
        private string _fileName;
        private Thread _thread;
        private volatile bool _stop;

        public AsyncReader() : base("File Source (Async.)")
        {
            _out = AddPin(PinDirection.Output);
        }

        public int Load(string pszFileName, AMMediaType pmt)
        {
            if (!File.Exists(pszFileName))
            {
                return unchecked((int)0x80070002);
            }

            _fileName = pszFileName;
            return HResult.S_OK;
        }

        /// <summary>
        /// The real File Source (Async) picks its output type from the file's contents or
        /// extension, or from the type given to Load; this stub ignores pmt and always offers a
        /// stream of MPEG-2 program subtype once a file is loaded.
        /// </summary>
        public override AMMediaType GetOutputType(StandInPin output)
        {
            return _fileName == null ? null : new AMMediaType { majorType = DirectShowLib.MediaType.Stream, subType = MediaSubType.Mpeg2Program, formatType = FormatType.None };
        }

        /// <summary>
        /// The real File Source (Async) is a pull-mode source that the downstream filter reads
        /// through IAsyncReader; this stub instead pushes the file in 64 KB samples from its own
        /// thread while running, then end-of-stream unless stopped.
        /// </summary>
        protected override void OnStateChanging(FilterState from, FilterState to)
        {
            if (to == FilterState.Running && _thread == null)
            {
                _stop = false;
                _thread = new Thread(Push) { IsBackground = true, Name = "AsyncReader" };
                _thread.Start();
            }
            else if (to == FilterState.Stopped && _thread != null)
            {
                _stop = true;
                if (_thread != Thread.CurrentThread)
                {
                    _thread.Join();
                }

                _thread = null;
            }
        }

        private void Push()
        {
            var buffer = new byte[65536];
            using (var stream = File.OpenRead(_fileName))
            {
                int n;
                while (!_stop && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var sample = StandInSample.FromBytes(buffer, n);
                    try
                    {
                        _out.Deliver(sample);
                    }
                    finally
                    {
                        sample.Free();
                    }
                }
            }

            if (!_stop)
            {
                _out.DeliverEndOfStream();
            }
        }
    }
}

namespace DirectShowLib.Utils
{
    public static class FilterGraphTools
    {
        public static bool IsThisComObjectInstalled(Guid clsid)
        {
            return ComClasses.Find(clsid) != null;
        }

        public static void DisconnectAllPins(IGraphBuilder graphBuilder)
        {
            var graph = graphBuilder as FilterGraph;
            if (graph == null)
            {
                return;
            }

            foreach (var filter in graph.Filters)
            {
                foreach (var pin in filter.Pins)
                {
                    FilterGraph.Disconnect(pin);
                }
            }
        }

        /// <summary>
        /// useIntelligentConnect is ignored: DirectShowLib calls ConnectDirect when it is false,
        /// while this stub always calls Connect.
        /// </summary>
        public static void ConnectFilters(IGraphBuilder graphBuilder, IPin sourcePin, IPin destPin, bool useIntelligentConnect)
        {
            DsError.ThrowExceptionForHR(graphBuilder.Connect(sourcePin, destPin));
        }

        /// <summary>Device filters (capture, ACM) do not exist on this host.</summary>
        public static IBaseFilter AddFilterByDevicePath(IGraphBuilder graphBuilder, string devicePath, string name)
        {
            throw new COMException("No device at " + devicePath, HResult.VFW_E_NOT_FOUND);
        }
    }
}
