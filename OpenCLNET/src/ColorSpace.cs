/*
 * Names the four pixel formats a PipelineConfig can carry.
 */
namespace OpenCLNET
{
    public enum ColorSpace
    {
        I420,
        YUY2,
        UYVY,
        NV12
    }
}
