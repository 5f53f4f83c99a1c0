/*
 * Event data holding an on/off flag and a double angle.
 */
namespace EventAggregator.Events.Hardware
{
    public class HDKameraBildShiftNachObenChanged
    {
        public bool Aktiv { get; set; }
        public double Grad { get; set; }
    }
}
