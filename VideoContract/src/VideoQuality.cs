namespace VideoContract
{
    /// <summary>
    /// Quality codes start at zero; High aliases QUALITY_HIGH at 2, so the two compare equal.
    /// </summary>
    public enum VideoQuality
    {
        QUALITY_NIEDRIG = 0,
        QUALITY_NORMAL = 1,
        QUALITY_HIGH = 2,
        QUALITY_AUFNAHME = 3,
        QUALITY_EXPORT = 4,
        High = QUALITY_HIGH,
        CCIR_xxx_Medium = 5,
        CCIR_xxx_High = 6
    }
}
