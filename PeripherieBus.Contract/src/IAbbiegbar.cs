namespace PeripherieBus.Contract
{
    /// <summary>
    /// Kennzeichnet eine Kamera mit Knickgelenk (CamFlex, CamFlex HD); Knick- und Blickwinkel
    /// stehen in den Vermessungsschnittstellen der Kameras.
    /// </summary>
    public interface IAbbiegbar
    {
    }
}
