/*
 * SetZoom takes a single double, named relativ.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraZoom
    {
        void SetZoom(double relativ);
    }
}
