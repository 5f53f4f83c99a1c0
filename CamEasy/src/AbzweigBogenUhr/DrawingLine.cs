/*
 * Plain line-segment data with start (X1, Y1), end (X2, Y2) and stroke width; it raises no change
 * notifications.
 */
namespace CamEasy.AbzweigBogenUhr
{
    public class DrawingLine
    {
        public double X1 { get; set; }
        public double X2 { get; set; }
        public double Y1 { get; set; }
        public double Y2 { get; set; }
        public double StrokeThickness { get; set; }
    }
}
