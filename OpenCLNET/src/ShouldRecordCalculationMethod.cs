/*
 * Maps an image difference factor to a yes-or-no recording decision.
 */
namespace OpenCLNET
{
    public delegate bool ShouldRecordCalculationMethod(float imageDiffFactor);
}
