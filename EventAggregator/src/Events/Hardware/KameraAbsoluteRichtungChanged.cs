/*
 * Event data holding five Vector3D directions. Vector3D is a struct, so each direction defaults to
 * (0, 0, 0) until it is set.
 */
using System.Windows.Media.Media3D;
    
namespace EventAggregator.Events.Hardware
{
    public class KameraAbsoluteRichtungChanged
    {
        public Vector3D PhysikalischeRichtung { get; set; }
        public Vector3D PhysikalischeXRichtung { get; set; }
        public Vector3D PhysikalischeYRichtung { get; set; }
        public Vector3D PhysikalischeRichtungMitBildShift { get; set; }
        public Vector3D PhysikalischeRichtungMitBildShiftActual { get; set; }
    }
}
