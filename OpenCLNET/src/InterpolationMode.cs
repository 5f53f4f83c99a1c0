/*
 * Sampling choices; the upper-case aliases share the same underlying values.
 */
namespace OpenCLNET
{
    public enum InterpolationMode
    {
        NearestNeighbor,
        Bilinear,
        // names used by LiveVideoProvider
        NEAREST_NEIGHBOR = NearestNeighbor,
        BILINEAR = Bilinear
    }
}
