/*
 * Event data holding two 3D direction vectors.
 */
using System.Windows.Media.Media3D;

namespace EventAggregator.Events.Hardware
{
    public class HDKamera3DLookDirectionChanged
    {
        public Vector3D LookDirection { get; set; }
        public Vector3D LookDirectionActual { get; set; }
    }
}
