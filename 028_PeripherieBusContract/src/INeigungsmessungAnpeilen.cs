namespace PeripherieBus.Contract
{
    public delegate void EventVermessenNeigungChange(object sender, VermessenNeigungChangeEventArgs e);

    public interface INeigungsmessungAnpeilen
    {
        double Neigung { get; set; }
        event EventVermessenNeigungChange VermessenNeigungChange;
    }
}
