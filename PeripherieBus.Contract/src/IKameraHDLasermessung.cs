/*
 * Declares laser mode start and stop, a diameter calculation from a pixel distance with two bool
 * variants, a millimetre-to-pixel lookup, and writing of two correction pairs.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraHDLasermessung
    {
        void StartLaserMode();
        void StopLaserMode();
        double CalculateRohrdurchmesser(double abstandPixel, bool mitZentrierWagen, bool mitNeuemZentrierWagen);
        double GetVorgabePixelFromMm(double mm);
        /// <summary>
        /// Takes doubles, while ICanMessageProviderHD.SetK61HD_Laserkorrekturpunkte takes short
        /// millimetres and float pixels. Passing these values on therefore needs narrowing casts.
        /// </summary>
        void WriteLasermessungKorrekturenToCamera(double mm1, double mm2, double pixel1, double pixel2);
    }
}
