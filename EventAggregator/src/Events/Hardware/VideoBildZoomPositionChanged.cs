/*
 * Event data holding a float zoom value and X and Y offsets.
 */
namespace EventAggregator.Events.Hardware
{
    public class VideoBildZoomPositionChanged
    {
        public float Zoom { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
    }
}
