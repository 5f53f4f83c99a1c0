/*
 * Exposes one read-write bool, IsFernlicht, so code holding the interface can both read and change
 * it.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraFernlicht
    {
        bool IsFernlicht { get; set; }
    }
}
