/*
 * Mirrors IKameraFocus for Licht: a settable value, a read-only display value, a setter with a
 * show flag, and an event.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraLicht
    {
        double Licht { get; set; }
        double LichtAnzeige { get; }

        void SetLicht(double lichtValue, bool showLichtÄnderung);
        event EventSetBlende SetCamLicht;
    }
}
