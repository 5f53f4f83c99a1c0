/*
 * SetOrtung takes its frequency as a short, the same type as IFahrwagenOrtung.OrtungFrequenz,
 * alongside a settable HasOrtung flag.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraOrtung
    {
        bool HasOrtung { get; set; }
        void SetOrtung(short frequenz);
    }
}
