/*
 * Event data holding a single float sharpen strength.
 */
namespace EventAggregator.Events.Hardware
{
    public class HDKameraBildSchärfeChanged
    {
        public float SharpenStrength { get; set; }
    }
}
