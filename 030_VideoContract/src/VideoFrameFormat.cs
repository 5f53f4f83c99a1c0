namespace VideoContract
{
    public enum VideoFrameFormat
    {
        UNBEKANNT = 0,
        PAL_720x576_25 = 1,
        HD720Q20 = 2,
        HD1080Q20 = 3,
        HD1440Q20 = 5
    }
}
