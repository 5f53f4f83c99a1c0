/*
 * Adds a DcToggleScreen command and a settable CanToggleScreen flag to IPeripherieFremdhersteller.
 */
using Utilities.Command;

namespace PeripherieBus.Contract
{
    public interface IPeripherieRico: IPeripherieFremdhersteller
    { 
        DelegateCommand DcToggleScreen { get; }
        bool CanToggleScreen { get; set; }
    }
}
