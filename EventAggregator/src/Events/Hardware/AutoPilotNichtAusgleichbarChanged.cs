/*
 * Event data holding two double values.
 */
namespace EventAggregator.Events.Hardware
{
    public class AutoPilotNichtAusgleichbarChanged
    {
        public double GradX { get; set; }
        public double GradY { get; set; }
    }
}
