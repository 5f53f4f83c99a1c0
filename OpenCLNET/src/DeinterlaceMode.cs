namespace OpenCLNET
{
    public enum DeinterlaceMode
    {
        DontDeinterlace = 0,
        Blend,
        // names used by ClooExecutorChained and LiveVideoProvider
        None = DontDeinterlace,
        NONE = DontDeinterlace,
        DEINTERLACE_TO_TOP = Blend
    }
}
