namespace VideoContract
{
    /// <summary>
    /// Event ist für mehrere Itemsourcen (die sich gegenseitig ausschließen).
    /// Einmal für die 4 Image-Laserpunkte
    /// </summary>
    public delegate void EventLaserpunktBerechnet(float value);
}
