/*
 * Declares a single settable short, so ZoomFaktorExact ranges from -32768 to 32767.
 */
namespace PeripherieBus.Contract
{
    public interface IZoomExact
    {
        short ZoomFaktorExact { get; set; }
    }
}
