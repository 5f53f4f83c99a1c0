/*
 * Event data holding an exposure time in microseconds; because it is a ushort, it is limited to 0
 * through 65535.
 */
namespace EventAggregator.Events.Hardware
{
    public class UdpVideoBildBelichtungszeitReceived 
    {
        public ushort BelichtungszeitInMikrosekunden { get; set; }
    }
}
