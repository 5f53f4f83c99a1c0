/*
 * Defines the contract for an executor that rotates a YUV420 frame according to a PipelineConfig
 * and can also compute an image difference factor through replaceable delegates. The three
 * RotateYuv420 overloads differ only in memory handling: a managed array in and out, a native
 * pointer in with an array out, or a native pointer in with output memory obtained from the
 * caller's allocateMemory callback and its size returned through outputSize.
 */
using System;

namespace OpenCLNET
{
    public interface IClooExecutor : IDisposable
    {
        bool CalculateImageDiff { get; set; }
        double ImageDiffFactor { get; }
        ImageDiffFactorCalculationMethod ImageDiffFactorCalculationMethod { get; set; }
        ImageDiffFactorCalculationMethod DefaultImageDiffFactorCalculationMethod { get; }
        ShouldRecordCalculationMethod ShouldRecordCalculationMethod { get; set; }
        ShouldRecordCalculationMethod DefaultShouldRecordCalculationMethod { get; }
        byte[] RotateYuv420(byte[] buffer, PipelineConfig pipelineConfig);
        byte[] RotateYuv420(IntPtr ptrBuffer, uint bufferLength, PipelineConfig pipelineConfig);
        IntPtr RotateYuv420(IntPtr ptrBuffer, uint bufferLength, PipelineConfig pipelineConfig, out int outputSize,
            Func<int, IntPtr> allocateMemory);

        string GetPlatformInfo();
    }
}
