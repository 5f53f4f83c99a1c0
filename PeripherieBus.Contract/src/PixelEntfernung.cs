/*
 * A plain pair of a pixel value and a distance, both settable after construction.
 */
namespace PeripherieBus.Contract
{
    public class PixelEntfernung
    {
        public PixelEntfernung(double pixel, double entfernung)
        {
            Pixel = pixel;
            Entfernung = entfernung;
        }

        public double Pixel { get; set; }

        public double Entfernung { get; set; }
    }
}
