/*
 * Event data holding a single integer focus value.
 */
namespace EventAggregator.Events.Hardware
{
    public class HDKameraAutoFokusChanged
    {
        public int NewFokus { get; set; }
    }
}
