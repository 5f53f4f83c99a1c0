/*
 * Camera type that only passes the peripheral to KameraRenveno, adding nothing.
 */
namespace PeripherieBus.Contract
{
    /// <summary>
    /// Analoge Kamera...
    /// </summary>
    public class KameraRenvenoK28 : KameraRenveno
    {

        public KameraRenvenoK28(IPeripherie peripherie) : base(peripherie)
        {
        }
    }
}
