/*
 * Only InnendruckMBarAkt is settable. The display value, the maximum and the percentage of the
 * maximum have only getters.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraInnendruck
    {
        double InnendruckMBarAkt { get; set; }
        double InnendruckMBarAktFakeFürAnzeige { get; }
        double InnendruckMBarMax { get; }
        double InnendruckProzentMax { get; }
    }
}
