// Stand-in for the DirectShow host behind DirectShowLib (see Types.cs). Filters are managed objects:
// StandInFilter holds pins, state and the vendor-style parameter set (IModuleConfig); a sample is a
// pointer into unmanaged memory, handed from an output pin to the connected input pin on the
// streaming thread of the source, as DirectShow push-mode delivery does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DirectShowLib.StandIn
{
    /// <summary>HRESULTs the stand-in host returns.</summary>
    public static class HResult
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        public const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
        public const int VFW_E_NO_ACCEPTABLE_TYPES = unchecked((int)0x80040207);
        public const int VFW_E_NOT_IN_GRAPH = unchecked((int)0x8004025F);
        public const int VFW_E_DUPLICATE_NAME = unchecked((int)0x8004027E);
        public const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);
    }

    /// <summary>One media sample: data in unmanaged memory owned by the sender, times in 100 ns.</summary>
    public class StandInSample : IMediaSample
    {
        /// <summary>
        /// Unlike a reference-counted IMediaSample, this buffer has no reference count: the sender
        /// frees it once Deliver returns, so a receiver must copy any bytes it keeps.
        /// </summary>
        public IntPtr Buffer;
        public int Length;
        public long Start;

        public byte[] ToArray()
        {
            var data = new byte[Length];
            Marshal.Copy(Buffer, data, 0, Length);
            return data;
        }

        /// <summary>A sample holding a copy of the given bytes; Free releases it.</summary>
        public static StandInSample FromBytes(byte[] data, int count)
        {
            var sample = new StandInSample { Length = count };
            sample.Buffer = Marshal.AllocHGlobal(Math.Max(1, count));
            Marshal.Copy(data, 0, sample.Buffer, count);
            return sample;
        }

        public void Free()
        {
            if (Buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Buffer);
                Buffer = IntPtr.Zero;
            }
        }
    }

    /// <summary>Vendor parameter interface (ModuleConfig) of the MainConcept/Elecard style filters.</summary>
    public interface IModuleConfig
    {
        bool IsParamSupported(Guid param);

        object GetParamValue(Guid param);

        int SetParamValue(Guid param, object value);

        Guid[] EnumParams();

        string GetParamName(Guid param);

        int CommitChanges();
    }

    public class StandInPin : IPin
    {
        private bool _endOfStream;

        public StandInPin(StandInFilter owner, PinDirection direction)
        {
            Owner = owner;
            Direction = direction;
        }

        public StandInFilter Owner { get; }
        public PinDirection Direction { get; }
        public StandInPin ConnectedTo { get; internal set; }
        public AMMediaType MediaType { get; internal set; }

        /// <summary>Output pin: hands the sample to the connected input pin.</summary>
        public int Deliver(StandInSample sample)
        {
            var peer = ConnectedTo;
            if (peer == null)
            {
                return HResult.VFW_E_NOT_CONNECTED;
            }

            return peer.Receive(sample);
        }

        internal int Receive(StandInSample sample)
        {
            if (_endOfStream || Owner.State == FilterState.Stopped)
            {
                return HResult.S_FALSE;
            }

            return Owner.Receive(this, sample);
        }

        /// <summary>Input pin: no more data follows; the filter passes it on.</summary>
        public int EndOfStream()
        {
            // The real IPin.EndOfStream returns E_UNEXPECTED when called on an output pin; this
            // stub returns E_FAIL.
            if (Direction != PinDirection.Input)
            {
                return HResult.E_FAIL;
            }

            if (_endOfStream)
            {
                return HResult.S_OK;
            }

            _endOfStream = true;
            Owner.EndOfStream(this);
            return HResult.S_OK;
        }

        internal void ResetEndOfStream()
        {
            _endOfStream = false;
        }

        /// <summary>Output pin: passes end-of-stream to the connected input pin.</summary>
        public void DeliverEndOfStream()
        {
            ConnectedTo?.EndOfStream();
        }
    }

    public abstract class StandInFilter : IBaseFilter, IModuleConfig
    {
        private readonly List<StandInPin> _pins = new List<StandInPin>();
        private readonly Dictionary<Guid, string> _paramNames = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, object> _params = new Dictionary<Guid, object>();
        private readonly Dictionary<Guid, object> _pending = new Dictionary<Guid, object>();
        protected readonly object StateLock = new object();

        protected StandInFilter(string name)
        {
            FilterName = name;
        }

        public string FilterName { get; }
        public FilterGraph Graph { get; internal set; }
        public FilterState State { get; private set; } = FilterState.Stopped;
        public IEnumerable<StandInPin> Pins => _pins;

        protected StandInPin AddPin(PinDirection direction)
        {
            var pin = new StandInPin(this, direction);
            _pins.Add(pin);
            return pin;
        }

        protected void AddParam(Guid param, string name, object value)
        {
            _paramNames[param] = name;
            _params[param] = value;
        }

        /// <summary>Media type this filter offers on the output pin (null: none).</summary>
        public virtual AMMediaType GetOutputType(StandInPin output)
        {
            return null;
        }

        /// <summary>Whether this input pin takes the media type.</summary>
        public virtual bool AcceptInput(StandInPin input, AMMediaType type)
        {
            return true;
        }

        public virtual int Receive(StandInPin input, StandInSample sample)
        {
            return HResult.S_OK;
        }

        /// <summary>Default: pass end-of-stream to all outputs; a renderer reports completion.</summary>
        public virtual void EndOfStream(StandInPin input)
        {
            bool rendered = true;
            foreach (var pin in _pins.Where(p => p.Direction == PinDirection.Output && p.ConnectedTo != null))
            {
                rendered = false;
                pin.DeliverEndOfStream();
            }

            if (rendered)
            {
                Graph?.NotifyComplete(this);
            }
        }

        /// <summary>Called on every state request, also when the state stays the same.</summary>
        protected virtual void OnStateChanging(FilterState from, FilterState to)
        {
        }

        private int SetState(FilterState state)
        {
            lock (StateLock)
            {
                if (State == FilterState.Stopped && state != FilterState.Stopped)
                {
                    foreach (var pin in _pins)
                    {
                        pin.ResetEndOfStream();
                    }
                }

                var old = State;
                State = state;
                OnStateChanging(old, state);
                return HResult.S_OK;
            }
        }

        public int Stop() => SetState(FilterState.Stopped);

        public int Pause() => SetState(FilterState.Paused);

        /// <summary>
        /// tStart is ignored here; a real filter keeps it as the stream-time offset for presenting
        /// samples.
        /// </summary>
        public int Run(long tStart) => SetState(FilterState.Running);

        #region IModuleConfig

        public bool IsParamSupported(Guid param) => _paramNames.ContainsKey(param);

        public object GetParamValue(Guid param)
        {
            lock (_params)
            {
                if (!_paramNames.ContainsKey(param))
                {
                    throw new COMException("Parameter not supported: " + param, HResult.E_FAIL);
                }

                return ReadParam(param, _params[param]);
            }
        }

        /// <summary>Value of a parameter as read; live values (sizes, times) override this.</summary>
        protected virtual object ReadParam(Guid param, object stored)
        {
            return stored;
        }

        public int SetParamValue(Guid param, object value)
        {
            lock (_params)
            {
                if (!_paramNames.ContainsKey(param))
                {
                    return HResult.E_FAIL;
                }

                _pending[param] = value;
                return HResult.S_OK;
            }
        }

        public Guid[] EnumParams() => _paramNames.Keys.ToArray();

        public string GetParamName(Guid param) => _paramNames.TryGetValue(param, out var n) ? n : null;

        public int CommitChanges()
        {
            Dictionary<Guid, object> changed;
            lock (_params)
            {
                changed = new Dictionary<Guid, object>(_pending);
                foreach (var kv in _pending)
                {
                    _params[kv.Key] = kv.Value;
                }

                _pending.Clear();
            }

            if (changed.Count > 0)
            {
                OnParamsCommitted(changed);
            }

            return HResult.S_OK;
        }

        protected object Param(Guid param)
        {
            lock (_params)
            {
                return _params[param];
            }
        }

        protected virtual void OnParamsCommitted(IDictionary<Guid, object> changed)
        {
        }

        #endregion

        /// <summary>A VIDEOINFOHEADER media type for uncompressed or compressed video.</summary>
        public static AMMediaType VideoType(Guid subType, int width, int height, short bitCount, long avgTimePerFrame)
        {
            var vih = new VideoInfoHeader();
            vih.AvgTimePerFrame = avgTimePerFrame;
            vih.BmiHeader.Width = width;
            vih.BmiHeader.Height = height;
            vih.BmiHeader.BitCount = bitCount;
            var type = new AMMediaType
            {
                majorType = DirectShowLib.MediaType.Video,
                subType = subType,
                formatType = FormatType.VideoInfo,
                formatSize = Marshal.SizeOf(typeof(VideoInfoHeader))
            };
            type.formatPtr = Marshal.AllocCoTaskMem(type.formatSize);
            Marshal.StructureToPtr(vih, type.formatPtr, false);
            return type;
        }

        public static VideoInfoHeader ReadVideoInfo(AMMediaType type)
        {
            if (type == null || type.formatType != FormatType.VideoInfo || type.formatPtr == IntPtr.Zero)
            {
                return null;
            }

            return (VideoInfoHeader)Marshal.PtrToStructure(type.formatPtr, typeof(VideoInfoHeader));
        }

        /// <summary>Deep copy (own format block).</summary>
        public static AMMediaType CopyType(AMMediaType src, AMMediaType dst = null)
        {
            dst = dst ?? new AMMediaType();
            dst.majorType = src.majorType;
            dst.subType = src.subType;
            dst.formatType = src.formatType;
            dst.formatSize = src.formatSize;
            dst.formatPtr = IntPtr.Zero;
            if (src.formatPtr != IntPtr.Zero && src.formatSize > 0)
            {
                dst.formatPtr = Marshal.AllocCoTaskMem(src.formatSize);
                var tmp = new byte[src.formatSize];
                Marshal.Copy(src.formatPtr, tmp, 0, tmp.Length);
                Marshal.Copy(tmp, 0, dst.formatPtr, tmp.Length);
            }

            return dst;
        }
    }

    /// <summary>
    /// Stand-in for the COM class registry (CoCreateInstance): a class is "installed" when a loaded
    /// assembly holds a stand-in filter with that CLSID as its Guid attribute; filter files are
    /// managed assemblies loaded by path, as the vendor loaders load a filter DLL without registration.
    /// </summary>
    public static class ComClasses
    {
        /// <summary>
        /// The real registry maps a CLSID to one class; here the first non-abstract StandInFilter
        /// subclass with an explicit matching Guid attribute wins, in the order GetAssemblies
        /// returns the loaded assemblies.
        /// </summary>
        public static Type Find(Guid clsid)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = FindIn(assembly, clsid);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        private static Type FindIn(Assembly assembly, Guid clsid)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            return types.FirstOrDefault(t => !t.IsAbstract && typeof(StandInFilter).IsAssignableFrom(t)
                                             && t.IsDefined(typeof(GuidAttribute), false) && t.GUID == clsid);
        }

        public static object Create(Guid clsid)
        {
            var type = Find(clsid);
            if (type == null)
            {
                throw new COMException("Class not registered: " + clsid, unchecked((int)0x80040154));
            }

            return Activator.CreateInstance(type);
        }

        public static object CreateFromFile(string path, Guid clsid)
        {
            Assembly assembly;
            try
            {
                // Real filter files are native COM DLLs; loading one here throws
                // BadImageFormatException and gives null, so only managed assemblies can serve as
                // filter files.
                assembly = Assembly.LoadFrom(path);
            }
            catch (BadImageFormatException)
            {
                return null;
            }

            var type = FindIn(assembly, clsid);
            return type == null ? null : Activator.CreateInstance(type);
        }
    }
}
