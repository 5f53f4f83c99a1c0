namespace PeripherieBus.Contract
{
    /// <summary>
    /// A camera's new focus in percent; CCanBus sends it with GetFocusChanged.
    /// </summary>
    public delegate void EventSetFocus(short proz);
}
