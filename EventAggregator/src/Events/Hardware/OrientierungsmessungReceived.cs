/*
 * Event data holding a double value together with the four float components W, X, Y and Z of a
 * quaternion.
 */
using System.Windows.Media.Media3D;

namespace EventAggregator.Events.Hardware
{
    public class OrientierungsmessungReceived
    {
        public double Stationierung { get; set; }
        public float QuaternionW { get; set; }
        public float QuaternionX { get; set; }
        public float QuaternionY { get; set; }
        public float QuaternionZ { get; set; }
    }
}
