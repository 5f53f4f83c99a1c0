namespace PeripherieBus.Contract
{
    /// <summary>
    /// Eingebaute Kamera des MS Surface (SendKameraChanged(1)); sie hängt nicht am Bus.
    /// </summary>
    public class KameraRenvenoSurface : KameraRenveno
    {
        public KameraRenvenoSurface(IPeripherie peripherie) : base(peripherie)
        {
        }
    }
}
