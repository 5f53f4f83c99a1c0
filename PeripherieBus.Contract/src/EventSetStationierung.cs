namespace PeripherieBus.Contract
{
    /// <summary>
    /// A stationing in metres set from outside (StationierungItv, StationierungiPEK).
    /// </summary>
    public delegate void EventSetStationierung(decimal stationierung);
}
