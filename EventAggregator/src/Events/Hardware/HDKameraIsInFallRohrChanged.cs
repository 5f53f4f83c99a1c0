/*
 * Event data with a nullable flag and a nullable short, so either can be absent, plus one
 * non-nullable flag.
 */
using System.Windows.Media.Media3D;

namespace EventAggregator.Events.Hardware
{
    public class HDKameraIsInFallRohrChanged
    {
        public bool? IsInFallRohr { get; set; }
        public short? DrehWinkel { get; set; }
        public bool IsInFallrohrFromJpegHeader { get; set; }
    }
}
