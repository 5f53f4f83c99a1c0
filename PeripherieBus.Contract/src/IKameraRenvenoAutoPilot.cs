/*
 * Declares three settable AutoPilot flags and two bool events. UpdateAutoPilotEnabled takes no
 * arguments, so it can only work from state already on the instance.
 */
using System;

namespace PeripherieBus.Contract
{
    public interface IKameraRenvenoAutoPilot
    {
        bool ForceAutoPilotDisabled { get; set; }
        bool AutoPilotAktiv { get; set; }
        bool AutoPilotExplicitlySet { get; set; }

        event Action<bool> AutoPilotChanged;
        event Action<bool> IsAutoPilotEnabledChanged;

        void UpdateAutoPilotEnabled();
    }
}
