using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Arguments of IPeripherieUSB.DeviceRemoved. Nothing implements IPeripherieUSB, so nothing
    /// reads a member.
    /// </summary>
    public class USBRemovedArgs : EventArgs
    {
    }
}
