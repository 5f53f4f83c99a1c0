/*
 * Declares one parameterless MakroAusrichten call, which, unlike IMakroSchwenken, returns nothing.
 */
namespace PeripherieBus.Contract
{
    public interface IMakroAusrichten
    {
        void MakroAusrichten();
    }
}
