namespace VideoContract
{
    public enum OsdSichtbarkeit
    {
        NICHT_SICHTBAR = 0,
        SOFORT_INS_VIDEO_EINSCHREIBEN = 2,
        NACHTRÄGLICH_INS_VIDEO_EINSCHREIBEN = 3,
        PROJEKTEINSTELLUNG_ÜBERNEHMEN
    }
}
