/*
 * Extension names are numbered implicitly from zero, so mpg is the default.
 */
namespace VideoContract
{
    public enum VideoFormatExtension
    {
        mpg,
        h264,
        mp4
    }
}
