namespace PeripherieBus.Contract
{
    /// <summary>
    /// HD-Kamera, die eine Verlaufsmessung (Vermessen) im Video erlaubt.
    /// </summary>
    public interface IKameraVerlaufsmessung
    {
        bool IsVermessenModusAktiv { get; set; }

        double FieldOfView { get; }

        bool IsChangeStationierungBlickwinkel { get; }
    }
}
