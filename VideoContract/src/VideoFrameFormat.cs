/*
 * Frame format codes; Unknown aliases UNBEKANNT at zero, and RGB32 shares the value 8 with
 * HD1080x1080_20FPS_H264_MKV, so equality checks cannot tell aliased names apart.
 */
namespace VideoContract
{
    public enum VideoFrameFormat
    {
        UNBEKANNT = 0,
        PAL_720x576_25 = 1,
        HD720Q20 = 2,
        HD1080Q20 = 3,
        HD1440Q20 = 5,
        Unknown = UNBEKANNT,
        SD720x576_25FPS_H264_MP2 = 6,
        SD720x720_20FPS_H264_MKV = 7,
        HD1080x1080_20FPS_H264_MKV = 8,
        QHD1440x1440_20FPS_H264_MKV = 9,
        FormatYUV420 = 10,
        FormatYUV420HD = 11,
        FormatYUV420SD = 12,
        FormatYUV420HD1440 = 13,
        RGB32 = HD1080x1080_20FPS_H264_MKV,
        RGB24 = 15
    }
}
