/*
 * Event data holding a single float rotation value.
 */
using System.Windows.Media.Media3D;

namespace EventAggregator.Events.Hardware
{
    public class BildRotationChanged
    {
        public float BildRotationInGrad { get; set; }
    }
}
