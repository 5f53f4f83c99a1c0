/*
 * Event data holding a single float angle value.
 */
using System.Windows.Media.Media3D;

namespace EventAggregator.Events.Hardware
{
    public class HDKameraBildRotationCANChanged
    {
        public float RotationWinkelGrad { get; set; }
    }
}
