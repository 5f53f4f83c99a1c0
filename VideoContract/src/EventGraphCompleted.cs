namespace VideoContract
{
    /// <summary>
    /// Wird gemeldet wenn der Wiedergabevorgang beendet ist.
    /// </summary>
    public delegate void EventGraphCompleted();
}
