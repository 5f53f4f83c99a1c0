/*
 * GOP length members have the values in their names, and none is zero.
 */
namespace VideoContract
{
    public enum VideoGOP
    {
        GOP_LENGTH_1 = 1,
        GOP_LENGTH_2 = 2,
        GOP_LENGTH_3 = 3,
        GOP_LENGTH_5 = 5,
        GOP_LENGTH_10 = 10,
        GOP_LENGTH_15 = 15
    }
}
