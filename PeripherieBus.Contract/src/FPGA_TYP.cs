namespace PeripherieBus.Contract
{
    /// <summary>
    /// FPGA einer Platine, aus der Länge der Antwort 1929 (104, 105, 107) bestimmt.
    /// </summary>
    public enum FPGA_TYP
    {
        NONE,
        CYCLONE_A4,
        CYCLONE_A5,
        CYCLONE_A7
    }
}
