/*
 * Declares two parameterless commands, Set12Uhr and Reset. Without arguments, they can only act on
 * state held by the implementing instance.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraDrehPosOffset
    {
        void Set12Uhr();
        void Reset();
    }
}
