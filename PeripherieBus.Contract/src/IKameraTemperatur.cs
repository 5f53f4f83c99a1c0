/*
 * Declares a settable Temperatur with a getter-only IsTemperaturZuHoch flag, following the same
 * pattern as IKameraFeuchtigkeit.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraTemperatur
    {
        double Temperatur { get; set; }
        bool IsTemperaturZuHoch { get; }
    }
}
