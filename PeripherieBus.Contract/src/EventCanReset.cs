namespace PeripherieBus.Contract
{
    /// <summary>
    /// Raised by CCanBus for message ID 1.
    /// </summary>
    public delegate void EventCanReset();
}
