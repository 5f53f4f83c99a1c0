/*
 * Declares message kinds and a read-only view of a laser pipe measurement: inner diameter in
 * millimetres, an image, roundness, and optional width and height.
 */
using System.Windows.Media.Imaging;

namespace CamEasy.ViewModels
{
    public enum MELDUNG_TYP { INFO, ERROR, FRAGE, EXCEPTION, WARNUNG }

    public interface IHDLasermessung
    {
        double? RohrInnenDurchmesserMmSelected { get; }

        BitmapSource BitmapSource { get; }

        double RohrInnenDurchmesserMm { get; }
        bool IsRund { get; }
        double? MessungBreite { get; }

        double? MessungHöhe { get; }
    }
}
