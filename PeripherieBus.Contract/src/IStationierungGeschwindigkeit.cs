/*
 * Declares a single read-only speed in centimetres per second, as a double.
 */
namespace PeripherieBus.Contract
{
    public interface IStationierungGeschwindigkeit
    {
        double CentimeterProSekunde { get; }
    }
}
