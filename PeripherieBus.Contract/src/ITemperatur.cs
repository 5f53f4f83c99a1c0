/*
 * Declares a read-only Temperatur with a sender-plus-args change event, unlike the settable
 * Temperatur of IKameraTemperatur.
 */
namespace PeripherieBus.Contract
{
    public delegate void EventTemperaturChange(object sender, TemperaturChangeEventArgs e);

    public interface ITemperatur
    {
        double Temperatur { get; }

        event EventTemperaturChange TemperaturChange;
    }

}
