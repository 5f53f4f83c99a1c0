/*
 * Stores Makro values once for Ausrichten and once for Schwenken: direction as Vector3D, Licht,
 * Focus and analog and digital zoom as int, plus two double zoom speeds. Its int Licht and Focus
 * members clash with the double members of IKameraDrehSchwenkMakro.
 */
using System.Windows.Media.Media3D;

namespace PeripherieBus.Contract
{
    public interface IKameraVektorMakro
    {
        Vector3D RichtungAusrichten { get; set; }
        Vector3D RichtungSchwenken { get; set; }

        int LichtAusrichten { get; set; }
        int LichtSchwenken { get; set; }

        int FocusAusrichten { get; set; }
        int FocusSchwenken { get; set; }

        int ZoomAnalogAusrichten { get; set; }
        int ZoomAnalogSchwenken { get; set; }

        int ZoomDigitalAusrichten { get; set; }
        int ZoomDigitalSchwenken { get; set; }

        double GeschwindigkeitMaxZoom { get; set; }
        double GeschwindigkeitMinZoom { get; set; }
    }
}
