/*
 * MakroSchwenken returns an IMakroBefehl, the type that IMakro.AddMakro accepts.
 */
using PeripherieBus.Contract.MakroBefehle;

namespace PeripherieBus.Contract
{
    public interface IMakroSchwenken
    {
        IMakroBefehl MakroSchwenken();
    }
}
