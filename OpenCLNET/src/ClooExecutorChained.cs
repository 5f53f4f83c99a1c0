/*
 * Runs a chain of OpenCL kernels over one planar or packed YUV video frame and returns it as BGRA
 * bytes. Along the way it optionally converts NV12, YUY2 or UYVY to I420, weaves fields,
 * blend-deinterlaces, resamples with rotation, zoom, offset and lens coefficients, and sharpens.
 * The constructor picks a device, loads the embedded kernel source and compiles it. Each frame
 * call then recreates buffers, rebinds the stage chain and refreshes scalar kernel arguments, but
 * only where the frame's PipelineConfig differs from what was last applied. After the BGRA output
 * is read back, per-tile luma differences to a stored previous frame can be read and reduced to a
 * single change factor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Cloo;
using MemoryTools;

namespace OpenCLNET
{
    /// <summary>
    /// Owns an OpenCL context, a queue, a program, its kernels and every device buffer, together
    /// with the host allocations behind those buffers; Dispose releases all of them.
    /// </summary>
    public class ClooExecutorChained : IClooExecutor, IDisposable
    {
        /// <summary>
        /// Created once in the constructor from the first platform that passes the
        /// device-preference chain; every buffer and program is created against it.
        /// </summary>
        private readonly ComputeContext _context;
        /// <summary>
        /// Single queue bound to the context's first device; all maps, copies and kernel launches
        /// go through it in enqueue order.
        /// </summary>
        private readonly ComputeCommandQueue _queue;
        /// <summary>
        /// Replaced by each Recompile; every kernel field below is created from the current
        /// instance.
        /// </summary>
        private ComputeProgram _program;

        /// <summary>
        /// One kernel per pipeline stage. ReconnectPipeline and RecreateBuffers bind their buffer
        /// arguments, EnsureArgumentsSet binds their scalar arguments, and EnqueueProcessing
        /// launches them.
        /// </summary>
        private ComputeKernel _kernelColorConvertYUV422PackedToYUV420Planar;
        private ComputeKernel _kernelColorConvertNV12ToI420;
        private ComputeKernel _kernelWeaveFieldsPlanarYuv420;
        private ComputeKernel _kernelDeinterlaceBlendYuv420;
        private ComputeKernel _kernelInterpolationNearestNeighbor;
        private ComputeKernel _kernelInterpolationBilinear;
        private ComputeKernel _kernelNoInterpolation;
        private ComputeKernel _kernelSharpen;
        private ComputeKernel _kernelColorConvert;
        private ComputeKernel _kernelCalculateDifference;

        /// <summary>
        /// Device-side views of the host allocations in the matching _ab fields, created with
        /// UseHostPointer so kernels and maps work on that host memory.
        /// </summary>
        private ComputeBuffer<byte> _mbInput;
        private ComputeBuffer<byte> _mbOutputY;
        private ComputeBuffer<byte> _mbOutputU;
        private ComputeBuffer<byte> _mbOutputV;
        private ComputeBuffer<byte> _mbOutput;
        private ComputeBuffer<byte> _mbPreviousOutputY;
        private ComputeBuffer<byte> _mbTileDiffs;

        /// <summary>
        /// Host allocations that back the _mb buffers. Each one must outlive the ComputeBuffer
        /// built on it, which is why every disposal site releases the _mb buffer before its _ab
        /// allocation.
        /// </summary>
        private ZeroCopyBuffer _abInput;
        private ZeroCopyBuffer _abOutputY;
        private ZeroCopyBuffer _abOutputU;
        private ZeroCopyBuffer _abOutputV;
        private ZeroCopyBuffer _abOutput;
        private ZeroCopyBuffer _abPreviousOutputY;
        private ZeroCopyBuffer _abTileDiffs;

        /// <summary>
        /// Sizes applied by the last RecreateBuffers; a mismatch with the incoming config triggers
        /// reallocation.
        /// </summary>
        private int _lastInputWidth;
        private int _lastInputHeight;
        private int _lastInputBufferLength;
        private int _lastOutputWidth;
        private int _lastOutputHeight;
        /// <summary>
        /// Cached scalar kernel arguments. The starting values are neutral (no rotation, zoom 1, no
        /// offset), and Recompile writes them into the freshly created kernels.
        /// </summary>
        private float _lastRotationInDegree = 0f;
        private float _lastZoomX = 1f;
        private float _lastZoomY = 1f;
        /// <summary>
        /// Null until the first frame, so the first EnsureArgumentsSet writes the sharpen strength
        /// whatever its value.
        /// </summary>
        private float? _lastSharpenStrength = null;
        private float _lastOffsetX = 0f;
        private float _lastOffsetY = 0f;
        /// <summary>
        /// True after every Recompile. It forces the next EnqueueProcessing to reallocate buffers,
        /// rebind the chain and rewrite every scalar argument, then EnqueueProcessing clears it.
        /// </summary>
        private bool _recompiled = true;
        /// <summary>
        /// When true, the queue is created with profiling and each enqueued command records an
        /// event; when false, the event list passed around is null.
        /// </summary>
        private bool _profiling = false;
        /// <summary>
        /// Maximum number of past tile-difference arrays that
        /// CustomImageDiffFactorCalculationMethod keeps; it must stay within the rows of
        /// _lastTileDiffsWeights.
        /// </summary>
        private int _numberOfImages = 5;


        /// <summary>
        /// Reused host copy of the per-tile float differences; it is reallocated only when the tile
        /// count changes.
        /// </summary>
        private float[] _tileDiffs;
        private readonly Action<string> _log;
        /// <summary>
        /// Handshake between Recompile and the frame methods. Recompile raises _recompiling and
        /// waits while _processing is set, and a frame method that sees _recompiling returns an
        /// empty result without touching the kernels.
        /// </summary>
        private bool _recompiling;
        private bool _processing;

        /// <summary>
        /// Intermediate buffers for the optional stages: deinterlace output, woven fields, and I420
        /// produced from NV12 or packed 4:2:2 input.
        /// </summary>
        private ZeroCopyBuffer _abDeinterlaced;
        private ZeroCopyBuffer _abFieldsWeaved;
        private ZeroCopyBuffer _abColorConverted;
        private ComputeBuffer<byte> _mbDeinterlaced;
        private ComputeBuffer<byte> _mbFieldsWeaved;
        private ComputeBuffer<byte> _mbColorConverted;

        /// <summary>
        /// Stage selection last wired by ReconnectPipeline; null until the first frame, so the
        /// first comparison always differs.
        /// </summary>
        private WeaveFieldMode? _lastWeaveFieldMode = null;
        private DeinterlaceMode? _lastDeinterlaceMode = null;
        private ColorSpace? _lastColorSpace = null;

        /// <summary>
        /// Lens-distortion arguments last written to kernel slots 11 to 15; null forces the first
        /// write.
        /// </summary>
        private float? _lastK1 = null;
        private float? _lastK2 = null;
        private float? _lastK3 = null;
        private float? _lastLensOffsetX = null;
        private float? _lastLensOffsetY = null;

        /// <summary>
        /// Byte size of the BGRA output, width × 4 × height, set in RecreateBuffers and used for
        /// every readback.
        /// </summary>
        private int _bgraOutputBufferSize = 0;

        /// <summary>
        /// Most recent tile-difference arrays, oldest first, capped at _numberOfImages entries.
        /// </summary>
        private List<float[]> _lastTileDiffs = new List<float[]>();
        /// <summary>
        /// Row n holds the weights used when n frames are stored, newest frame first, and each row
        /// sums to 1. Row 0 is null because the history is never empty when it is indexed.
        /// </summary>
        private List<float[]> _lastTileDiffsWeights = new List<float[]>(new [] {
            null,
            new float[]{1f},
            new float[]{.67f, .33f},
            new float[]{.5f, .33f, .17f},
            new float[]{.4f, .3f, .2f, .1f},
            new float[]{.38f, .22f, .17f, .14f, .09f},
        });
        /// <summary>
        /// Last smoothed tile array produced by CustomImageDiffFactorCalculationMethod.
        /// </summary>
        private float[] _tmpTileDiffs = null;

        /// <summary>
        /// Enables both the difference kernel launch in EnqueueProcessing and the readback in
        /// EnsureImageDiffCalculated.
        /// </summary>
        public bool CalculateImageDiff { get; set; } = false;
        /// <summary>
        /// Result of the last frame's difference evaluation; it is updated only while
        /// CalculateImageDiff is on.
        /// </summary>
        public double ImageDiffFactor { get; private set; }
        /// <summary>
        /// Receives the tile sums, the 8×8 tile size and the horizontal and vertical tile counts,
        /// and returns the change factor. If it is set to null, the factor becomes 0.
        /// </summary>
        public ImageDiffFactorCalculationMethod ImageDiffFactorCalculationMethod { get; set; }
        public ImageDiffFactorCalculationMethod DefaultImageDiffFactorCalculationMethod => DefaultImageDiffFactorCalculationMethodInternal;
        /// <summary>
        /// Decides from the factor whether the current Y plane becomes the reference for the next
        /// difference. If it is null, the default, which always records, is used.
        /// </summary>
        public ShouldRecordCalculationMethod ShouldRecordCalculationMethod { get; set; }
        public ShouldRecordCalculationMethod DefaultShouldRecordCalculationMethod => DefaultShouldRecordCalculationMethodInternal;

        /// <summary>
        /// Tries four context choices in order: a platform with an Intel-named GPU, one with an
        /// Intel-named CPU, any platform with a GPU, and then the first platform with all device
        /// types. It throws if no platform exists. It then creates the queue and compiles the
        /// embedded kernel source.
        /// </summary>
        public ClooExecutorChained(Action<string> log)
        {
            _log = log;
            ImageDiffFactorCalculationMethod = DefaultImageDiffFactorCalculationMethod;

			if (_context == null)
			{
				// Name matching is case-insensitive, so "Intel(R) UHD" matches "intel".
				var platform = ComputePlatform.Platforms.FirstOrDefault(p => p.Devices.Any(d => d.Type == ComputeDeviceTypes.Gpu && ContainsPattern(d.Name, "intel")));
				if (platform != null)
				{
					_log?.Invoke($"OpenCL: using Intel GPU (platform: '{platform.Name}' devices: {platform.Devices.Count})");
					ComputeContextPropertyList properties = new ComputeContextPropertyList(platform);
					_context = new ComputeContext(ComputeDeviceTypes.Gpu, properties, null, IntPtr.Zero);
				}
			}

			// Reached only if no Intel GPU platform was found.
			if (_context == null)
			{
				var platform = ComputePlatform.Platforms.FirstOrDefault(p => p.Devices.Any(d => d.Type == ComputeDeviceTypes.Cpu && ContainsPattern(d.Name, "intel")));
				if (platform != null)
				{
					_log?.Invoke($"OpenCL: using Intel CPU (platform: '{platform.Name}' devices: {platform.Devices.Count})");
					ComputeContextPropertyList properties = new ComputeContextPropertyList(platform);
					_context = new ComputeContext(ComputeDeviceTypes.Cpu, properties, null, IntPtr.Zero);
				}
			}

			// Drops the vendor filter but still requires a GPU device.
			if (_context == null)
			{
				var platform = ComputePlatform.Platforms.FirstOrDefault(p => p.Devices.Any(d => d.Type == ComputeDeviceTypes.Gpu));
				if (platform != null)
				{
					_log?.Invoke($"OpenCL: using GPU (platform: '{platform.Name}' devices: {platform.Devices.Count})");
					ComputeContextPropertyList properties = new ComputeContextPropertyList(platform);
					_context = new ComputeContext(ComputeDeviceTypes.Gpu, properties, null, IntPtr.Zero);
				}
			}

			// Last resort: the first enumerated platform with every device type.
			if (_context == null)
			{
				var platform = ComputePlatform.Platforms.FirstOrDefault();
				if (platform != null)
				{
					_log?.Invoke($"OpenCL: using fallback (platform: '{platform.Name}' devices: {platform.Devices.Count})");
					ComputeContextPropertyList properties = new ComputeContextPropertyList(platform);
					_context = new ComputeContext(ComputeDeviceTypes.All, properties, null, IntPtr.Zero);
				}
			}

			// With no platform at all, nothing can run, so construction fails here.
			if (_context == null)
			{
				_log?.Invoke($"OpenCL: no platform found. Cannot continue");
				throw new InvalidOperationException("No OpenCL-Platform found. Cannot continue");
			}

            // Only the first device of the chosen context is used, both here and for build logs in
            // Recompile.
            var device = _context.Devices[0];

            _queue = new ComputeCommandQueue(_context, device, _profiling ? ComputeCommandQueueFlags.Profiling : ComputeCommandQueueFlags.None);
            _log?.Invoke($"OpenCL: initialization successful. platform: '{device.Platform.Name}' device: '{device.Name}'");

            // The kernel source is an embedded resource named "<assembly name>.SourceChained.cl";
            // a missing resource leaves the stream null and reading fails.
            var sourceFile = "SourceChained.cl";
            string program = null;

            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = assembly.GetName().Name + "." + sourceFile;
            
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                program = reader.ReadToEnd();
            }

            // Compiles the kernels and sets _recompiled, so the first frame performs full setup.
            Recompile(program);
        }

        /// <summary>
        /// Case-insensitive substring test; a null device name never matches.
        /// </summary>
        private bool ContainsPattern(string s, string pattern)
        {
			if (s == null)
				return false;
			return s.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Rebuilds the program from OpenCL source and recreates every kernel. It waits for any
        /// running frame to finish first. Any failure after the argument check is rethrown as
        /// OpenCLCompilationException.
        /// </summary>
        private void Recompile(string clSource)
        {
            // This check sits outside the try, so an empty source surfaces as
            // ArgumentNullException rather than the compilation exception.
            if (string.IsNullOrWhiteSpace(clSource))
            {
                throw new ArgumentNullException(nameof(clSource));
            }

            try
            {
                // Raising the flag before waiting stops new frames from starting while the loop
                // spins until the current one clears _processing.
                _recompiling = true;
                while (_processing) Thread.Sleep(1);

                // Old kernels and the program are released before the rebuild. Buffers survive and
                // are recreated on the next frame because _recompiled is set below.
                _kernelColorConvertYUV422PackedToYUV420Planar?.Dispose();
                _kernelColorConvertNV12ToI420?.Dispose();
                _kernelWeaveFieldsPlanarYuv420?.Dispose();
                _kernelDeinterlaceBlendYuv420?.Dispose();
                _kernelInterpolationNearestNeighbor?.Dispose();
                _kernelInterpolationBilinear?.Dispose();
                _kernelNoInterpolation?.Dispose();
                _kernelSharpen?.Dispose();
                _kernelColorConvert?.Dispose();
                _kernelCalculateDifference?.Dispose();

                _program?.Dispose();

                var device = _context.Devices[0];

                // Build options and callback are left empty; the source is built for the context's
                // devices.
                _program = new ComputeProgram(_context, clSource);
                try
                {
                    _program.Build(null, null, null, IntPtr.Zero);
                }
                catch (Exception ex)
                {
                    // The device build log is prepended to the message so compiler errors reach
                    // the caller.
                    throw new Exception("LOG: " + _program.GetBuildLog(device), ex);
                }

                // Kernel names must match the entry points in the source exactly; a missing name
                // throws and is wrapped below.
                _kernelColorConvertYUV422PackedToYUV420Planar = _program.CreateKernel("ColorConvertYUV422PackedToYUV420Planar8x8");
                _kernelColorConvertNV12ToI420 = _program.CreateKernel("ColorConvertNV12ToI4208x8");
                _kernelWeaveFieldsPlanarYuv420 = _program.CreateKernel("WeaveFieldsPlanarYuv420_16x2");
                _kernelDeinterlaceBlendYuv420 = _program.CreateKernel("DeinterlaceBlendPlanarYuv420_16");
                _kernelInterpolationNearestNeighbor = _program.CreateKernel("InterpolateNearestNeighborTranslate8x8");
                _kernelInterpolationBilinear = _program.CreateKernel("InterpolateBilinearTranslate8x8");
                _kernelNoInterpolation = _program.CreateKernel("NoInterpolation8x8");
                _kernelSharpen = _program.CreateKernel("SharpenChained");
                _kernelColorConvert = _program.CreateKernel("ColorConvertYuvToBgra16");
                _kernelCalculateDifference = _program.CreateKernel("CalculateDifference8x8");

                // Slots 6 to 10 of both resampling kernels take rotation, zoom X/Y and offset X/Y.
                // Rotation starts at 0 here, and EnsureArgumentsSet rewrites all of them on the
                // next frame anyway because _recompiled is true.
                _kernelInterpolationNearestNeighbor.SetValueArgument(6, 0f);
                _kernelInterpolationNearestNeighbor.SetValueArgument(7, _lastZoomX);
                _kernelInterpolationNearestNeighbor.SetValueArgument(8, _lastZoomY);
                _kernelInterpolationNearestNeighbor.SetValueArgument(9, _lastOffsetX);
                _kernelInterpolationNearestNeighbor.SetValueArgument(10, _lastOffsetY);

                _kernelInterpolationBilinear.SetValueArgument(6, 0f);
                _kernelInterpolationBilinear.SetValueArgument(7, _lastZoomX);
                _kernelInterpolationBilinear.SetValueArgument(8, _lastZoomY);
                _kernelInterpolationBilinear.SetValueArgument(9, _lastOffsetX);
                _kernelInterpolationBilinear.SetValueArgument(10, _lastOffsetY);

                // Set only after every kernel exists, so a failed build does not mark the pipeline
                // as ready.
                _recompiled = true;
            }
            catch (Exception ex)
            {
                throw new OpenCLCompilationException("Error while compiling OpenCL.\r\n" + ex.Message, ex);
            }
            finally
            {
                // Cleared even on failure, so frame calls are not blocked permanently.
                _recompiling = false;
            }
        }

        /// <summary>
        /// Managed-array entry: the null pointer selects the byte[] copy path.
        /// </summary>
        public byte[] RotateYuv420(byte[] buffer, PipelineConfig pipelineConfig)
        {
            return RotateYuv420(IntPtr.Zero, 0, buffer, pipelineConfig);
        }

        /// <summary>
        /// Pointer entry: the null array selects the pointer copy path, which copies the input
        /// buffer's full size from ptrBuffer.
        /// </summary>
        public byte[] RotateYuv420(IntPtr ptrBuffer, uint bufferLength, PipelineConfig pipelineConfig)
        {
            return RotateYuv420(ptrBuffer, bufferLength, null, pipelineConfig);
        }

        /// <summary>
        /// Variant in which the caller supplies the output memory through allocateMemory, sized to
        /// the BGRA byte count; the caller owns the returned block. It returns IntPtr.Zero with
        /// outputSize 0 while a recompile is in progress.
        /// </summary>
        public unsafe IntPtr RotateYuv420(IntPtr ptrBuffer, uint bufferLength, PipelineConfig pc, out int outputSize, Func<int, IntPtr> allocateMemory)
        {
            try
            {
                if (_recompiling)
                {
                    outputSize = 0;
                    return IntPtr.Zero;
                }

                // Tells Recompile to wait until this frame has finished; cleared in finally.
                _processing = true;

                var rotateEvents = EnqueueProcessing(ptrBuffer, bufferLength, null, pc);

                outputSize = _bgraOutputBufferSize;
                // Called after EnqueueProcessing, because that is where _bgraOutputBufferSize is
                // updated for a new output size.
                var outputMemory = allocateMemory(outputSize);
                // Flush and Finish block until every enqueued kernel has completed before the
                // output is mapped.
                _queue.Flush();
                _queue.Finish();
                // Blocking read map of the whole BGRA buffer; it is unmapped right after the copy
                // so the buffer can be reused next frame.
                var outputBufferPointer = _queue.Map(_mbOutput, true, ComputeMemoryMappingFlags.Read, 0, _bgraOutputBufferSize, rotateEvents);
                Buffer.MemoryCopy(outputBufferPointer.ToPointer(), outputMemory.ToPointer(), outputSize, outputSize);
                _queue.Unmap(_mbOutput, ref outputBufferPointer, rotateEvents);

                // Runs after the BGRA copy and still inside the _processing window, since it maps
                // the tile and Y buffers.
                EnsureImageDiffCalculated(pc, rotateEvents);
                if (_profiling && rotateEvents != null)
                {
                    // Per-event duration in milliseconds, as the difference of nanosecond
                    // timestamps divided by 1e6.
                    var eventTimes = rotateEvents.Select(e => new { e.Type, Time = (e.FinishTime - e.StartTime) / 1e6 }).ToArray();
                }

                return outputMemory;
            }
            finally
            {
                _processing = false;
            }
        }

        /// <summary>
        /// Shared body of both array-returning overloads: a new byte[] of the BGRA size is filled
        /// from the mapped output. It returns null while a recompile is in progress.
        /// </summary>
        private byte[] RotateYuv420(IntPtr ptrBuffer, uint bufferLength, byte[] b, PipelineConfig pc)
        {
            try
            {
                if (_recompiling)
                {
                    return null;
                }

                _processing = true;

                var rotateEvents = EnqueueProcessing(ptrBuffer, bufferLength, b, pc);

                byte[] rotateOutput = new byte[_bgraOutputBufferSize];
                _queue.Flush();
                _queue.Finish();
                var outputBufferPointer = _queue.Map(_mbOutput, true, ComputeMemoryMappingFlags.Read, 0, _bgraOutputBufferSize, rotateEvents);
                Marshal.Copy(outputBufferPointer, rotateOutput, 0, _bgraOutputBufferSize);
                _queue.Unmap(_mbOutput, ref outputBufferPointer, rotateEvents);

                EnsureImageDiffCalculated(pc, rotateEvents);
                if (_profiling && rotateEvents != null)
                {
                    var totalTime = rotateEvents.Select(e => (e.FinishTime - e.StartTime) / 1e6).Sum();
                }

                return rotateOutput;
            }
            finally
            {
                _processing = false;
            }
        }

        /// <summary>
        /// Sum of all tile differences over the largest possible sum, which assumes every pixel
        /// differs by 255. For 8×8 tiles in a 240×135 grid the denominator is 255·64·32,400 =
        /// 528,768,000, so a total of 52,876,800 gives 0.1. A null array yields 0.
        /// </summary>
        private float DefaultImageDiffFactorCalculationMethodInternal(float[] tileDiffs, int tileSizeX, int tileSizeY, int numberOfHorizontalTiles, int numberOfVerticalTiles)
        {
            float diffFactor = 0;
            if (tileDiffs != null)
            {
                float tileMaxDiff = 255f * tileSizeX * tileSizeY * numberOfHorizontalTiles * numberOfVerticalTiles;
                diffFactor = tileDiffs.Sum() / tileMaxDiff;
            }

            return diffFactor;
        }

        /// <summary>
        /// Default recording rule: every frame becomes the reference for the next comparison.
        /// </summary>
        private bool DefaultShouldRecordCalculationMethodInternal(float imageDiffFactor)
        {
            return true;
        }

        /// <summary>
        /// Smooths tile differences over up to five recent frames and computes the default factor
        /// on the smoothed values. Below 0.1, it forces the factor to 1 if one connected region of
        /// strongly changed tiles is large enough.
        /// </summary>
        private float CustomImageDiffFactorCalculationMethod(float[] tileDiffs, int tileSizeX, int tileSizeY, int numberOfhorizontalTiles, int numberOfverticalTiles)
        {
            // The list is oldest first, so trimming from index 0 keeps the newest _numberOfImages
            // arrays.
            _lastTileDiffs.Add(tileDiffs);
            while (_lastTileDiffs.Count > _numberOfImages)
            {
                _lastTileDiffs.RemoveAt(0);
            }

            // j = 0 is the newest array and takes the first weight. For example, with two frames
            // and a tile at 100 now and 40 before, the result is 0.67·100 + 0.33·40 = 80.2. All
            // stored arrays must have the current tile count.
            var tmpTileDiffs = Enumerable.Range(0, tileDiffs.Length).Select(i => Enumerable.Range(0, _lastTileDiffs.Count).Select(j => _lastTileDiffs[_lastTileDiffs.Count - 1 - j][i] * _lastTileDiffsWeights[_lastTileDiffs.Count][j]).Sum()).ToArray();
            this._tmpTileDiffs = tmpTileDiffs;

            // The factor is computed on the smoothed tiles, not on the raw current ones.
            var diffFactor = DefaultImageDiffFactorCalculationMethodInternal(tmpTileDiffs, tileSizeX, tileSizeY, numberOfhorizontalTiles, numberOfverticalTiles);

            // Tiles are normalized to 0..1 by their maximum of 64·255 and kept only above 0.05.
            // They are keyed row-major: index i maps to row i / horizontal count and column i %
            // horizontal count, so i = 85 with 80 tiles across becomes row 1, column 5, key 1005.
            if (diffFactor < .1)
            {
                // only high features are relevant
                var diffCoords = Enumerable.Range(0, tmpTileDiffs.Length).Select(i => new Diff(i / numberOfhorizontalTiles, i % numberOfhorizontalTiles, tmpTileDiffs[i] / (tileSizeX * tileSizeY * 255f))).Where(d => d.DiffFactor > .05f).ToDictionary(d => CoordToKey(d.Y, d.X, 0, numberOfhorizontalTiles - 1, 0, numberOfverticalTiles - 1));
                // Breadth-first search over 8-connected kept tiles. Each pass seeds from any
                // remaining tile and consumes its whole region from the dictionary. It stops
                // everything once one region's running sum exceeds the threshold.
                var groups = new List<List<Diff>>();
                var found = false;
                while (diffCoords.Count > 0 && !found)
                {
                    var queue = new List<Diff>();
                    var diff = new List<Diff>();
                    // Cannot be the default value here, because the loop condition guarantees at
                    // least one entry.
                    var first = diffCoords.FirstOrDefault();
                    diffCoords.Remove(first.Key);
                    queue.Add(first.Value);
                    while (queue.Count > 0 && !found)
                    {
                        var current = queue[0];
                        // Neighbours are removed from the dictionary as they are queued, so no
                        // tile is visited twice.
                        foreach (var key in GetNearbyKeys(current.Y, current.X, 0, numberOfhorizontalTiles - 1, 0, numberOfverticalTiles - 1))
                        {
                            if (diffCoords.TryGetValue(key, out var d))
                            {
                                queue.Add(d);
                                diffCoords.Remove(key);
                            }
                        }
                        queue.RemoveAt(0);
                        diff.Add(current);
                        // Counts tiles already dequeued plus those still waiting. A sum above 2.75
                        // needs at least three kept tiles, since each normalized value is at most
                        // 1.
                        if (diff.Union(queue).Sum(p => p.DiffFactor) > 2.75f)
                        {
                            found = true;
                        }
                    }
                    groups.Add(diff);
                }

                // A large connected change overrides the low global factor.
                if (found) diffFactor = 1; // big change found
            }

            return diffFactor;
        }

        /// <summary>
        /// Packs a tile coordinate as y·1000 + x; for example, row 2, column 3 gives 2003. Keys are
        /// unique while x stays below 1000. Outside the given bounds it returns null, so edge tiles
        /// get fewer neighbours.
        /// </summary>
        private int? CoordToKey(int y, int x, int minX, int maxX, int minY, int maxY)
        {
            if (x < minX || x > maxX || y < minY || y > maxY)
                return null;
            return y * 1000 + x;
        }

        /// <summary>
        /// Keys of the four edge-adjacent and four diagonal neighbours that lie inside the grid:
        /// eight for interior tiles and three for a corner.
        /// </summary>
        private int[] GetNearbyKeys(int y, int x, int minX, int maxX, int minY, int maxY)
        {
            return new int?[] {
                CoordToKey(y - 1, x, minX, maxX, minY, maxY),
                CoordToKey(y, x + 1, minX, maxX, minY, maxY),
                CoordToKey(y + 1, x, minX, maxX, minY, maxY),
                CoordToKey(y, x - 1, minX, maxX, minY, maxY),
                CoordToKey(y - 1, x + 1, minX, maxX, minY, maxY),
                CoordToKey(y + 1, x + 1, minX, maxX, minY, maxY),
                CoordToKey(y + 1, x - 1, minX, maxX, minY, maxY),
                CoordToKey(y - 1, x - 1, minX, maxX, minY, maxY),
            }.Where(k => k.HasValue).Select(k => k.Value).ToArray();
        }

        /// <summary>
        /// After the frame has finished, reads the per-tile float differences back and computes
        /// ImageDiffFactor. If recording is approved, it copies the current Y plane into the
        /// previous-Y buffer that the difference kernel compares against next frame.
        /// </summary>
        private unsafe void EnsureImageDiffCalculated(PipelineConfig pc, List<ComputeEventBase> events)
        {
            if (CalculateImageDiff)
            {
                // The tile buffer holds one 4-byte float per 8×8 output tile, as allocated in
                // RecreateBuffers.
                var tileDiffsBuffer = _queue.Map(_mbTileDiffs, true, ComputeMemoryMappingFlags.Read | ComputeMemoryMappingFlags.Write, 0, _mbTileDiffs.Size, events);
                var tileSizeX = 8;
                var tileSizeY = 8;
                // Despite the names, the first value is the horizontal tile count and the second
                // the vertical one; they are passed in that order below. For 1920×1080 they are
                // 240 and 135, giving 32,400 floats.
                var numberOfImages = pc.OutputWidth / tileSizeX;
                var numberOfHorizontalTiles = pc.OutputHeight / tileSizeY;
                var length = numberOfImages * numberOfHorizontalTiles;
                if (_tileDiffs == null || _tileDiffs.Length != length)
                {
                    _tileDiffs = new float[length];
                }
                // Copies floats, not bytes, so length is a count of tiles.
                Marshal.Copy(tileDiffsBuffer, _tileDiffs, 0, length);
                _queue.Unmap(_mbTileDiffs, ref tileDiffsBuffer, events);

                // A null delegate yields 0 rather than falling back to the default.
                float imageDiffFactor = ImageDiffFactorCalculationMethod?.Invoke(_tileDiffs, tileSizeX, tileSizeY, numberOfImages, numberOfHorizontalTiles) ?? 0f;
                ImageDiffFactor = imageDiffFactor;
                // When recording is skipped, the previous-Y buffer keeps an older frame, so later
                // differences accumulate against that frame.
                if (ShouldRecordCalculationMethod?.Invoke(imageDiffFactor) ?? DefaultShouldRecordCalculationMethodInternal(imageDiffFactor))
                {
                    // Both buffers are mapped blocking: one to read the current luma and one to
                    // write it as the new reference.
                    var outputYPtr = _queue.Map(_mbOutputY, true, ComputeMemoryMappingFlags.Read, 0, _mbOutputY.Size, events);
                    var previousOutputYPtr = _queue.Map(_mbPreviousOutputY, true, ComputeMemoryMappingFlags.Write, 0, _mbPreviousOutputY.Size, events);
                    // Both buffers have outputWidth × outputHeight bytes, so the whole Y plane is
                    // copied.
                    Buffer.MemoryCopy(outputYPtr.ToPointer(), previousOutputYPtr.ToPointer(), _mbPreviousOutputY.Size, _mbOutputY.Size);
                    _queue.Unmap(_mbPreviousOutputY, ref previousOutputYPtr, events);
                    _queue.Unmap(_mbOutputY, ref outputYPtr, events);
                }
            }
        }

        /// <summary>
        /// Re-Creates OpenCL-Buffers and sets the kernel arguments. Needs to be called when input or output sizes change
        /// </summary>
        private void RecreateBuffers(int inputWidth, int inputHeight, int inputBufferLength, int outputWidth, int outputHeight)
        {
            // Input-side buffers depend only on the input size and byte length; the output-side
            // block further down is decided independently.
            if (this._recompiled || inputBufferLength != _lastInputBufferLength || inputWidth != _lastInputWidth || inputHeight != _lastInputHeight)
            {
                // Device views are released before the host memory they point into.
                _mbInput?.Dispose();
                _mbFieldsWeaved?.Dispose();
                _mbColorConverted?.Dispose();
                _mbDeinterlaced?.Dispose();
                _abInput?.Dispose();
                _abFieldsWeaved?.Dispose();
                _abColorConverted?.Dispose();
                _abDeinterlaced?.Dispose();

                _kernelInterpolationNearestNeighbor.SetValueArgument(1, inputWidth);
                _kernelInterpolationNearestNeighbor.SetValueArgument(2, inputHeight);
                _kernelInterpolationBilinear.SetValueArgument(1, inputWidth);
                _kernelInterpolationBilinear.SetValueArgument(2, inputHeight);
                _kernelNoInterpolation.SetValueArgument(1, inputWidth);
                _kernelNoInterpolation.SetValueArgument(2, inputHeight);

                // Input, woven and deinterlaced buffers take the raw input byte length, whatever
                // the colour format.
                _abInput = new ZeroCopyBuffer(inputBufferLength);
                _abFieldsWeaved = new ZeroCopyBuffer(inputBufferLength);
                // I420 size is width·height for Y plus a quarter of that for each of U and V. For
                // 1920×1080 this is 3,110,400 bytes.
                _abColorConverted = new ZeroCopyBuffer((int)(inputWidth * inputHeight * 1.5));
                _abDeinterlaced = new ZeroCopyBuffer(inputBufferLength);

                // The input is read-only to kernels and is filled by a host write map in
                // EnqueueProcessing.
                _mbInput = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.ReadOnly | ComputeMemoryFlags.UseHostPointer, _abInput.GetBufferLength(), _abInput.GetBufferPointer());
                _mbFieldsWeaved = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.UseHostPointer, _abFieldsWeaved.GetBufferLength(), _abFieldsWeaved.GetBufferPointer());
                _mbColorConverted = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.UseHostPointer, _abColorConverted.GetBufferLength(), _abColorConverted.GetBufferPointer());
                _mbDeinterlaced = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.UseHostPointer, _abDeinterlaced.GetBufferLength(), _abDeinterlaced.GetBufferPointer());

                // Argument 2 of the blend kernel is the input height; its buffer arguments are
                // bound in ReconnectPipeline.
                _kernelDeinterlaceBlendYuv420.SetValueArgument(2, inputHeight);

                _lastInputWidth = inputWidth;
                _lastInputHeight = inputHeight;
                _lastInputBufferLength = inputBufferLength;
            }

            // Output-side buffers depend only on the output size. Every kernel argument that
            // points at them is rebound here, because the old objects have just been disposed.
            if (this._recompiled || outputWidth != _lastOutputWidth || outputHeight != _lastOutputHeight)
            {
                _mbOutputY?.Dispose();
                _mbOutputU?.Dispose();
                _mbOutputV?.Dispose();
                _mbOutput?.Dispose();
                _mbPreviousOutputY?.Dispose();
                _mbTileDiffs?.Dispose();
                _abOutputY?.Dispose();
                _abOutputU?.Dispose();
                _abOutputV?.Dispose();
                _abOutput?.Dispose();
                _abPreviousOutputY?.Dispose();
                _abTileDiffs?.Dispose();

                // Four bytes per BGRA pixel; for 1920×1080 this is 8,294,400 bytes.
                var outputBufferStride = outputWidth * 4;
                _bgraOutputBufferSize = outputBufferStride * outputHeight;

                _abOutputY = new ZeroCopyBuffer(outputWidth * outputHeight);
                _abOutputU = new ZeroCopyBuffer(outputWidth * outputHeight);
                _abOutputV = new ZeroCopyBuffer(outputWidth * outputHeight);
                _abOutput = new ZeroCopyBuffer(outputBufferStride * outputHeight);
                _abPreviousOutputY = new ZeroCopyBuffer(outputWidth * outputHeight);
                // One 4-byte float per whole 8×8 tile; integer division drops partial tiles at the
                // right and bottom edges. For 1920×1080 this is 240·135·4 = 129,600 bytes.
                _abTileDiffs = new ZeroCopyBuffer((outputWidth / 8) * (outputHeight / 8) * 4);

                // All output-side buffers are read and written both by kernels and by host maps.
                _mbOutputY = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.ReadWrite | ComputeMemoryFlags.UseHostPointer, _abOutputY.GetBufferLength(), _abOutputY.GetBufferPointer());
                _mbOutputU = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.ReadWrite | ComputeMemoryFlags.UseHostPointer, _abOutputU.GetBufferLength(), _abOutputU.GetBufferPointer());
                _mbOutputV = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.ReadWrite | ComputeMemoryFlags.UseHostPointer, _abOutputV.GetBufferLength(), _abOutputV.GetBufferPointer());
                _mbOutput = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.ReadWrite | ComputeMemoryFlags.UseHostPointer, _abOutput.GetBufferLength(), _abOutput.GetBufferPointer());
                _mbPreviousOutputY = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.ReadWrite | ComputeMemoryFlags.UseHostPointer, _abPreviousOutputY.GetBufferLength(), _abPreviousOutputY.GetBufferPointer());
                _mbTileDiffs = new ComputeBuffer<byte>(_context, ComputeMemoryFlags.ReadWrite | ComputeMemoryFlags.UseHostPointer, _abTileDiffs.GetBufferLength(), _abTileDiffs.GetBufferPointer());

                // Slots 3 to 5 of each resampling kernel receive the Y, U and V planes, which the
                // sharpen, colour and difference kernels then read.
                _kernelInterpolationNearestNeighbor.SetMemoryArgument(3, _mbOutputY);
                _kernelInterpolationNearestNeighbor.SetMemoryArgument(4, _mbOutputU);
                _kernelInterpolationNearestNeighbor.SetMemoryArgument(5, _mbOutputV);

                _kernelInterpolationBilinear.SetMemoryArgument(3, _mbOutputY);
                _kernelInterpolationBilinear.SetMemoryArgument(4, _mbOutputU);
                _kernelInterpolationBilinear.SetMemoryArgument(5, _mbOutputV);

                _kernelNoInterpolation.SetMemoryArgument(3, _mbOutputY);
                _kernelNoInterpolation.SetMemoryArgument(4, _mbOutputU);
                _kernelNoInterpolation.SetMemoryArgument(5, _mbOutputV);

                // Sharpen works on the Y plane in place and takes the row width as argument 1; its
                // strength, argument 2, is written by EnsureArgumentsSet.
                _kernelSharpen.SetMemoryArgument(0, this._mbOutputY);
                _kernelSharpen.SetValueArgument(1, outputWidth);

                // The final stage reads the three planes and writes the BGRA buffer that the frame
                // methods copy out.
                _kernelColorConvert.SetMemoryArgument(0, this._mbOutputY);
                _kernelColorConvert.SetMemoryArgument(1, this._mbOutputU);
                _kernelColorConvert.SetMemoryArgument(2, this._mbOutputV);
                _kernelColorConvert.SetMemoryArgument(3, _mbOutput);

                _kernelCalculateDifference.SetMemoryArgument(0, this._mbPreviousOutputY);
                _kernelCalculateDifference.SetMemoryArgument(1, this._mbOutputY);
                _kernelCalculateDifference.SetMemoryArgument(2, this._mbTileDiffs);
                // Argument order is previous Y, current Y, tile output, and then the constant 10
                // passed as argument 3.
                _kernelCalculateDifference.SetValueArgument(3, 10);

                this._lastOutputWidth = outputWidth;
                this._lastOutputHeight = outputHeight;
            }
        }

        /// <summary>
        /// Chains the optional stages by binding each active stage's input to the previous stage's
        /// output buffer, and binds the last buffer to argument 0 of all three resampling kernels.
        /// For example, NV12 with weave and blend runs input → colour-converted → woven →
        /// deinterlaced → resampler.
        /// </summary>
        private void ReconnectPipeline(PipelineConfig pc, ComputeBuffer<byte> inputBuffer)
        {
            var b = inputBuffer;

            // I420 input passes through unchanged. Any other value not listed throws, and so does
            // an unlisted weave or deinterlace mode.
            switch (pc.ColorSpace)
            {
                case ColorSpace.I420: break;

                case ColorSpace.NV12:
                    _kernelColorConvertNV12ToI420.SetMemoryArgument(0, b);
                    _kernelColorConvertNV12ToI420.SetMemoryArgument(1, this._mbColorConverted);
                    b = this._mbColorConverted;
                    break;

                case ColorSpace.YUY2:
                case ColorSpace.UYVY:
                    this._kernelColorConvertYUV422PackedToYUV420Planar.SetMemoryArgument(0, b);
                    // One kernel serves both packed 4:2:2 layouts and receives the enum value as
                    // an int to tell them apart.
                    this._kernelColorConvertYUV422PackedToYUV420Planar.SetValueArgument(1, (int)pc.ColorSpace);
                    this._kernelColorConvertYUV422PackedToYUV420Planar.SetMemoryArgument(2, this._mbColorConverted);
                    b = this._mbColorConverted;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("ColorSpace", pc.ColorSpace, null);
            }

            switch (pc.WeaveFieldMode)
            {
                case WeaveFieldMode.None: break;

                case WeaveFieldMode.WeaveTopFieldFirst:
                case WeaveFieldMode.WeaveBottomFieldFirst:
                    _kernelWeaveFieldsPlanarYuv420.SetMemoryArgument(0, b);
                    // Field-order flag: 1 for top field first, 0 for bottom field first.
                    _kernelWeaveFieldsPlanarYuv420.SetValueArgument(1, (byte)(pc.WeaveFieldMode == WeaveFieldMode.WeaveTopFieldFirst ? 0x01 : 0x00));
                    _kernelWeaveFieldsPlanarYuv420.SetMemoryArgument(2, this._mbFieldsWeaved);

                    b = this._mbFieldsWeaved;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("WeaveFieldMode", pc.WeaveFieldMode, null);
            }

            switch (pc.DeinterlaceMode)
            {
                case DeinterlaceMode.None: break;

                case DeinterlaceMode.Blend:
                    // Blend reads the current stage output and writes _mbDeinterlaced; argument 2
                    // (height) is set in RecreateBuffers.
                    _kernelDeinterlaceBlendYuv420.SetMemoryArgument(0, b);
                    _kernelDeinterlaceBlendYuv420.SetMemoryArgument(1, _mbDeinterlaced);
                    b = this._mbDeinterlaced;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("DeinterlaceMode", pc.DeinterlaceMode, null);
            }

            // Whichever resampler EnqueueProcessing picks, it reads the end of the chain.
            this._kernelInterpolationNearestNeighbor.SetMemoryArgument(0, b);
            this._kernelInterpolationBilinear.SetMemoryArgument(0, b);
            this._kernelNoInterpolation.SetMemoryArgument(0, b);

            // Stored last, so a throw above leaves the old values and the next frame retries the
            // wiring.
            _lastWeaveFieldMode = pc.WeaveFieldMode;
            _lastColorSpace = pc.ColorSpace;
            _lastDeinterlaceMode = pc.DeinterlaceMode;
        }

        /// <summary>
        /// Writes each scalar kernel argument only when it has changed since the last write, or for
        /// all of them right after a recompile. Values that differ by float.Epsilon or less count
        /// as unchanged.
        /// </summary>
        private void EnsureArgumentsSet(PipelineConfig pc)
        {
            // Only the two resampling kernels take geometry and lens arguments; the
            // no-interpolation kernel has none of them.
            if (this._recompiled || Math.Abs(pc.RotationInDegree - this._lastRotationInDegree) > float.Epsilon)
            {
                // Degrees are converted to radians; for example, 90° becomes π/2 ≈ 1.5708.
                var v = (float)(pc.RotationInDegree / 180.0 * Math.PI);
                this._kernelInterpolationNearestNeighbor.SetValueArgument(6, v);
                this._kernelInterpolationBilinear.SetValueArgument(6, v);
                this._lastRotationInDegree = pc.RotationInDegree;
            }

            if (this._recompiled || Math.Abs(pc.ZoomX - this._lastZoomX) > float.Epsilon)
            {
                this._kernelInterpolationNearestNeighbor.SetValueArgument(7, pc.ZoomX);
                this._kernelInterpolationBilinear.SetValueArgument(7, pc.ZoomX);
                this._lastZoomX = pc.ZoomX;
            }

            if (this._recompiled || Math.Abs(pc.ZoomY - this._lastZoomY) > float.Epsilon)
            {
                this._kernelInterpolationNearestNeighbor.SetValueArgument(8, pc.ZoomY);
                this._kernelInterpolationBilinear.SetValueArgument(8, pc.ZoomY);
                this._lastZoomY = pc.ZoomY;
            }

            if (this._recompiled || Math.Abs(pc.OffsetX - this._lastOffsetX) > float.Epsilon)
            {
                this._kernelInterpolationNearestNeighbor.SetValueArgument(9, pc.OffsetX);
                this._kernelInterpolationBilinear.SetValueArgument(9, pc.OffsetX);
                this._lastOffsetX = pc.OffsetX;
            }

            if (this._recompiled || Math.Abs(pc.OffsetY - this._lastOffsetY) > float.Epsilon)
            {
                this._kernelInterpolationNearestNeighbor.SetValueArgument(10, pc.OffsetY);
                this._kernelInterpolationBilinear.SetValueArgument(10, pc.OffsetY);
                this._lastOffsetY = pc.OffsetY;
            }

            // Uses a nullable cache, so the first frame writes the strength even if it equals a
            // default.
            if (this._recompiled || this._lastSharpenStrength == null || Math.Abs(_lastSharpenStrength.Value - pc.SharpenStrength) >= float.Epsilon)
            {
                this._kernelSharpen.SetValueArgument(2, pc.SharpenStrength);
                _lastSharpenStrength = pc.SharpenStrength;
            }

            // Lens coefficients go to slots 11 to 13 and the lens centre offsets to 14 and 15 of
            // both resampling kernels.
            if (this._recompiled || this._lastK1 == null || Math.Abs(_lastK1.Value - pc.LensCoefficient1) >= float.Epsilon)
            {
                _kernelInterpolationNearestNeighbor.SetValueArgument(11, pc.LensCoefficient1);
                _kernelInterpolationBilinear.SetValueArgument(11, pc.LensCoefficient1);
                _lastK1 = pc.LensCoefficient1;
            }

            if (this._recompiled || this._lastK2 == null || Math.Abs(_lastK2.Value - pc.LensCoefficient2) >= float.Epsilon)
            {
                _kernelInterpolationNearestNeighbor.SetValueArgument(12, pc.LensCoefficient2);
                _kernelInterpolationBilinear.SetValueArgument(12, pc.LensCoefficient2);
                _lastK2 = pc.LensCoefficient2;
            }

            if (this._recompiled || this._lastK3 == null || Math.Abs(_lastK3.Value - pc.LensCoefficient3) >= float.Epsilon)
            {
                _kernelInterpolationNearestNeighbor.SetValueArgument(13, pc.LensCoefficient3);
                _kernelInterpolationBilinear.SetValueArgument(13, pc.LensCoefficient3);
                _lastK3 = pc.LensCoefficient3;
            }

            if (this._recompiled || this._lastLensOffsetX == null || Math.Abs(_lastLensOffsetX.Value - pc.LensOffsetX) >= float.Epsilon)
            {
                _kernelInterpolationNearestNeighbor.SetValueArgument(14, pc.LensOffsetX);
                _kernelInterpolationBilinear.SetValueArgument(14, pc.LensOffsetX);
                _lastLensOffsetX = pc.LensOffsetX;
            }

            if (this._recompiled || this._lastLensOffsetY == null || Math.Abs(_lastLensOffsetY.Value - pc.LensOffsetY) >= float.Epsilon)
            {
                _kernelInterpolationNearestNeighbor.SetValueArgument(15, pc.LensOffsetY);
                _kernelInterpolationBilinear.SetValueArgument(15, pc.LensOffsetY);
                _lastLensOffsetY = pc.LensOffsetY;
            }
        }

        /// <summary>
        /// Prepares buffers and arguments for this config, uploads the frame, and enqueues the
        /// active stages in order. It returns the recorded events, or null when not profiling. The
        /// caller must still finish the queue before reading results.
        /// </summary>
        private unsafe List<ComputeEventBase> EnqueueProcessing(IntPtr ptrBuffer, uint bufferLength, byte[] b, PipelineConfig pc)
        {
            // At least one source is required; when both are given, the pointer wins.
            if (ptrBuffer == IntPtr.Zero && b == null)
            {
                throw new InvalidOperationException("ptrBuffer and b can't be null.");
            }

            var isFilterInitialized = false;
            // The length decides the input buffer size, so a change in it forces reallocation even
            // when the dimensions stay the same.
            var localBufferLength = ptrBuffer != IntPtr.Zero ? (int)bufferLength : b.Length;
            // Reallocation here always leads to a rewiring below, because the new buffer objects
            // must be rebound.
            if (this._recompiled || localBufferLength != _lastInputBufferLength || pc.InputWidth != _lastInputWidth || pc.InputHeight != _lastInputHeight || pc.OutputWidth != _lastOutputWidth || pc.OutputHeight != this._lastOutputHeight)
            {
                this.RecreateBuffers(pc.InputWidth, pc.InputHeight, localBufferLength, pc.OutputWidth, pc.OutputHeight);
                isFilterInitialized = true;
            }

            // Rewires on any stage change, after a recompile, or after the buffers were just
            // recreated.
            if (this._recompiled || this._lastWeaveFieldMode != pc.WeaveFieldMode || this._lastColorSpace != pc.ColorSpace || this._lastDeinterlaceMode != pc.DeinterlaceMode || isFilterInitialized)
            {
                this.ReconnectPipeline(pc, this._mbInput);
            }

            this.EnsureArgumentsSet(pc);

            // Cleared only after all three setup steps have read it; clearing it earlier would
            // skip part of the full rebind.
            this._recompiled = false;

            List<ComputeEventBase> events = this._profiling ? new List<ComputeEventBase>() : null;
            // Blocking write map of the whole input buffer.
            var a = _queue.Map(this._mbInput, true, ComputeMemoryMappingFlags.Write, 0, this._mbInput.Size, events);
            if (ptrBuffer != IntPtr.Zero)
            {
                // Copies the full buffer size from the caller's pointer, so that memory must hold
                // at least that many bytes.
                Buffer.MemoryCopy(ptrBuffer.ToPointer(), a.ToPointer(), this._mbInput.Size, this._mbInput.Size);
            }
            else
            {
                Marshal.Copy(b, 0, a, b.Length);
            }
            _queue.Unmap(this._mbInput, ref a, events);

            // Launches follow the same order in which ReconnectPipeline chained the buffers, and
            // the in-order queue runs them in sequence.
            switch (pc.ColorSpace)
            {
                case ColorSpace.I420: break;

                case ColorSpace.NV12:
                    // One work item per 8×8 input block; for example, 1920×1080 gives 240×135
                    // items.
                    this._queue.Execute(this._kernelColorConvertNV12ToI420, null, new[] { pc.InputWidth / 8L, pc.InputHeight / 8L }, null, events);
                    break;

                case ColorSpace.YUY2:
                case ColorSpace.UYVY:
                    this._queue.Execute(this._kernelColorConvertYUV422PackedToYUV420Planar, null, new[] { pc.InputWidth / 8L, pc.InputHeight / 8L }, null, events);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("ColorSpace", pc.ColorSpace, null);
            }

            // weaving/deinterlacing
            switch (pc.WeaveFieldMode)
            {
                case WeaveFieldMode.None: break;

                case WeaveFieldMode.WeaveTopFieldFirst:
                case WeaveFieldMode.WeaveBottomFieldFirst:
                    // One work item per 16 columns by 2 rows.
                    this._queue.Execute(this._kernelWeaveFieldsPlanarYuv420, null, new[] { pc.InputWidth / 16L, pc.InputHeight / 2L }, null, events);
                    break;
            }

            switch (pc.DeinterlaceMode)
            {
                case DeinterlaceMode.None: break;

                case DeinterlaceMode.Blend:
                    // One-dimensional launch with one work item per 16 columns; the kernel
                    // receives the height as an argument.
                    this._queue.Execute(this._kernelDeinterlaceBlendYuv420, null, new[] { pc.InputWidth / 16L }, null, events);
                    break;
            }

            // rotate/zoom/move around
            if (pc.InputWidth != pc.OutputWidth || pc.InputHeight != pc.OutputHeight || Math.Abs(pc.ZoomX - 1) > float.Epsilon || Math.Abs(pc.ZoomY - 1) > float.Epsilon || Math.Abs(pc.OffsetX - 0) > float.Epsilon || Math.Abs(pc.OffsetY - 0) > float.Epsilon || Math.Abs(pc.RotationInDegree) > float.Epsilon)
            {
                // Resampling runs unless size, zoom, offset and rotation all match the identity;
                // any other InterpolationMode value enqueues nothing in this branch.
                switch (pc.InterpolationMode)
                {
                    case InterpolationMode.NearestNeighbor:
                        this._queue.Execute(this._kernelInterpolationNearestNeighbor, null, new[] { pc.OutputWidth / 8L, pc.OutputHeight / 8L }, null, events);
                        break;

                    case InterpolationMode.Bilinear:
                        this._queue.Execute(this._kernelInterpolationBilinear, null, new[] { pc.OutputWidth / 8L, pc.OutputHeight / 8L }, null, events);
                        break;
                }
            }
            else
            {
                // Identity case: this kernel has only input, size and plane arguments and writes
                // the Y, U and V planes from the chained input.
                this._queue.Execute(this._kernelNoInterpolation, null, new[] { pc.OutputWidth / 8L, pc.OutputHeight / 8L }, null, events);
            }

            // Zero or negative strength skips the kernel and leaves the Y plane untouched.
            if (pc.SharpenStrength > 0)
            {
                this._queue.Execute(this._kernelSharpen, null, new[] { pc.OutputWidth / 8L, pc.OutputHeight / 8L }, null, events);
            }

            // convert I420 to bgra
            this._queue.Execute(this._kernelColorConvert, null, new[] { pc.OutputWidth * pc.OutputHeight / 16L }, null, events);


            // calculate differences per tile to the previous image
            if (this.CalculateImageDiff)
            {
                // Compares the new Y plane with the stored previous one; EnsureImageDiffCalculated
                // reads the result after the frame has finished.
                this._queue.Execute(this._kernelCalculateDifference, null, new[] { pc.OutputWidth / 8L, pc.OutputHeight / 8L }, null, events);
            }

            return events;
        }

        /// <summary>
        /// Diagnostic text listing every device on every platform, followed by its extensions.
        /// </summary>
        public string GetPlatformInfo()
        {
            var sb = new StringBuilder();
            foreach (var platform in ComputePlatform.Platforms)
            {
                foreach (var device in platform.Devices)
                {
                    sb.AppendLine("Device: " + device.Name);
                    sb.AppendLine("Extensions:");
                    foreach (var extension in device.Extensions)
                    {
                        // Each extension is followed by a comma, including the last one.
                        sb.Append(extension + ",");
                    }
                    sb.AppendLine();
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Releases device buffers before their host allocations, then kernels, program, queue and
        /// context, which is the reverse of the order in which they depend on each other.
        /// </summary>
        public void Dispose()
        {
            _mbInput?.Dispose();
            _mbColorConverted?.Dispose();
            _mbFieldsWeaved?.Dispose();
            _mbDeinterlaced?.Dispose();
            _mbOutputY?.Dispose();
            _mbOutputU?.Dispose();
            _mbOutputV?.Dispose();
            _mbOutput?.Dispose();
            _mbPreviousOutputY?.Dispose();
            _mbTileDiffs?.Dispose();
            _abInput?.Dispose();
            _abColorConverted?.Dispose();
            _abFieldsWeaved?.Dispose();
            _abDeinterlaced?.Dispose();
            _abOutputY?.Dispose();
            _abOutputU?.Dispose();
            _abOutputV?.Dispose();
            _abOutput?.Dispose();
            _abPreviousOutputY?.Dispose();
            _abTileDiffs?.Dispose();

            _kernelColorConvertYUV422PackedToYUV420Planar?.Dispose();
            _kernelColorConvertNV12ToI420?.Dispose();
            _kernelWeaveFieldsPlanarYuv420?.Dispose();
            _kernelDeinterlaceBlendYuv420?.Dispose();
            _kernelInterpolationNearestNeighbor?.Dispose();
            _kernelInterpolationBilinear?.Dispose();
            _kernelNoInterpolation?.Dispose();
            _kernelSharpen?.Dispose();
            _kernelColorConvert?.Dispose();
            _kernelCalculateDifference?.Dispose();

            // The queue and context go last, because everything above was created from them.
            _program?.Dispose();
            _queue?.Dispose();
            _context?.Dispose();
        }

        /// <summary>
        /// One kept tile in CustomImageDiffFactorCalculationMethod: its column X, row Y and
        /// normalized difference in 0..1.
        /// </summary>
        [DebuggerDisplay("{X} ; {Y} ; {DiffFactor}")]
        public struct Diff
        {
            public int X;
            public int Y;
            public float DiffFactor;

            /// <summary>
            /// Takes the row before the column, matching the row-major index split at its call
            /// site.
            /// </summary>
            public Diff(int y, int x, float diffFactor)
            {
                this.Y = y;
                this.X = x;
                DiffFactor = diffFactor;
            }
        }
    }
}
