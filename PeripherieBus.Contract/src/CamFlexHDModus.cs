namespace PeripherieBus.Contract
{
    /// <summary>
    /// Modi der HD-Kameras mit Bildshift (CamFlex HD, K50 HD, K35 HD).
    /// </summary>
    public enum CamFlexHDModus
    {
        NORMAL,
        HALTEBETRIEB,
        SCHWENKBETRIEB
    }
}
