// Stand-in for the Cloo OpenCL binding (not served), with only the members OpenCLNET calls. Every call hands on
// to the served package Silk.NET.OpenCL; on Linux Debian's pocl-opencl-icd provides a CPU device.
// The command queue is in order, so event lists are only filled (for profiling), never waited on.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Silk.NET.OpenCL;

namespace Cloo
{
    [Flags]
    public enum ComputeDeviceTypes : long
    {
        Default = 1 << 0,
        Cpu = 1 << 1,
        Gpu = 1 << 2,
        Accelerator = 1 << 3,
        All = 0xFFFFFFFF
    }

    [Flags]
    public enum ComputeCommandQueueFlags : long
    {
        None = 0,
        OutOfOrderExecution = 1 << 0,
        Profiling = 1 << 1
    }

    [Flags]
    public enum ComputeMemoryFlags : long
    {
        None = 0,
        ReadWrite = 1 << 0,
        WriteOnly = 1 << 1,
        ReadOnly = 1 << 2,
        UseHostPointer = 1 << 3,
        AllocateHostPointer = 1 << 4,
        CopyHostPointer = 1 << 5
    }

    [Flags]
    public enum ComputeMemoryMappingFlags : long
    {
        Read = 1 << 0,
        Write = 1 << 1
    }

    public delegate void ComputeContextNotifier(string errorInfo, IntPtr clDataPtr, IntPtr clDataSize, IntPtr userDataPtr);

    public delegate void ComputeProgramBuildNotifier(IntPtr programHandle, IntPtr notifyDataPtr);

    internal static class Native
    {
        private static CL _cl;

        internal static CL Api => _cl ?? (_cl = CL.GetApi());

        /// <summary>
        /// Every nonzero code raises InvalidOperationException here, unlike Cloo, which throws its
        /// own ComputeException types.
        /// </summary>
        internal static void Check(int error, string call)
        {
            if (error != 0)
            {
                throw new InvalidOperationException($"OpenCL error {error} in {call}");
            }
        }

        internal static unsafe string GetString(Func<UIntPtr, IntPtr, IntPtr, int> query)
        {
            UIntPtr size;
            Check(query(UIntPtr.Zero, IntPtr.Zero, new IntPtr(&size)), "info size");
            var bytes = new byte[(long)size.ToUInt64()];
            if (bytes.Length == 0)
            {
                return string.Empty;
            }

            fixed (byte* p = bytes)
            {
                Check(query(size, new IntPtr(p), IntPtr.Zero), "info");
            }

            return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }
    }

    public abstract class ComputeResource : IDisposable
    {
        public IntPtr Handle { get; protected set; }

        protected abstract void Release();

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                Release();
                Handle = IntPtr.Zero;
            }
        }
    }

    public class ComputePlatform
    {
        private static ReadOnlyCollection<ComputePlatform> _platforms;

        public IntPtr Handle { get; }
        public string Name { get; }
        public ReadOnlyCollection<ComputeDevice> Devices { get; }

        public static ReadOnlyCollection<ComputePlatform> Platforms
        {
            get
            {
                if (_platforms == null)
                {
                    _platforms = new ReadOnlyCollection<ComputePlatform>(QueryPlatforms());
                }

                return _platforms;
            }
        }

        private static unsafe List<ComputePlatform> QueryPlatforms()
        {
            var result = new List<ComputePlatform>();
            uint count;
            // -1001: no ICD installed, which means no platform
            var error = Native.Api.GetPlatformIDs(0, null, &count);
            if (error == -1001 || count == 0)
            {
                return result;
            }

            Native.Check(error, "clGetPlatformIDs");
            var ids = new IntPtr[count];
            fixed (IntPtr* p = ids)
            {
                Native.Check(Native.Api.GetPlatformIDs(count, p, null), "clGetPlatformIDs");
            }

            result.AddRange(ids.Select(id => new ComputePlatform(id)));
            return result;
        }

        private unsafe ComputePlatform(IntPtr handle)
        {
            Handle = handle;
            Name = Native.GetString((size, value, ret) => Native.Api.GetPlatformInfo(handle, PlatformInfo.Name, size, value.ToPointer(), (UIntPtr*)ret));

            var devices = new List<ComputeDevice>();
            uint count;
            var error = Native.Api.GetDeviceIDs(handle, DeviceType.All, 0, null, &count);
            if (error == 0 && count > 0)
            {
                var ids = new IntPtr[count];
                fixed (IntPtr* p = ids)
                {
                    Native.Check(Native.Api.GetDeviceIDs(handle, DeviceType.All, count, p, null), "clGetDeviceIDs");
                }

                devices.AddRange(ids.Select(id => new ComputeDevice(this, id)));
            }

            Devices = new ReadOnlyCollection<ComputeDevice>(devices);
        }
    }

    public class ComputeDevice
    {
        public IntPtr Handle { get; }
        public ComputePlatform Platform { get; }
        public string Name { get; }
        public ComputeDeviceTypes Type { get; }
        public ReadOnlyCollection<string> Extensions { get; }

        internal unsafe ComputeDevice(ComputePlatform platform, IntPtr handle)
        {
            Platform = platform;
            Handle = handle;
            Name = Native.GetString((size, value, ret) => Native.Api.GetDeviceInfo(handle, DeviceInfo.Name, size, value.ToPointer(), (UIntPtr*)ret));
            var extensions = Native.GetString((size, value, ret) => Native.Api.GetDeviceInfo(handle, DeviceInfo.Extensions, size, value.ToPointer(), (UIntPtr*)ret));
            Extensions = new ReadOnlyCollection<string>(extensions.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            ulong type;
            Native.Check(Native.Api.GetDeviceInfo(handle, DeviceInfo.Type, new UIntPtr(sizeof(ulong)), &type, null), "clGetDeviceInfo");
            Type = (ComputeDeviceTypes)type;
        }
    }

    public class ComputeContextPropertyList
    {
        public ComputePlatform Platform { get; }

        public ComputeContextPropertyList(ComputePlatform platform)
        {
            Platform = platform ?? throw new ArgumentNullException(nameof(platform));
        }
    }

    public class ComputeContext : ComputeResource
    {
        public ReadOnlyCollection<ComputeDevice> Devices { get; }

        /// <summary>
        /// notify and notifyDataPtr are ignored in this stub, unlike Cloo, which registers the
        /// notifier with the context.
        /// </summary>
        public unsafe ComputeContext(ComputeDeviceTypes deviceType, ComputeContextPropertyList properties, ComputeContextNotifier notify, IntPtr notifyDataPtr)
        {
            var props = new[] { (IntPtr)(long)ContextProperties.Platform, properties.Platform.Handle, IntPtr.Zero };
            int error;
            fixed (IntPtr* p = props)
            {
                Handle = Native.Api.CreateContextFromType(p, (DeviceType)(ulong)deviceType, null, null, &error);
            }

            Native.Check(error, "clCreateContextFromType");

            uint count;
            Native.Check(Native.Api.GetContextInfo(Handle, ContextInfo.NumDevices, new UIntPtr(sizeof(uint)), &count, null), "clGetContextInfo");
            var ids = new IntPtr[count];
            fixed (IntPtr* p = ids)
            {
                Native.Check(Native.Api.GetContextInfo(Handle, ContextInfo.Devices, new UIntPtr((uint)(count * IntPtr.Size)), p, null), "clGetContextInfo");
            }

            Devices = new ReadOnlyCollection<ComputeDevice>(ids.Select(id => properties.Platform.Devices.First(d => d.Handle == id)).ToList());
        }

        protected override void Release()
        {
            Native.Api.ReleaseContext(Handle);
        }
    }

    public enum ComputeCommandType
    {
        NDRangeKernel = 0x11F0,
        Task = 0x11F1,
        ReadBuffer = 0x11F3,
        WriteBuffer = 0x11F4,
        MapBuffer = 0x11FB,
        UnmapMemory = 0x11FD
    }

    public abstract class ComputeEventBase : ComputeResource
    {
        public ComputeCommandType Type { get; protected set; }

        public long StartTime => GetProfilingInfo(ProfilingInfo.Start);
        public long FinishTime => GetProfilingInfo(ProfilingInfo.End);

        private unsafe long GetProfilingInfo(ProfilingInfo info)
        {
            ulong value;
            Native.Check(Native.Api.GetEventProfilingInfo(Handle, info, new UIntPtr(sizeof(ulong)), &value, null), "clGetEventProfilingInfo");
            return (long)value;
        }

        protected override void Release()
        {
            Native.Api.ReleaseEvent(Handle);
        }
    }

    public class ComputeEvent : ComputeEventBase
    {
        internal ComputeEvent(IntPtr handle, ComputeCommandType type)
        {
            Handle = handle;
            Type = type;
        }
    }

    public abstract class ComputeMemory : ComputeResource
    {
        /// <summary>Size in bytes.</summary>
        public long Size { get; protected set; }

        protected override void Release()
        {
            Native.Api.ReleaseMemObject(Handle);
        }
    }

    public class ComputeBuffer<T> : ComputeMemory where T : struct
    {
        public unsafe ComputeBuffer(ComputeContext context, ComputeMemoryFlags flags, long count, IntPtr dataPtr)
        {
            Size = count * Marshal.SizeOf(typeof(T));
            int error;
            Handle = Native.Api.CreateBuffer(context.Handle, (MemFlags)(ulong)flags, new UIntPtr((ulong)Size), dataPtr.ToPointer(), &error);
            Native.Check(error, "clCreateBuffer");
        }

        /// <summary>
        /// With UseHostPointer the array must stay where it is for the buffer's lifetime; it is pinned until Dispose.
        /// </summary>
        public ComputeBuffer(ComputeContext context, ComputeMemoryFlags flags, T[] data)
            : this(context, flags, data.LongLength, Pin(data, out var handle))
        {
            _pin = handle;
        }

        private GCHandle _pin;

        private static IntPtr Pin(T[] data, out GCHandle handle)
        {
            handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            return handle.AddrOfPinnedObject();
        }

        protected override void Release()
        {
            base.Release();
            if (_pin.IsAllocated)
            {
                _pin.Free();
            }
        }
    }

    public class ComputeProgram : ComputeResource
    {
        private readonly ComputeContext _context;

        public unsafe ComputeProgram(ComputeContext context, string source)
        {
            _context = context;
            int error;
            var length = new UIntPtr((uint)Encoding.ASCII.GetByteCount(source));
            Handle = Native.Api.CreateProgramWithSource(context.Handle, 1, new[] { source }, &length, &error);
            Native.Check(error, "clCreateProgramWithSource");
        }

        /// <summary>
        /// notify and notifyDataPtr are ignored in this stub, unlike Cloo, which passes the
        /// notifier to the build.
        /// </summary>
        public unsafe void Build(ICollection<ComputeDevice> devices, string options, ComputeProgramBuildNotifier notify, IntPtr notifyDataPtr)
        {
            var ids = (devices ?? _context.Devices).Select(d => d.Handle).ToArray();
            fixed (IntPtr* p = ids)
            {
                Native.Check(Native.Api.BuildProgram(Handle, (uint)ids.Length, p, options ?? string.Empty, null, null), "clBuildProgram");
            }
        }

        public unsafe string GetBuildLog(ComputeDevice device)
        {
            return Native.GetString((size, value, ret) => Native.Api.GetProgramBuildInfo(Handle, device.Handle, ProgramBuildInfo.BuildLog, size, value.ToPointer(), (UIntPtr*)ret));
        }

        public unsafe ComputeKernel CreateKernel(string functionName)
        {
            int error;
            var handle = Native.Api.CreateKernel(Handle, functionName, &error);
            Native.Check(error, "clCreateKernel " + functionName);
            return new ComputeKernel(handle, functionName);
        }

        protected override void Release()
        {
            Native.Api.ReleaseProgram(Handle);
        }
    }

    public class ComputeKernel : ComputeResource
    {
        public string FunctionName { get; }

        internal ComputeKernel(IntPtr handle, string functionName)
        {
            Handle = handle;
            FunctionName = functionName;
        }

        public unsafe void SetValueArgument<T>(int index, T data) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            var ptr = stackalloc byte[size];
            Marshal.StructureToPtr(data, new IntPtr(ptr), false);
            Native.Check(Native.Api.SetKernelArg(Handle, (uint)index, new UIntPtr((uint)size), ptr), "clSetKernelArg " + FunctionName + "#" + index);
        }

        public unsafe void SetMemoryArgument(int index, ComputeMemory memObj)
        {
            var handle = memObj.Handle;
            Native.Check(Native.Api.SetKernelArg(Handle, (uint)index, new UIntPtr((uint)IntPtr.Size), &handle), "clSetKernelArg " + FunctionName + "#" + index);
        }

        protected override void Release()
        {
            Native.Api.ReleaseKernel(Handle);
        }
    }

    public class ComputeCommandQueue : ComputeResource
    {
        public unsafe ComputeCommandQueue(ComputeContext context, ComputeDevice device, ComputeCommandQueueFlags properties)
        {
            int error;
            Handle = Native.Api.CreateCommandQueue(context.Handle, device.Handle, (CommandQueueProperties)(ulong)properties, &error);
            Native.Check(error, "clCreateCommandQueue");
        }

        private static void AddEvent(ICollection<ComputeEventBase> events, IntPtr handle, ComputeCommandType type)
        {
            if (events != null && !events.IsReadOnly)
            {
                events.Add(new ComputeEvent(handle, type));
            }
        }

        public unsafe IntPtr Map<T>(ComputeBuffer<T> buffer, bool blocking, ComputeMemoryMappingFlags flags, long offset, long region, ICollection<ComputeEventBase> events) where T : struct
        {
            var elementSize = Marshal.SizeOf(typeof(T));
            IntPtr ev = IntPtr.Zero;
            int error;
            var ptr = Native.Api.EnqueueMapBuffer(Handle, buffer.Handle, blocking, (MapFlags)(ulong)flags, new UIntPtr((ulong)(offset * elementSize)), new UIntPtr((ulong)(region * elementSize)), 0, null, events != null ? &ev : null, &error);
            Native.Check(error, "clEnqueueMapBuffer");
            if (events != null) AddEvent(events, ev, ComputeCommandType.MapBuffer);
            return new IntPtr(ptr);
        }

        public unsafe void Unmap(ComputeMemory memory, ref IntPtr mappedPtr, ICollection<ComputeEventBase> events)
        {
            IntPtr ev = IntPtr.Zero;
            Native.Check(Native.Api.EnqueueUnmapMemObject(Handle, memory.Handle, mappedPtr.ToPointer(), 0, null, events != null ? &ev : null), "clEnqueueUnmapMemObject");
            if (events != null) AddEvent(events, ev, ComputeCommandType.UnmapMemory);
            mappedPtr = IntPtr.Zero;
        }

        public unsafe void Execute(ComputeKernel kernel, long[] globalWorkOffset, long[] globalWorkSize, long[] localWorkSize, ICollection<ComputeEventBase> events)
        {
            var dims = globalWorkSize.Length;
            var offset = stackalloc UIntPtr[dims];
            var global = stackalloc UIntPtr[dims];
            var local = stackalloc UIntPtr[dims];
            for (int i = 0; i < dims; i++)
            {
                offset[i] = new UIntPtr((ulong)(globalWorkOffset?[i] ?? 0));
                global[i] = new UIntPtr((ulong)globalWorkSize[i]);
                local[i] = new UIntPtr((ulong)(localWorkSize?[i] ?? 0));
            }

            IntPtr ev = IntPtr.Zero;
            Native.Check(Native.Api.EnqueueNdrangeKernel(Handle, kernel.Handle, (uint)dims, globalWorkOffset != null ? offset : null, global, localWorkSize != null ? local : null, 0, null, events != null ? &ev : null), "clEnqueueNDRangeKernel " + kernel.FunctionName);
            if (events != null) AddEvent(events, ev, ComputeCommandType.NDRangeKernel);
        }

        public unsafe void ExecuteTask(ComputeKernel kernel, ICollection<ComputeEventBase> events)
        {
            IntPtr ev = IntPtr.Zero;
            Native.Check(Native.Api.EnqueueTask(Handle, kernel.Handle, 0, null, events != null ? &ev : null), "clEnqueueTask " + kernel.FunctionName);
            if (events != null) AddEvent(events, ev, ComputeCommandType.Task);
        }

        public unsafe void WriteToBuffer<T>(T[] source, ComputeBuffer<T> destination, bool blocking, ICollection<ComputeEventBase> events) where T : struct
        {
            var size = Math.Min(destination.Size, source.LongLength * Marshal.SizeOf(typeof(T)));
            var pin = GCHandle.Alloc(source, GCHandleType.Pinned);
            try
            {
                IntPtr ev = IntPtr.Zero;
                // a non-blocking write would read the array after it is unpinned
                Native.Check(Native.Api.EnqueueWriteBuffer(Handle, destination.Handle, true, UIntPtr.Zero, new UIntPtr((ulong)size), pin.AddrOfPinnedObject().ToPointer(), 0, null, events != null ? &ev : null), "clEnqueueWriteBuffer");
                if (events != null) AddEvent(events, ev, ComputeCommandType.WriteBuffer);
            }
            finally
            {
                pin.Free();
            }
        }

        /// <summary>
        /// The blocking argument is ignored and the read always blocks, unlike Cloo, which honours
        /// a non-blocking read.
        /// </summary>
        public unsafe void ReadFromBuffer<T>(ComputeBuffer<T> source, ref T[] destination, bool blocking, ICollection<ComputeEventBase> events) where T : struct
        {
            var size = Math.Min(source.Size, destination.LongLength * Marshal.SizeOf(typeof(T)));
            var pin = GCHandle.Alloc(destination, GCHandleType.Pinned);
            try
            {
                IntPtr ev = IntPtr.Zero;
                Native.Check(Native.Api.EnqueueReadBuffer(Handle, source.Handle, true, UIntPtr.Zero, new UIntPtr((ulong)size), pin.AddrOfPinnedObject().ToPointer(), 0, null, events != null ? &ev : null), "clEnqueueReadBuffer");
                if (events != null) AddEvent(events, ev, ComputeCommandType.ReadBuffer);
            }
            finally
            {
                pin.Free();
            }
        }

        public void Flush()
        {
            Native.Check(Native.Api.Flush(Handle), "clFlush");
        }

        public void Finish()
        {
            Native.Check(Native.Api.Finish(Handle), "clFinish");
        }

        protected override void Release()
        {
            Native.Api.ReleaseCommandQueue(Handle);
        }
    }
}
