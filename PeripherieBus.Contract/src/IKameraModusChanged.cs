/*
 * Declares two events, one parameterless and one carrying a bool, plus a settable CanChangeModus
 * flag.
 */
using System;

namespace PeripherieBus.Contract
{
    public interface IKameraModusChanged
    {
        event Action KameraModusChanged;
        event Action<bool> KameraModusBlockedChanged;

        bool CanChangeModus { get; set; }
    }
}
