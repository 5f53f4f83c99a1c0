using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Arguments of ITemperatur.TemperaturChange. No implementation raises the event, so nothing
    /// reads a member.
    /// </summary>
    public class TemperaturChangeEventArgs : EventArgs
    {
    }
}
