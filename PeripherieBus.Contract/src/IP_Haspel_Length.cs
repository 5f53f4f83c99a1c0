/*
 * Each value is the number itself, from XL = 100 down to XS = 30. For example,
 * (int)IP_Haspel_Length.M gives 50. The value 0 is not named.
 */
namespace PeripherieBus.Contract
{
    public enum IP_Haspel_Length
    {
        XL = 100,
        L = 60,
        M = 50,
        S = 40,
        XS = 30
    }
}
