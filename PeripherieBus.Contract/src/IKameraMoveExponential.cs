/*
 * Provides double-valued moves: one combined call that also takes a change amount per axis, and
 * one call per axis.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraMoveExponential
    {
        void SetMoveExpo(double x, double y, double changeX, double changeY);
        void SetMoveXExpo(double x);
        void SetMoveYExpo(double y);
    }
}
