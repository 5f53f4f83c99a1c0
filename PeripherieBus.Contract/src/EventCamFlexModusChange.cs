namespace PeripherieBus.Contract
{
    /// <summary>
    /// CamFlex mode change; CCanBus sends it with GetCamFlexModusMessage(modus, par1).
    /// </summary>
    public delegate void EventCamFlexModusChange(CamFlexModus modus, double par1);
}
