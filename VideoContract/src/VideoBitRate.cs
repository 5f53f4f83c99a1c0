/*
 * Bit rate modes; no member is zero, so a default value matches none of them.
 */
namespace VideoContract
{
    public enum VideoBitRate
    {
        VARIABEL = 1,
        CONSTANT = 2
    }
}
