/*
 * Holds a read-write OrtungFrequenz as a short, so it cannot store values above 32767.
 */
namespace PeripherieBus.Contract
{
    public interface IFahrwagenOrtung
    {
        short OrtungFrequenz { get; set; }
    }
}
