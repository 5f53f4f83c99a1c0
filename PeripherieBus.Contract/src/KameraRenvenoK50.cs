/*
 * Camera type that only passes the peripheral to KameraRenvenoLicht, adding nothing.
 */
namespace PeripherieBus.Contract
{
    /// <summary>
    /// Analoge Kamera...
    /// </summary>
    public class KameraRenvenoK50 : KameraRenvenoLicht
    {

        public KameraRenvenoK50(IPeripherie peripherie) : base(peripherie)
        {
        }
    }
}
