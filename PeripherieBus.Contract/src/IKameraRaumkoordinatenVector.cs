/*
 * Mixes two vector types. The stored directions are System.Windows.Media.Media3D.Vector3D, with
 * double components. The target direction is System.Numerics.Vector3, with float components.
 * SetZielRichtung returns its angles as double out values, while the current angles are float.
 */
using System.Numerics;
using System.Windows.Media.Media3D;

namespace PeripherieBus.Contract
{
    public interface IKameraRaumkoordinatenVector
    {
        int LichtAusrichten { get; set; }

        int LichtSchwenken { get; set; }

        int FocusAusrichten { get; set; }

        int FocusSchwenken { get; set; }

        Vector3D VectorAusrichten { get; set; }

        Vector3D VectorSchwenken { get; set; }

        Vector3 ZielRichtungKopf { get; }
        float IstDrehWinkelGrad { get; }
        float IstKippWinkelGrad { get; }

        void SetZielRichtung(Vector3 zielrichtung, out double drehWinkelGrad, out double kippWinkelGrad, bool nurMechanisch = false, bool reset = false);
    }
}
