/*
 * Event data holding two 3D vectors, two 2D vectors, a double angle and two flags; Vector3D and
 * Vector are structs, so all vectors default to zero.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace EventAggregator.Events.Hardware
{
    public class AutoPilotInfoChanged
    {
        public Vector3D CurrentDirection { get; set; }
        public Vector3D DestinationDirection { get; set; }
        public Vector Direction2D { get; set; }
        public Vector CorrectionDirection2D { get; set; }
        public double WinkelInGrad { get; set; }
        public bool Enabled { get; set; }
        public bool AutoPilotGeradeAktiv { get; set; }
    }
}
