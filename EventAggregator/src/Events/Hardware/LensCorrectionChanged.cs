/*
 * Event data for a lens correction: an active flag, three coefficients and an X/Y offset. The X
 * and Y zoom factors default to 1, and the other numbers default to 0.
 */
using System.Windows.Media.Media3D;

namespace EventAggregator.Events.Hardware
{
    public class LensCorrectionChanged
    {
        public bool IsActive { get; set; }
        public double LensCoefficient1 { get; set; }
        public double LensCoefficient2 { get; set; }
        public double LensCoefficient3 { get; set; }
        public double LensOffsetX { get; set; }
        public double LensOffsetY { get; set; }
        public double ZoomFactorX { get; set; } = 1;
        public double ZoomFactorY { get; set; } = 1;
    }
}
