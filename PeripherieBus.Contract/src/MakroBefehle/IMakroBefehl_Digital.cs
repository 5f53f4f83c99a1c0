namespace PeripherieBus.Contract.ASCII_Commands
{
    /// <summary>
    /// Makrobefehl, der an ein Gerät mit eigener Adresse im Kameranetz geht.
    /// </summary>
    public interface IMakroBefehl_Digital
    {
        IP_Devices IPAdresse { get; set; }
    }
}
