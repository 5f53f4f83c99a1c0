/*
 * Camera type that only passes the peripheral to KameraRenveno, adding nothing.
 */
namespace PeripherieBus.Contract
{
    /// <summary>
    /// Analoge Kamera...
    /// </summary>
    public class KameraRenvenoK35 : KameraRenveno
    {

        public KameraRenvenoK35(IPeripherie peripherie) : base(peripherie)
        {
        }
    }
}
