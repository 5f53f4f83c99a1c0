namespace PeripherieBus.Contract
{
    /// <summary>
    /// Modi der CamFlex (analog). NORMAL, HALTEBETRIEB und HALTEBETRIEB_Z schaltet die Kamera selbst um,
    /// Inaktiv, EndlageHoch und PositionAnfahren sendet GetCamFlexModusMessage als 0x510.
    /// </summary>
    public enum CamFlexModus
    {
        NORMAL,
        HALTEBETRIEB,
        HALTEBETRIEB_Z,
        Inaktiv,
        EndlageHoch,
        PositionAnfahren
    }
}
