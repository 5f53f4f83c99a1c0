/*
 * Member values match the numbers in their names, and none is zero.
 */
namespace VideoContract
{
    public enum VideoFramerate
    {
        FRAMERATE_30 = 30,
        FRAMERATE_25 = 25,
        FRAMERATE_20 = 20
    }
}
