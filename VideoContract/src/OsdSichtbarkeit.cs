namespace VideoContract
{
    public enum OsdSichtbarkeit
    {
        NICHT_SICHTBAR = 0,
        SOFORT_INS_VIDEO_EINSCHREIBEN = 2,
        NACHTRÄGLICH_INS_VIDEO_EINSCHREIBEN = 3,
        PROJEKTEINSTELLUNG_ÜBERNEHMEN,
        // Names the callers use: items written into the video right away are drawn on the live
        // (recorded) frame; items written in afterwards are drawn when the video is transformed
        // or played with preview.
        NurBeiAufnahme = SOFORT_INS_VIDEO_EINSCHREIBEN,
        Live = SOFORT_INS_VIDEO_EINSCHREIBEN,
        ImmerSichtbar = NACHTRÄGLICH_INS_VIDEO_EINSCHREIBEN,
        LiveUntertage = NACHTRÄGLICH_INS_VIDEO_EINSCHREIBEN
    }
}
