namespace OpenCLNET
{
    public enum DeinterlaceMode
    {
        DontDeinterlace = 0,
        Blend
    }
}
