/*
 * Holds the ExterneTexteinblendung settings: five bool switches, a diameter text and an int
 * Anzeigedauer whose unit the contract does not fix. Every member has both get and set.
 */
namespace PeripherieBus.Contract
{
    public interface IExterneTexteinblendung
    {
        bool ExterneTexteinblendungShowDatum { get; set; }
        bool ExterneTexteinblendungShowUhrzeit { get; set; }
        bool ExterneTexteinblendungShowStationierung { get; set; }
        bool ExterneTexteinblendungTextUnten { get; set; }
        bool ExterneTexteinblendungShowDiameter { get; set; }
        string ExterneTexteinblendungDiameterText { get; set; }
        int ExterneTexteinblendungDiameterAnzeigedauer { get; set; }
    }
}
