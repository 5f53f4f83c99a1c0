/*
 * Pfeil von (X1, Y1) nach (X2, Y2) für die Bildbearbeitung (EditFotoView zeichnet damit die
 * ArrowItemVM-Einträge): füllt die Linie der ArrowLineBase mit den zwei Punkten, die Spitze hängt
 * ArrowLineBase an.
 */
using System.Windows;
using System.Windows.Media;

namespace CamEasy.ViewModels.EditFotoVM
{
    public class ArrowLine : ArrowLineBase
    {
        /// <summary>
        /// AffectsMeasure on all four coordinates means any change re-measures the shape, which
        /// reads DefiningGeometry again and rebuilds the arrow.
        /// </summary>
        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1", typeof(double), typeof(ArrowLine),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(double), typeof(ArrowLine),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty X2Property =
            DependencyProperty.Register("X2", typeof(double), typeof(ArrowLine),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty Y2Property =
            DependencyProperty.Register("Y2", typeof(double), typeof(ArrowLine),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // pathgeo is reused between calls, so its figures are cleared first; otherwise
                // each evaluation would add the line and the tips once more.
                pathgeo.Figures.Clear();
                pathfigLine.StartPoint = new Point(X1, Y1);
                polysegLine.Points.Clear();
                // Only one segment point is added, so the base class draws the end tip along (X1,
                // Y1) to (X2, Y2). For example, 0, 0, 100, 0 with the default ArrowEnds.End gives
                // the segment (0,0) to (100,0) with the tip at (100,0).
                polysegLine.Points.Add(new Point(X2, Y2));
                pathgeo.Figures.Add(pathfigLine);

                // The base appends the tip figures for the chosen ArrowEnds to the same pathgeo
                // and returns it.
                return base.DefiningGeometry;
            }
        }
    }
}
