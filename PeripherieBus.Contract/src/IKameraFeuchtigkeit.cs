/*
 * Feuchtigkeit is read-write, while IsFeuchtigkeitZuHoch has only a getter, so only the
 * implementer can determine the flag.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraFeuchtigkeit
    {
        double Feuchtigkeit { get; set; }
        bool IsFeuchtigkeitZuHoch { get; }
    }
}
