namespace OpenCLNET
{
    public enum InterpolationMode
    {
        NearestNeighbor,
        Bilinear
    }
}
