/*
 * Adds Dreh and Schwenk angles, a read-only maximum and two int? Uhrzeit positions to movement and
 * Ausrichten. Readers of the Uhrzeit positions must handle null.
 */
using System.Windows.Media.Media3D;

namespace PeripherieBus.Contract
{
    public interface IKameraSchwenkPos : IKameraMove, IKameraAusrichten
    {
        double DrehWinkel { get; set; }
        double SchwenkWinkel { get; set; }
        double MaxSchwenkWinkel { get; }
        int? UhrzeitKameraBlickRichtung { get; }
        int? UhrzeitKameraBlickRichtungOhneOffset { get; }

    }
}
