using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Arguments of IPeripherieUSB.DeviceArrived. Nothing implements IPeripherieUSB, so nothing
    /// reads a member.
    /// </summary>
    public class USBArrivedArgs : EventArgs
    {
    }
}
