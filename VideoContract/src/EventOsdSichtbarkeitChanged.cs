namespace VideoContract
{
    /// <summary>
    /// Wenn die Sichtbarkeit vom OSD verändert wurde für das OSD-Item
    /// </summary>
    public delegate void EventOsdSichtbarkeitChanged(OsdSichtbarkeit osdSichtbarkeit);
}
