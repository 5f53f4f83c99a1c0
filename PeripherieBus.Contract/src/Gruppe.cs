namespace PeripherieBus.Contract
{
    /// <summary>
    /// Device group number, parameter P0 of version message 1943 (VersionsInfo casts it
    /// unchanged). No code names a group, so no member is listed.
    /// </summary>
    public enum Gruppe
    {
    }
}
