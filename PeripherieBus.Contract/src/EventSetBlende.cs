namespace PeripherieBus.Contract
{
    /// <summary>
    /// A camera's new light value; CCanBus sends it with GetLichtChanged.
    /// </summary>
    public delegate void EventSetBlende(short value);
}
