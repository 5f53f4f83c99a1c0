/*
 * Turns a pointer position, or an externally supplied direction and size, into a snapped selection
 * on a clock-shaped dial and into the geometry a view binds to. The constructor taking a bool sets
 * the mode, which fills _liste with bend angles in degrees or pipe diameters in millimetres; every
 * later update needs that list to be non-empty. AktPosMouse, UpdateUhrzeitWinkel and Update each
 * produce a direction AktUhrZeit, in degrees counter-clockwise from the right-hand axis, and a
 * fraction AktLänge. They then call UpdatePolygonPoints to rebuild the pointer triangle, line,
 * marker position and arc. ZeichneUhr and OnSizeChanged keep the twelve tick marks matched to the
 * square drawing size.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using CamEasy.Helpers;

namespace CamEasy.AbzweigBogenUhr
{
    public class WinkelUhrVM: PropertyChangedHelper
    {
        #region Fields

        private bool? _isInFließrichtung;
        /// <summary>
        /// Side lengths of the dial in pixels; OnSizeChanged keeps them equal, which
        /// GetPointAufKreis relies on by using the width alone.
        /// </summary>
        private double _widthEllipseUhr = 300;
        private double _heightEllipseUhr = 300;

        /// <summary>
        /// Triangle from the centre to two points 10° either side of AktUhrZeit, its size scaled by
        /// AktLänge.
        /// </summary>
        private PointCollection _polygonliste;
        /// <summary>
        /// Pixel position relative to the dial's top-left corner; GetCenterPosNormiert converts it
        /// to centre-based coordinates.
        /// </summary>
        private Point _aktPosMouse;
        /// <summary>
        /// Normalised position: the centre is (0,0), y grows upwards, and ±1 is half the side
        /// length.
        /// </summary>
        private Point _aktPos;
        private double _aktWinkel;
        /// <summary>
        /// Direction in degrees, counter-clockwise from the right-hand horizontal, as returned by
        /// Atan2 (-180 to 180) when set from the pointer.
        /// </summary>
        private double _aktUhrZeit;
        /// <summary>
        /// Fraction from 0 to 1 that scales the triangle and the arc; for example, step 45 in the
        /// angle list gives 45 / 87 ≈ 0.52.
        /// </summary>
        private double _aktLänge;
        private WinkelUhrVM.Modus _aktModus;
        /// <summary>
        /// Unit suffix ("°" or "mm") that GenerateListe sets and that is appended to AnzeigeValue.
        /// </summary>
        private string _einheit;
        private string _anzeigeValue;

        private ObservableCollection<DrawingLine> _collectionOfLines;
        private bool _isUhr;
        /// <summary>
        /// Snapping steps in ascending order for the current mode. GetWinkel, GetLänge and Update
        /// put interval boundaries at the midpoints between neighbours, so the order matters, and
        /// an empty list makes their Last() or index calls throw.
        /// </summary>
        private readonly List<double> _liste = new List<double>();
        /// <summary>
        /// Diameters in mm, copied into _liste in ABZWEIG mode.
        /// </summary>
        private List<int> _listeMöglicheDurchmesser = new List<int>() { 50, 70, 100, 110, 125, 150, 160, 200, 250, 300, 350, 400, 500, 600, 800, 1000};
        /// <summary>
        /// False until the first pointer move or external update; until then UpdatePolygonPoints
        /// only builds the triangle and leaves the line, marker and arc untouched.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// The arc is handed to the view as a start point plus the following points, and
        /// UpdatePolygonPoints fills both.
        /// </summary>
        private Point _polyQuadraticBezierSegmentStartPoint;
        private PointCollection _polyQuadraticBezierSegmentListe;
        private bool _isFalschHerum;
        private bool _isFließrichtungUmgekehrt;
        private double _abzweigWinkel;
        private Visibility _lineVisibility;
        /// <summary>
        /// Inset in pixels between the dial rim and the triangle's outer corners.
        /// </summary>
        private int _ellipseAbzweigWidth = 30;
        private Visibility _polygonVisibility;
        private Visibility _ellipseVisibility;
        private double _ellipseLeft;
        private double _ellipseTop;
        private DrawingLine _line;
        #endregion

        #region Public Properties
        /// <summary>
        /// Winkel des Sektors
        /// </summary>
        public double AbzweigWinkel
        {
            get => _abzweigWinkel;
            set
            {
                _abzweigWinkel = value;
                UpdateAbzweigAngleArea();
                OnPropertyChanged();
            }
        }

        private void UpdateAbzweigAngleArea()
        {
            if(_isInFließrichtung == true)
            {
                var y = IsFalschHerum;
            }
            else
            {
                var y1 = !IsFalschHerum;
            }
        }

        /// <summary>
        /// Winkel der Hauptleitung größer 90°
        /// </summary>
        public bool IsFließrichtungUmgekehrt
        {
            get => _isFließrichtungUmgekehrt;
            set
            {
                _isFließrichtungUmgekehrt = value;
                OnPropertyChanged();
            }
        }


        public bool IsFalschHerum
        {
            get => _isFalschHerum;
            set
            {
                _isFalschHerum = value;
                UpdateAbzweigAngleArea();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Links des Mittelpunkts des Auswahlbereichs
        /// </summary>
        public double EllipseLeft
        {
            get => _ellipseLeft;
            set
            {
                _ellipseLeft = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Position des Mittelpunkts des Auswahlbereichs (als Kreis dargestellt).
        /// </summary>
        public double EllipseTop
        {
            get => _ellipseTop;
            set
            {
                _ellipseTop = value;
                OnPropertyChanged();
            }
        }

        public Visibility EllipseVisibility
        {
            get => _ellipseVisibility;
            set
            {
                _ellipseVisibility = value;
                OnPropertyChanged();
            }
        }


        public Visibility PolygonVisibility
        {
            get => _polygonVisibility;
            set
            {
                _polygonVisibility = value;
                OnPropertyChanged();
            }
        }


        public Visibility LineVisibility
        {
            get => _lineVisibility;
            set
            {
                _lineVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Punkte des Auswahlbereiches
        /// </summary>
        public PointCollection PolyQuadraticBezierSegmentListe
        {
            get => _polyQuadraticBezierSegmentListe;
            set
            {
                _polyQuadraticBezierSegmentListe = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Startpunkt des Auswahlbereiches
        /// </summary>
        public Point PolyQuadraticBezierSegmentStartPoint
        {
            get => _polyQuadraticBezierSegmentStartPoint;
            set
            {
                _polyQuadraticBezierSegmentStartPoint = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<DrawingLine> CollectionOfLines
        {
            get => _collectionOfLines;
            set
            {
                // Notifies only when a different collection instance is assigned; ZeichneUhr edits
                // the existing collection and raises the notification itself.
                if (_collectionOfLines != value)
                {
                    _collectionOfLines = value;
                    OnPropertyChanged();
                }
            }
        }

        public enum Modus
        {
            NONE,
            BOGEN,
            ABZWEIG,
        }

        /// <summary>
        /// Leaves the mode at NONE, so _liste stays empty until AktModus changes, which the bool
        /// constructor does.
        /// </summary>
        public WinkelUhrVM()
        {
            _collectionOfLines = new ObservableCollection<DrawingLine>();
            _line = new DrawingLine() { StrokeThickness = 4 };
            IsUhr = true;
        }

        public WinkelUhrVM(bool isBogen) :this()
        {
            // BOGEN shows the triangle and hides the marker ellipse, and ABZWEIG does the
            // opposite; both draw the ticks at the default 300 px size.
            if(isBogen)
            {
                AktModus = Modus.BOGEN;
                LineVisibility = Visibility.Visible;
                PolygonVisibility = Visibility.Visible;
                EllipseVisibility = Visibility.Collapsed;
                ZeichneUhr();
            }
            else
            {
                AktModus = Modus.ABZWEIG;
                LineVisibility = Visibility.Visible;
                PolygonVisibility = Visibility.Collapsed;
                EllipseVisibility = Visibility.Visible;
                ZeichneUhr();
            }
        }

        public Modus AktModus
        {
            get => _aktModus;
            set
            {
                // Because of this early return, assigning NONE to a new instance never calls
                // GenerateListe.
                if (value == _aktModus)
                    return;

                _aktModus = value;

                // The list is refilled before listeners are notified, so any recalculation the
                // change triggers sees the new steps.
                GenerateListe();

                OnPropertyChanged();
            }
        }

        public string AnzeigeValue
        {
            // Display text: the snapped value followed by _einheit, for example "45°" or "150mm".
            get => _anzeigeValue;
            set
            {
                if (value == _anzeigeValue)
                    return;

                _anzeigeValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Länge (Pfeil) als Normwert
        /// </summary>
        public double AktLänge
        {
            get => _aktLänge;
            set
            {
                if (value.Equals(_aktLänge))
                    return;

                _aktLänge = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Zahlenwert, der angezeigt wird.
        /// </summary>
        public double AktWinkel
        {
            // Holds a snapped list entry: degrees from GetWinkel in BOGEN mode, or the diameter in
            // mm when set by Update.
            get => _aktWinkel;
            set
            {
                if (value.Equals(_aktWinkel))
                    return;

                _aktWinkel = value;
                OnPropertyChanged();
            }
        }

        public double? Steigung
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Always reads 45; the setter keeps no value and only raises PropertyChanged.
        /// </summary>
        public double AngleArea { get => 45; set => OnPropertyChanged("AngleArea"); }

        public double WidthEllipseUhr
        {
            get => _widthEllipseUhr;
            set
            {
                if (value.Equals(_widthEllipseUhr))
                    return;

                _widthEllipseUhr = value;
                OnPropertyChanged();
            }
        }

        public double HeightEllipseUhr
        {
            get => _heightEllipseUhr;
            set
            {
                if (value.Equals(_heightEllipseUhr))
                    return;

                _heightEllipseUhr = value;
                OnPropertyChanged();
            }
        }

        public PointCollection Polygonliste
        {
            get => _polygonliste;
            set
            {
                if (_polygonliste != value)
                {
                    _polygonliste = value;
                    OnPropertyChanged();
                }
            }
        }

        public DrawingLine Line
        {
            get => _line;
            set
            {
                _line = value;
                OnPropertyChanged();
            }
        }

        public Point AktPos
        {
            get => _aktPos;
            // Only UpdateValues writes this, from the pointer position.
            private set {
                if (_aktPos != value)
                {
                    _aktPos = value;
                    OnPropertyChanged();
                }
            }
        }

        public Point AktPosMouse
        {
            get => _aktPosMouse;
            set
            {
                if (_aktPosMouse != value)
                {
                    // The first distinct pointer position marks the model as initialised, so
                    // UpdatePolygonPoints also places the line, marker and arc from then on.
                    if(!_initialized)
                    {
                        UpdateUserInput(true);
                        _initialized = true;
                    }
                    // AktPosMouse raises no change notification of its own; the derived properties
                    // set by UpdateValues do.
                    _aktPosMouse = value;
                    UpdateValues();
                }
            }
        }

        private void UpdateUserInput(bool value)
        {
        }

        public double AktUhrZeit
        {
            get => _aktUhrZeit;
            set
            {
                if (value.Equals(_aktUhrZeit))
                    return;

                _aktUhrZeit = value;
                UpdateFeststellung();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only by Update, to the step nearest the measured value.
        /// </summary>
        public double Durchmesser { get; private set; }

        public bool IsUhr
        {
            get => _isUhr;
            set
            {
                _isUhr = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region PRIVATE METHODS
        private void ZeichneUhr()
        {
            var  size = new Size(WidthEllipseUhr, HeightEllipseUhr);

            double halfsizeX = size.Width / 2;
            double halfsizeY = size.Height / 2;

            //Zunächst die Linien schaffen
            _collectionOfLines.Clear();
            // The collection is emptied and refilled with twelve fresh lines before any
            // coordinates are set.
            for (int j = 0; j < 12; j++)
            {
                var drawingLine = new DrawingLine();
                _collectionOfLines.Add(drawingLine);
            }

            for(int i = 0; i < 12; i++)
            {
                var drawingLine = _collectionOfLines[i];
                // The stroke scales with the dial; at 300 px wide it is about 4.3 px.
                drawingLine.StrokeThickness = size.Width/70;
                var winkel = i*30;
                // Before rotation, each tick runs along the positive x axis from 90% of the radius
                // to the rim; at 300 px that is 135 to 150 px from the centre.
                Point point = new Point(halfsizeX * 0.9, 0);
                Point end = new Point(halfsizeX, 0);
                // Ticks are 30° apart. WPF's RotateTransform turns clockwise on screen, so i = 3
                // gives a tick pointing straight down, from (150, 285) to (150, 300).
                RotateTransform _transform = new RotateTransform(winkel);
                var point2 = _transform.Transform(point);
                var end2 = _transform.Transform(end);
                 
                drawingLine.X1 = halfsizeX + point2.X;
                drawingLine.Y1 = halfsizeY + point2.Y;

                drawingLine.X2 = halfsizeX + end2.X;
                drawingLine.Y2 = halfsizeY + end2.Y;
            }
            // DrawingLine raises no change notifications, so the collection property is announced
            // after all coordinates are set, which makes bindings reread them.
            OnPropertyChanged("CollectionOfLines");

        }

        private void UpdateValues()
        {
            // AktPos is computed first because the angle, direction and length all derive from it;
            // GetLänge also sets AnzeigeValue.
            AktPos = GetCenterPosNormiert(_aktPosMouse);
            AktWinkel = GetWinkel(AktPos);
            AktUhrZeit = GetRichtungInGrad(AktPos);
            AktLänge = GetLänge(AktPos);

            // Runs last so the geometry uses the new AktUhrZeit and AktLänge.
            UpdatePolygonPoints();
        }

        /// <summary>
        /// Liste wird je nach der Verwendung der Komponente neu befüllt.
        /// </summary>
        private void GenerateListe()
        {
            _liste.Clear();
            // NONE matches no case, which leaves _liste empty and _einheit unchanged.
            switch (AktModus)
            {
                case Modus.BOGEN: 
                    // Bend angles in degrees; 87 is the largest, so it becomes the full-length
                    // value.
                    _liste.Add(15);
                    _liste.Add(30);
                    _liste.Add(45);
                    _liste.Add(67);
                    _liste.Add(87);
                    _einheit = "°";
                    break;
                case Modus.ABZWEIG:
                {
                    foreach(var d in _listeMöglicheDurchmesser)
                    {
                        _liste.Add(d);
                    }
                    _einheit = "mm";
                    break;
                }
            }
        }

        public int EllipseAbzweigWidth
        {
            get => _ellipseAbzweigWidth;
            set
            {
                if (Equals(_ellipseAbzweigWidth, value))
                    return;

                _ellipseAbzweigWidth = value;
                OnPropertyChanged();
            }
        }

        private void UpdatePolygonPoints()
        {
            var size = new Size(WidthEllipseUhr, HeightEllipseUhr);
            double halfsizeX = size.Width / 2;
            double halfsizeY = size.Height / 2;

            var y = Math.Cos((AktUhrZeit / 180) * Math.PI) * AktLänge ;
            var x = Math.Sin((AktUhrZeit / 180) * Math.PI) * AktLänge ;

            var p = GetPosInPixel(new Point(y,x));
            // AbstandRand pulls the triangle's corners in from the rim, and halberÖffnungswinkel
            // makes the triangle 20° wide.
            int AbstandRand = EllipseAbzweigWidth;
            int halberÖffnungswinkel = 10;
            // Adding 90° and swapping sin and cos when building the point gives X = centre + cos(U
            // ± 10°)·r and Y = centre − sin(U ± 10°)·r, which is counter-clockwise with screen y
            // pointing down. Example for a 300 px dial with U = 0 and AktLänge = 1: r = 120, and
            // the corners are about (268.2, 129.2) and (268.2, 170.8), a triangle pointing right.
            var x1 = Math.Cos(((90 + AktUhrZeit + halberÖffnungswinkel))/ 180 * Math.PI) * (AktLänge*(halfsizeX-AbstandRand));
            var y1 = Math.Sin(((90 + AktUhrZeit + halberÖffnungswinkel)) / 180 * Math.PI) * (AktLänge * (halfsizeX - AbstandRand));
            
            var x2 = Math.Cos(((90 + AktUhrZeit - halberÖffnungswinkel)) / 180 * Math.PI) * (AktLänge * (halfsizeX - AbstandRand));
            var y2 = Math.Sin(((90 + AktUhrZeit - halberÖffnungswinkel)) / 180 * Math.PI) * (AktLänge * (halfsizeX - AbstandRand));

            PointCollection polygonPoints = new PointCollection
            {
                new Point(halfsizeX, halfsizeY),
                new Point(halfsizeX + y1, halfsizeY + x1),
                new Point(halfsizeX + y2, halfsizeY + x2)
            };
            
            Polygonliste = polygonPoints;

            if(_initialized)
            {
                Line.X1 = halfsizeX ;
                Line.Y1 = halfsizeY;

                // The line ends at the midpoint of the two rim points at U ± 10°, which lies cos
                // 10° ≈ 0.985 of the radius out; for U = 0 on a 300 px dial the end is about
                // (297.7, 150).
                var yi = Math.Sin(((90 + AktUhrZeit + halberÖffnungswinkel)) / 180 * Math.PI) * (1) * halfsizeX;
                var xi = Math.Cos(((90 + AktUhrZeit + halberÖffnungswinkel)) / 180 * Math.PI) * (1) * halfsizeX;

                var y2i = Math.Sin(((90 + AktUhrZeit - halberÖffnungswinkel)) / 180 * Math.PI) * (1) * halfsizeX;
                var x2i = Math.Cos(((90 + AktUhrZeit - halberÖffnungswinkel)) / 180 * Math.PI) * (1) * halfsizeX;

                var mitteY = (yi + y2i) / 2;
                var mitteX = (xi + x2i) / 2;

                Line.X2 = halfsizeX + mitteY;
                Line.Y2 = halfsizeY + mitteX;
                // Changing Line's members does not notify, so the property is raised explicitly.
                OnPropertyChanged("Line");

                // The marker's top-left is the midpoint of the triangle's two outer corners moved
                // 15 px left and up; for the example above, Left ≈ 253.2 and Top = 135.
                var x3 = (x1 + x2 -30) / 2;
                var y3 = (y1 + y2 -30)/ 2;

                EllipseLeft = y3 + halfsizeX;
                EllipseTop = x3 + halfsizeY;

                // The arc spans ±90°·AktLänge around U. AktLänge = 0.5 and U = 0 give -45° to 45°:
                // a start point at -45° and 18 points at -40°, -35° … 45°. With AktLänge = 0 the
                // point list is empty.
                var d = (180 * AktLänge / 2);

                var start = AktUhrZeit - d;
                var ende = AktUhrZeit + d;

                double abstand = 5;

                PointCollection polySegment = new PointCollection();
                if (ende > start)
                {
                    double winkelCurrent = start + abstand;
                    while (winkelCurrent <= ende)
                    {
                        polySegment.Add(GetPointAufKreis(winkelCurrent));
                        winkelCurrent += abstand;
                    }
                }
                PolyQuadraticBezierSegmentStartPoint = GetPointAufKreis(start);

                PolyQuadraticBezierSegmentListe = polySegment;
            }
        }

        private Point GetPointAufKreis(double winkel)
        {
            // Uses the width for both axes, relying on the dial being square; the radius is 15 px
            // inside the rim.
            var halfsize = WidthEllipseUhr/2;
            Point point = new Point(halfsize-15, 0);
            // Negating the angle turns WPF's clockwise rotation into the counter-clockwise
            // convention of AktUhrZeit, so 90° lands straight above the centre.
            RotateTransform _transform = new RotateTransform(-winkel);
            var pointOnCircle = _transform.Transform(point);
            return new Point(pointOnCircle.X + halfsize, pointOnCircle.Y + halfsize);
        }

        private Point GetPosInPixel(Point pos)
        {
            var size = new Size(WidthEllipseUhr, HeightEllipseUhr);
            double halfsizeX = size.Width / 2;
            double halfsizeY = size.Height / 2;
            
            // Inverse of GetCenterPosNormiert: (0,0) maps to the centre, and (1,1) maps to the
            // top-right corner, which is (300, 0) on a 300 px dial.
            return new Point(halfsizeX + halfsizeX * pos.X, size.Height- (halfsizeY + halfsizeY * pos.Y));
        }

        /// <summary>
        /// normiert (-1 bis 1)
        /// Auf Mausposition bezogen.
        /// 0, 0  = Mittelpunkt der Uhr.
        /// </summary>
        /// <param name="pos"></param>
        private Point GetCenterPosNormiert(Point pos)
        {
            var size = new Size(WidthEllipseUhr, HeightEllipseUhr);
            double halfsizeX = size.Width / 2;
            double halfsizeY = size.Height / 2;

            // Moves the origin to the centre and flips y so that up is positive; on a 300 px dial,
            // pixel (225, 75) becomes (0.5, 0.5). Points near the corners lie more than 1 from the
            // centre.
            var posCenter = new Point(pos.X - (size.Width/2), (pos.Y - (size.Height/2))*-1);
            return new Point(posCenter.X / halfsizeX, posCenter.Y / halfsizeY);
        }

        /// <summary>
        /// Richtung ausgehend von der Mitte, gemessen von der Horizontalen.
        /// Ergebniss in Grad (-180 bis 180°)
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private double GetRichtungInGrad(Point pos)
        {
            // Atan2 takes y first; (0.5, 0.5) gives 45°, straight up gives 90°, straight down
            // gives -90°, and left gives 180°.
            return Math.Atan2(pos.Y, pos.X) * 180 / Math.PI;
        }

        private double GetWinkel(double l)
        {
            // l is a fraction of the largest step, and the scaled value is capped at that step; in
            // BOGEN mode, l = 0.5 gives 43.5.
            var len = l * _liste.Last();

            if (len > _liste.Last())
                len = _liste.Last();

            var halfWert = 0.0;
            var wert = 0.0;
            var lastHalfWert = 0.0;

            // Each step owns the range from the previous midpoint (0 for the first step) to the
            // midpoint with the next step, both ends inclusive, and the last step's range ends at
            // its own value. The angle midpoints are 22.5, 37.5, 56 and 77, so 43.5 returns 45.
            for (int i = 0; i < _liste.Count; i++)
            {
                if (i == _liste.Count - 1)
                {
                    lastHalfWert = halfWert;
                    wert = _liste.Last();
                }
                else
                {
                    lastHalfWert = halfWert;
                    wert = _liste[i] + ((_liste[i + 1] - _liste[i]) / 2);
                    halfWert = wert;
                }

                if (len >= lastHalfWert && len <= wert)
                    return _liste[i];
            }

            // Reached only when no range matches, such as for a negative input.
            return 1;
        }


        private double GetWinkel(Point pos)
        {
            var length = Math.Sqrt(pos.X * pos.X + pos.Y * pos.Y);
            return GetWinkel(length);
        }

        //Length
        private double GetLänge(double l, bool updateAnzeige = true)
        {
            // Unlike GetWinkel, the value is not capped; anything at or beyond the largest step
            // falls through to the full value.
            var len = l * _liste.Last();

            var halfWert = 0.0;
            var wert = 0.0;
            var lastHalfWert = 0.0;

            for (int i = 0; i < _liste.Count; i++)
            {
                if (i == _liste.Count - 1)
                {
                    lastHalfWert = halfWert;
                    wert = _liste.Last();
                }
                else
                {
                    lastHalfWert = halfWert;
                    wert = _liste[i] + ((_liste[i + 1] - _liste[i]) / 2);
                    halfWert = wert;
                }

                // Upper bounds are exclusive here, so a value exactly on a midpoint picks the
                // larger step, whereas GetWinkel picks the smaller one.
                if(len >= lastHalfWert && len < wert)
                {
                    if(updateAnzeige)
                        AnzeigeValue = _liste[i] + _einheit;
                    // Returns the step as a fraction of the largest; 45 in BOGEN mode gives 45 /
                    // 87 ≈ 0.52 and shows "45°".
                    return _liste[i] / _liste.Last();
                }
            }

            // Values at or above the largest step, such as l = 1.2 giving 104.4, display the
            // largest step and return 1.
            if(updateAnzeige)
                AnzeigeValue = _liste.Last() + _einheit;
            return 1;
        }

        private double GetLänge(Point pos, bool updateAnzeige = true)
        {
            // Distance from the centre in normalised units, up to about 1.41 in the corners.
            var length = Math.Sqrt(pos.X * pos.X + pos.Y * pos.Y);
            return GetLänge(length);
        }

        public void OnSizeChanged(Size newSize)
        {
            // The dial stays square and 5 px smaller than the shorter side, so 400 × 320 gives 315
            // × 315.
            var size = Math.Min(newSize.Width, newSize.Height);
            WidthEllipseUhr = size - 5;
            HeightEllipseUhr = size - 5;
            // Ticks and pointer geometry are rebuilt because every pixel coordinate depends on the
            // size.
            ZeichneUhr();
            UpdatePolygonPoints();
        }

        public void UpdateFeststellung()
        {
        }

        public decimal GetNormUhrzeit(int kommastellen)
        {
            //Uhrzeit normieren
            double uhrzeit = (90 - AktUhrZeit) / 360 * 12;
            // Converts AktUhrZeit to clock hours with 12 at the top: 0° (right) gives 3, -90°
            // gives 6, 180° gives 9, and 90° gives 0, which becomes 12. Adding 12 below 1 keeps
            // the result between 1 and just under 13, so 75° gives 0.5, which becomes 12.5.
            if (uhrzeit < 1)
                uhrzeit += 12;

            var val = Math.Round((decimal)uhrzeit, kommastellen);

            // Rounding can reach 13, for example 12.96 at one decimal, and that is shown as 1.
            if (val == 13)
                val = 1;
            return val;
        }
        #endregion

        #region Update input Values
        internal void UpdateUhrzeitWinkel(double uhrzeit, double winkelKamera)
        {
            // Dispatcher.Invoke runs the body synchronously on the UI thread, so callers on other
            // threads can use this method.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!_initialized)
                {
                    UpdateUserInput(true);
                    _initialized = true;
                }
                AktUhrZeit = uhrzeit;

                if(Math.Abs(winkelKamera) <= _liste[0])
                {
                    AktWinkel = _liste[0];
                }

                // The camera angle is taken as absolute and divided by 90, so 90° equals the full
                // dial. In BOGEN mode, 40° gives 0.444, scaled to 38.7, which snaps to 45 with a
                // length of 45 / 87.
                AktWinkel = GetWinkel(Math.Abs(winkelKamera) / 90);
                AktLänge = GetLänge(Math.Abs(winkelKamera) / 90);
                // Overwrites the text GetLänge just set with the same snapped value and unit.
                AnzeigeValue = AktWinkel + _einheit;

                UpdatePolygonPoints();
            });
        }

        internal void Update(double newUhrzeit, double durchmesserGemessen)
        {
            // Snaps a measured value to the nearest entry of _liste; a value exactly on a midpoint
            // goes to the smaller entry.
            if (!_initialized)
            {
                UpdateUserInput(true);
                _initialized = true;
            }
            AktUhrZeit = newUhrzeit;
            var index = 0;

            // Values below the first step show the first step but leave index at 0, so AktLänge
            // becomes 0.
            if(durchmesserGemessen <= _liste[0])
            {
                Durchmesser = _liste[0];
            }

                // Each step is compared with its upper neighbour, and index records the 1-based
                // position of the match. In ABZWEIG mode, 140 lies between 125 and 150 and above
                // their midpoint 137.5, so Durchmesser = 150 and index = 6.
                for (int i = 0; i < _liste.Count; i++ )
                {

                var aktuellerWert = _liste[i];
                if ((i + 1) <= _liste.Count - 1)
                {
                    var middle = (_liste[i] + _liste[i + 1])/2;


                    if (durchmesserGemessen >= aktuellerWert && durchmesserGemessen <= middle)
                    {
                        Durchmesser = aktuellerWert;
                        index = i + 1;
                    }
                    else if (durchmesserGemessen >= middle && durchmesserGemessen <= _liste[i + 1])
                    {
                        Durchmesser = _liste[i + 1];
                        index = i + 2;
                    }
                }
                else
                {
                    // The last step catches every value at or above it, so 1200 gives 1000 and
                    // index 16.
                    if(durchmesserGemessen >= aktuellerWert)
                    {
                        Durchmesser = aktuellerWert;
                        index = i + 1;
                    }
                }
                }

                // Unlike GetLänge, the length here is position over count rather than value over
                // largest value, so the 150 mm example gives 6 / 16 = 0.375.
                var länge = (double)index / _liste.Count;

                AktLänge = länge;
                AktWinkel = Durchmesser;
                AnzeigeValue = Durchmesser.ToString("#0") + _einheit;

                UpdatePolygonPoints();
                // ZeichneUhr rebuilds the tick lines after the pointer geometry.
                ZeichneUhr();
                UpdateFeststellung();
        }

        #endregion
    }
}
