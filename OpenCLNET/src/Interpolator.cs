/*
 * Samples one byte of an image at a fractional position on the first OpenCL GPU, using a kernel
 * named BilinearInterpolation built from an embedded resource. The constructor builds the context,
 * queue, program and kernel once and binds a one-byte output buffer. Each InterpolateBiliear call
 * reuses those objects, rebuilds the input buffer only when the geometry changes, runs the kernel
 * as a single task and reads back the result. Calls share mutable fields without locking.
 */
using System;
using System.IO;
using System.Reflection;
using Cloo;

namespace OpenCLNET
{
    public class Interpolator : IDisposable
    {
        private readonly ComputeContext _context;
        private readonly ComputeCommandQueue _queue;
        private readonly ComputeProgram _program;
        private readonly ComputeKernel _kernel;
        private readonly ComputeBuffer<byte> _mbOutput;
        private ComputeBuffer<byte> _mbInput;
        private int _lastWidth;
        private int _lastHeight;
        private int _lastStride;
        private bool _buffersInitialized;
        private byte[] _input;
        /// <summary>
        /// One-byte host array behind _mbOutput via UseHostPointer; the kernel's single result
        /// lands here.
        /// </summary>
        private byte[] _output = new byte[1];

        /// <summary>
        /// _mbInput stays null until the first sampling call, hence the null-conditional; device
        /// objects are released before the context that owns them.
        /// </summary>
        public void Dispose()
        {
            _mbOutput.Dispose();
            _mbInput?.Dispose();
            _kernel.Dispose();
            _program.Dispose();
            _queue.Dispose();
            _context.Dispose();
        }

        public Interpolator()
        {
            var platform = ComputePlatform.Platforms[0];
            _context = new ComputeContext(ComputeDeviceTypes.Gpu, new ComputeContextPropertyList(platform), null, IntPtr.Zero);
            var device = _context.Devices[0];
            _queue = new ComputeCommandQueue(_context, device, ComputeCommandQueueFlags.None);
            
            var source = GetOpenClSourceCode();
            _program = new ComputeProgram(_context, source);
            

            _program.Build(null, null, null, IntPtr.Zero);
            
            _kernel = _program.CreateKernel("BilinearInterpolation");

            _mbOutput = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.WriteOnly | ComputeMemoryFlags.UseHostPointer, _output);
            // Argument 6 is bound once here; arguments 0 to 5 (input buffer, width, height,
            // stride, posX, posY) are set per call.
            _kernel.SetMemoryArgument(6, _mbOutput);
        }

        public byte InterpolateBiliear(byte[] buffer, int width, int height, int stride, float posX, float posY)
        {
            // The cached geometry starts at zero, so the first call with a real size always enters
            // this block; e.g. stride 640 and height 480 allocate a 307200-byte input buffer, kept
            // until any of the three values changes.
            if (width != _lastWidth || height != _lastHeight || _lastStride != stride)
            {
                _kernel.SetValueArgument(1, width);
                _kernel.SetValueArgument(2, height);
                _kernel.SetValueArgument(3, stride);
                _lastWidth = width;
                _lastHeight = height;
                _lastStride = stride;
                _mbInput?.Dispose();
                _input = new byte[height * stride];
                _mbInput = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.ReadOnly | ComputeMemoryFlags.UseHostPointer, _input);
                _kernel.SetMemoryArgument(0, _mbInput);
            }

            _kernel.SetValueArgument(4, posX);
            _kernel.SetValueArgument(5, posY);
            // Blocking write, so the caller's bytes are on the device before the kernel is queued.
            _queue.WriteToBuffer(buffer, _mbInput, true, null);
            // ExecuteTask runs the kernel as a single work item, which yields exactly one sampled
            // value per call.
            _queue.ExecuteTask(_kernel, null);
            _queue.Flush();
            _queue.Finish();
            // Blocking read copies the one result byte back into _output before it is returned.
            _queue.ReadFromBuffer(_mbOutput, ref _output, true, null);
            return _output[0];
        }

        private string GetOpenClSourceCode()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Resource name is the assembly name plus ".Source.cl", e.g. assembly OpenCLNET gives
            // "OpenCLNET.Source.cl"; if no such resource exists the stream is null and
            // StreamReader throws.
            var fileName = assembly.GetName().Name + ".Source.cl";
            using (var stream = assembly.GetManifestResourceStream(fileName))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
            
        }
    }
}
