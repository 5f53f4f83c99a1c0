/*
 * Container format codes with UNBEKANNT at zero as the default; MPEG4 aliases MP4_H264CUSTOM, so
 * both have the value 13 and compare equal.
 */
namespace VideoContract
{
    public enum VideoContainerFormat
    {
        UNBEKANNT = 0,
        MPEG1 = 2,
        MPEG2 = 3,
        MP4H263 = 4,
        MP2H264 = 5,
        MP4H264 = 6,
        MP2TSH264 = 7,
        AVCMPEG2 = 8,
        DVVR_MPEG2 = 9,
        ISO_MPEG2 = 10,
        MKV_H264 = 11,
        MKV_H264CUSTOM = 12,
        MP4_H264CUSTOM = 13,
        MPEG4 = MP4_H264CUSTOM,
    }
}
