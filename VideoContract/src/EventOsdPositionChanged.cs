namespace VideoContract
{
    /// <summary>
    /// Wenn sich die Position von einem OSD-Item verändert hat.
    /// Liefert die relative X/Y Position der OsdItems.
    /// </summary>
    public delegate void EventOsdPositionChanged(double positionX, double positionY);
}
