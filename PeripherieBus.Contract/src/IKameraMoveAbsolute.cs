/*
 * Takes x and y as doubles, unlike IKameraMove, whose sbyte values stay within -128 to 127.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraMoveAbsolute
    {
        void SetMoveAbsolute(double x, double y);
    }
}
