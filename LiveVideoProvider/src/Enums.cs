namespace LiveVideoProvider
{
    /// <summary>
    /// Output size and frame rate (see LiveVideoProvider.OutputFormat). LiveVideoProviderManager names
    /// the same formats by camera: PAL is 720x576 at 25 fps, HD_Kamera_16_9 720x720, HD_Kamera_4_3
    /// 1080x1080 and Hd1440 1440x1440 at 20 fps (the frame heights it checks). RGB is set by the
    /// CamEasy and CompactPlus managers; the provider has no size of its own for it and keeps the
    /// current one.
    /// </summary>
    public enum OutputFormat
    {
        _720x576x25,
        _720x720x20,
        _1080x1080x20,
        _1440x1440x20,
        RGB,

        PAL = _720x576x25,
        HD_Kamera_16_9 = _720x720x20,
        HD_Kamera_4_3 = _1080x1080x20,
        Hd1440 = _1440x1440x20
    }

    /// <summary>
    /// Kind of the selected source, announced through LiveVideoProvider.InputChanged. The manager's
    /// names: PAL is the analog PAL grabber (PAL_ALT), VideoInput the digital camera whose output size
    /// varies (UDP); SVideo has no source in the provider.
    /// </summary>
    public enum SourceType
    {
        UNBEKANNT = 0,
        UDP,
        PAL_ALT,
        SURFACE,
        SVideo,

        PAL = PAL_ALT,
        VideoInput = UDP
    }

    public enum SourceSelectionStrategy
    {
        AUTO = 0,
        MANUAL,
        SURFACE_CAMERA
    }

    /// <summary>
    /// Pixel layout of a received frame; mapped onto OpenCLNET.ColorSpace by LiveVideoProvider.
    /// </summary>
    public enum ColorSpace
    {
        I420,
        YUY2,
        UYVY,
        NV12
    }
}
