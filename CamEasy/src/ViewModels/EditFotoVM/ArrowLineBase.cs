/*
 * Basis der Pfeil-Formen der Bildbearbeitung: hält die Geometrie der Linie (pathgeo mit der Figur
 * pathfigLine und deren Segment polysegLine, von der abgeleiteten Form gefüllt) und hängt an den
 * in ArrowEnds gewählten Enden eine Pfeilspitze an: zwei Schenkel der Länge ArrowLength, um
 * ArrowAngle gespreizt, bei IsArrowClosed geschlossen.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CamEasy.ViewModels.EditFotoVM
{
    public abstract class ArrowLineBase : Shape
    {
        /// <summary>
        /// Shared with derived shapes: they set pathfigLine's start point and polysegLine's points
        /// and add pathfigLine to pathgeo, then call the base DefiningGeometry, which appends the
        /// tips to that same pathgeo.
        /// </summary>
        protected PathGeometry pathgeo;
        protected PathFigure pathfigLine;
        protected PolyLineSegment polysegLine;

        /// <summary>
        /// One reusable figure per end, rebuilt in place by SetzeSpitze on every geometry request.
        /// </summary>
        private readonly PathFigure _pathfigSpitzeAnfang;
        private readonly PathFigure _pathfigSpitzeEnde;

        public static readonly DependencyProperty ArrowAngleProperty =
            DependencyProperty.Register("ArrowAngle", typeof(double), typeof(ArrowLineBase),
                new FrameworkPropertyMetadata(45.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ArrowLengthProperty =
            DependencyProperty.Register("ArrowLength", typeof(double), typeof(ArrowLineBase),
                new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Tested bit by bit in DefiningGeometry, so start and end tips are decided independently;
        /// End is the default.
        /// </summary>
        public static readonly DependencyProperty ArrowEndsProperty =
            DependencyProperty.Register("ArrowEnds", typeof(ArrowEnds), typeof(ArrowLineBase),
                new FrameworkPropertyMetadata(ArrowEnds.End, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty IsArrowClosedProperty =
            DependencyProperty.Register("IsArrowClosed", typeof(bool), typeof(ArrowLineBase),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double ArrowAngle
        {
            get { return (double)GetValue(ArrowAngleProperty); }
            set { SetValue(ArrowAngleProperty, value); }
        }

        public double ArrowLength
        {
            get { return (double)GetValue(ArrowLengthProperty); }
            set { SetValue(ArrowLengthProperty, value); }
        }

        public ArrowEnds ArrowEnds
        {
            get { return (ArrowEnds)GetValue(ArrowEndsProperty); }
            set { SetValue(ArrowEndsProperty, value); }
        }

        public bool IsArrowClosed
        {
            get { return (bool)GetValue(IsArrowClosedProperty); }
            set { SetValue(IsArrowClosedProperty, value); }
        }

        protected ArrowLineBase()
        {
            pathgeo = new PathGeometry();

            pathfigLine = new PathFigure();
            polysegLine = new PolyLineSegment();
            // The line figure has polysegLine as its only segment; DefiningGeometry reads its
            // points to find the line ends.
            pathfigLine.Segments.Add(polysegLine);

            _pathfigSpitzeAnfang = NeueSpitze();
            _pathfigSpitzeEnde = NeueSpitze();
        }

        private static PathFigure NeueSpitze()
        {
            var figur = new PathFigure();
            // Each tip figure carries exactly one PolyLineSegment, which SetzeSpitze relies on
            // when it casts Segments[0].
            figur.Segments.Add(new PolyLineSegment());
            return figur;
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                int anzahl = polysegLine.Points.Count;

                // With no segment points there is no line direction, so no tip is drawn.
                if (anzahl > 0)
                {
                    if ((ArrowEnds & ArrowEnds.Start) == ArrowEnds.Start)
                    {
                        // Start tip: the line is taken as running from the first segment point
                        // toward StartPoint, so the tip sits at StartPoint and points away from
                        // the line.
                        pathgeo.Figures.Add(SetzeSpitze(_pathfigSpitzeAnfang, polysegLine.Points[0], pathfigLine.StartPoint));
                    }

                    if ((ArrowEnds & ArrowEnds.End) == ArrowEnds.End)
                    {
                        // The end tip's direction comes from the point before the last; with a
                        // single point that is StartPoint. For example, StartPoint (0,0) and
                        // Points [(100,0)] give a tip at (100,0) coming from (0,0).
                        Point von = anzahl > 1 ? polysegLine.Points[anzahl - 2] : pathfigLine.StartPoint;
                        pathgeo.Figures.Add(SetzeSpitze(_pathfigSpitzeEnde, von, polysegLine.Points[anzahl - 1]));
                    }
                }

                return pathgeo;
            }
        }

        /// <summary>
        /// Spitze am Punkt spitze für die Linie, die von von kommt.
        /// </summary>
        private PathFigure SetzeSpitze(PathFigure figur, Point von, Point spitze)
        {
            // Vector from the tip back along the line, made unit length and then scaled to
            // ArrowLength; a zero-length line leaves it zero, so both legs collapse onto the tip.
            Vector zurück = von - spitze;
            if (zurück.Length > 0)
            {
                zurück.Normalize();
            }
            zurück *= ArrowLength;

            var drehung = new Matrix();
            // Matrix.Rotate takes degrees; turning the back vector by plus and minus half of
            // ArrowAngle spreads the legs ArrowAngle apart. With the defaults 45 and 12 and a line
            // along +x, the back vector is (-12, 0) and the legs are about (-11.09, -4.59) and
            // (-11.09, 4.59).
            drehung.Rotate(ArrowAngle / 2);
            Vector schenkel1 = zurück * drehung;

            drehung = new Matrix();
            drehung.Rotate(-ArrowAngle / 2);
            Vector schenkel2 = zurück * drehung;

            var segment = (PolyLineSegment)figur.Segments[0];
            segment.Points.Clear();

            // Leg end, tip, other leg end: an open V, or a triangle when IsArrowClosed closes the
            // figure.
            figur.StartPoint = spitze + schenkel1;
            segment.Points.Add(spitze);
            segment.Points.Add(spitze + schenkel2);
            figur.IsClosed = IsArrowClosed;

            return figur;
        }
    }
}
