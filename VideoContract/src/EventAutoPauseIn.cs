namespace VideoContract
{
    /// <summary>
    /// Zeit in Sekunden bis zur nächsten Autopause
    /// je nachdem wann Kamera zuletzt bewegt wurde
    /// </summary>
    public delegate void EventAutoPauseIn(int sec);
}
