namespace PeripherieBus.Contract
{
    public delegate void EventFahrwagenNeigungChange(object sender, FahrwagenNeigungChangeEventArgs e);

    public interface IFahrwagenNeigung
    {
        decimal Neigung { get; }

        event EventFahrwagenNeigungChange FahrwagenNeigungChange;
    }
}
