/*
 * Aspect ratio codes; the MPEG-1 entry is zero, which is the enum default.
 */
namespace VideoContract
{
    public enum VideoAspectRatio
    {
        ASPECT_MPEG2_16_X9 = 169,
        ASPECT_MPEG2_4_X3 = 43,
        ASPECT_MPEG1_AUTO = 0,
    }
}
