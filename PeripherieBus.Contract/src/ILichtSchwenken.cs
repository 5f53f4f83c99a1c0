/*
 * Declares a single int LichtSchwenken, the Schwenken counterpart of ILichtAusrichten.
 */
namespace PeripherieBus.Contract
{
    public interface ILichtSchwenken
    {
        int LichtSchwenken { get; set; }
    }
}
