/*
 * A WPF shape that draws an open line through the points in Points, filling the path geometry,
 * figure and polyline segment that ArrowLineBase keeps.
 */
using System.Windows;
using System.Windows.Media;

namespace CamEasy.ViewModels.EditFotoVM
{
    public class ArrowPolyline : ArrowLineBase
    {
        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        /// <summary>
        /// Defaults to null, and assigning a new collection triggers a new layout measure.
        /// </summary>
        public static readonly DependencyProperty PointsProperty =
                DependencyProperty.Register("Points",
                typeof(PointCollection), typeof(ArrowPolyline),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public ArrowPolyline()
            : base()
        {
            // Starts with an empty collection so DefiningGeometry can read Count without a null
            // check.
            this.Points = new PointCollection();
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // The shared geometry is rebuilt on every read: with no points it stays empty,
                // otherwise the first point starts the figure and every further point becomes a
                // vertex of one polyline segment, so three points give two joined lines.
                this.pathgeo.Figures.Clear();
                if (this.Points.Count > 0)
                {
                    this.pathfigLine.StartPoint = this.Points[0];

                    this.polysegLine.Points.Clear();
                    for (int i = 1; i < this.Points.Count; i++)
                    {
                        this.polysegLine.Points.Add(this.Points[i]);
                    }

                    this.pathgeo.Figures.Add(this.pathfigLine);
                }
                return base.DefiningGeometry;
            }
        }
    }
}
