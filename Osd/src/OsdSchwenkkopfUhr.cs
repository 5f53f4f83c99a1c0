/*
 * Draws a round dial overlay that shows which way the camera head points. Zeichne fills a 90-pixel
 * circle and adds four tick marks. It labels the dial as a clock, or with compass letters on a
 * dial turned by PlanVerdrehung when a KameraRenvenoHD is in a vertical pipe and a pipe direction
 * is known. It then picks one indicator by camera type. With a 3D pipe direction it compares look
 * and pipe vectors and draws a coloured wedge plus a degree label. Otherwise it draws a white
 * wedge from pan, tilt, hold-mode or shift values. SetCurrentPipeDirection and the KameraRenveno,
 * KameraSchwenkPos and CamFlexHD properties supply the state that selects the branch, so they
 * should be set before drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media.Media3D;
using PeripherieBus.Contract;
using VideoContract;

namespace Osd
{
    public class OsdSchwenkkopfUhr : OsdBase, IDisposable
    {
        /// <summary>
        /// Fill brush for the dial circle.
        /// </summary>
        private Brush _backgroundBrush;
        /// <summary>
        /// White pen shared by the dial outline and the tick marks; the tick loop sets its width to
        /// 3, so it stays at 3 after the first draw.
        /// </summary>
        private Pen _penWhiten;
        /// <summary>
        /// 10-pixel font used for the clock numbers and compass letters.
        /// </summary>
        private Font _fontArial8;
        /// <summary>
        /// 20-pixel font for the degree text.
        /// </summary>
        private Font _fontArialGross;
        /// <summary>
        /// Tolerance below which an angle or offset magnitude counts as zero, so no wedge is drawn.
        /// </summary>
        private const double EPSILON = 0.00000001;
        private bool _showGradText;
        /// <summary>
        /// Brush for the box behind the pan degree text in the fallback branch.
        /// </summary>
        private Brush _background = new SolidBrush(Color.FromArgb(120, 183, 133, 175));
        /// <summary>
        /// Inset of the circle from the scaled position; together with the 45-pixel radius it gives
        /// the 55 used as the dial centre throughout.
        /// </summary>
        private int _offsetEllipse = 10;
        private KameraRenvenoCamFlexHD _camFlexHD;
        /// <summary>
        /// Starts false, so nothing is drawn until Visibility is set.
        /// </summary>
        private bool _visibility = false;
        private const double DegToRad = Math.PI / 180.0;
        /// <summary>
        /// Pipe direction vector; while null, the vector-based branches are skipped and the dial
        /// falls back to pan, tilt or shift values.
        /// </summary>
        private Vector3D? _currentPipeDirection;

        /// <summary>
        /// Zeichne returns at once while this is false.
        /// </summary>
        public bool Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                if (value != _visibility)
                {
                    _visibility = value;
                }
            }
        }

        /// <summary>
        /// Creates the drawing resources; showGradText only controls the degree text box in the
        /// fallback pan/tilt branch.
        /// </summary>
        public OsdSchwenkkopfUhr(OsdItem osdItem, double scaleX_OSD, double scaleY_OSD, bool showGradText = true)
            : base(osdItem, scaleX_OSD, scaleY_OSD)
        {
            _backgroundBrush = new SolidBrush(Color.FromArgb(120, 183, 133, 175));
            _showGradText = showGradText;

            if (_penWhiten == null)
                _penWhiten = new Pen(Brushes.White);

            if (_fontArial8 == null)
                _fontArial8 = new Font("Arial Black", 10, GraphicsUnit.Pixel);
            if (_fontArialGross == null)
                _fontArialGross = new Font("Arial Black", 20, GraphicsUnit.Pixel);

            // Width 2 applies to the first outline only, because the tick loop raises it to 3.
            _penWhiten.Width = 2;
        }

        /// <summary>
        /// Releases the pen, the fonts and the brushes before the base cleanup.
        /// </summary>
        public void Dispose()
        {
            if (_penWhiten != null)
            {
                _penWhiten.Dispose();
                _penWhiten = null;
            }

            if (_fontArial8 != null)
            {
                _fontArial8.Dispose();
                _fontArial8 = null;
            }
            if (_fontArialGross != null)
            {
                _fontArialGross.Dispose();
                _fontArialGross = null;
            }
            if (_backgroundBrush != null)
            {
                _backgroundBrush.Dispose();
                _backgroundBrush = null;
            }
            if (_background != null)
            {
                _background.Dispose();
                _background = null;
            }
            base.Dispose();
        }


        /// <summary>
        /// All drawing runs inside the try, so an exception ends this frame's dial without reaching
        /// the caller.
        /// </summary>
        public override void Zeichne(Graphics g, bool force = false)
        {
            Matrix backupMtx = null;
            try
            {
                // Nothing is drawn while hidden or while the CamFlexHD camera reports IsEntlasten.
                if (!Visibility || (CamFlexHD != null && CamFlexHD.IsEntlasten))
                    return;

                int ellipsenDurchmesser = 90;

                // A cast yields null when KameraRenveno has another type; whichever is non-null
                // selects a vector branch below.
                KameraRenvenoHD kameraRenvenoHD = KameraRenveno as KameraRenvenoHD;
                FahrwagenRenvenoHD fahrwagenRenvenoHD = KameraRenveno as FahrwagenRenvenoHD;

                // Saves the current transform so the rotations applied below can be undone at the
                // end.
                backupMtx = g.Transform;

                // Umgebende Ellipse um den Kreis
                int ellipsenLeft = (int)(this.PosLeft * ScaleX_OSD);
                // The item position is scaled into overlay pixels before any offsets are added.
                int ellipsenTop = (int)(this.PosTop * ScaleY_OSD);

                // Rotates the whole dial about its centre (left+55, top+55) by PlanVerdrehung;
                // translating there, rotating and translating back keeps the centre fixed.
                if (kameraRenvenoHD != null && kameraRenvenoHD.IsInFallRohr && _currentPipeDirection != null)
                {
                    g.TranslateTransform(_offsetEllipse + ellipsenLeft + ellipsenDurchmesser / 2, _offsetEllipse + ellipsenTop + ellipsenDurchmesser / 2);
                    g.RotateTransform((float)kameraRenvenoHD.PlanVerdrehung);
                    g.TranslateTransform(-(_offsetEllipse + ellipsenLeft + ellipsenDurchmesser / 2), -(_offsetEllipse + ellipsenTop + ellipsenDurchmesser / 2));
                }

                // The circle's box is inset by _offsetEllipse, so with diameter 90 its centre sits
                // 55 pixels right of and below the scaled position.
                g.FillEllipse(_backgroundBrush, _offsetEllipse + ellipsenLeft, _offsetEllipse + ellipsenTop, ellipsenDurchmesser, ellipsenDurchmesser);
                g.DrawEllipse(_penWhiten, _offsetEllipse + ellipsenLeft, _offsetEllipse + ellipsenTop, ellipsenDurchmesser, ellipsenDurchmesser);

                // Striche
                for (float i = 0; i < 4; i++)
                {
                    // i = 0..3 gives 0°, 90°, 180° and 270°. Sin feeds X and cos feeds Y, so i=0
                    // gives (55,100) at the bottom and i=1 gives (100,55) at the right. Each tick
                    // runs from radius 45, on the ring, inward to radius 41.
                    float lineStartX = (float)Math.Sin(i * 90 * (float)Math.PI / 180) * 45 + 55;
                    float lineStartY = (float)Math.Cos(i * 90 * (float)Math.PI / 180) * 45 + 55;

                    float lineEndX = (float)Math.Sin(i * 90 * (float)Math.PI / 180) * 41 + 55;
                    float lineEndY = (float)Math.Cos(i * 90 * (float)Math.PI / 180) * 41 + 55;

                    // Stops drawing when the pen has already been released by Dispose.
                    if (_penWhiten == null)
                        return;
                    _penWhiten.Width = 3;
                    g.DrawLine(_penWhiten, lineStartX + ellipsenLeft, lineStartY + ellipsenTop, lineEndX + ellipsenLeft, lineEndY + ellipsenTop);
                }

                // Zahlen
                int centerTextOffset = ellipsenDurchmesser / 2;
                // Dial centre, used to centre the top and bottom labels horizontally and the side
                // labels vertically.
                int centerX = _offsetEllipse + ellipsenLeft + centerTextOffset;
                int centerY = _offsetEllipse + ellipsenTop + centerTextOffset;

                // Compass letters are drawn under the rotation applied above, so they turn with
                // the dial.
                if (kameraRenvenoHD != null && kameraRenvenoHD.IsInFallRohr && _currentPipeDirection != null)
                {
                    SizeF sizeN = g.MeasureString("N", _fontArial8);
                    SizeF sizeS = g.MeasureString("S", _fontArial8);
                    SizeF sizeW = g.MeasureString("O", _fontArial8);
                    SizeF sizeO = g.MeasureString("W", _fontArial8);

                    //Draw N...
                    g.DrawString("N", _fontArial8, Brushes.White, centerX - (sizeN.Width / 2), ellipsenTop + 1 * sizeN.Height);
                    // Each label is offset by half its measured size. The right label is centred
                    // on the circle's right edge at left+90, the bottom one on top+90, and the
                    // left one starts at left+15.
                    g.DrawString("O", _fontArial8, Brushes.White, ellipsenLeft + ellipsenDurchmesser - sizeW.Width / 2, centerY - sizeW.Height / 2);
                    g.DrawString("S", _fontArial8, Brushes.White, centerX - (sizeS.Width / 2), ellipsenTop + ellipsenDurchmesser - sizeS.Height / 2);
                    g.DrawString("W", _fontArial8, Brushes.White, ellipsenLeft + 15, centerY - sizeO.Height / 2);
                }
                else
                {
                    // Clock numbers take the same four positions as the compass letters.
                    SizeF size12 = g.MeasureString("12", _fontArial8);
                    SizeF size6 = g.MeasureString("6", _fontArial8);
                    SizeF size3 = g.MeasureString("3", _fontArial8);
                    SizeF size9 = g.MeasureString("9", _fontArial8);

                    //Draw 12...
                    g.DrawString("12", _fontArial8, Brushes.White, centerX - (size12.Width / 2), ellipsenTop + 1 * size12.Height);
                    g.DrawString("3", _fontArial8, Brushes.White, ellipsenLeft + ellipsenDurchmesser - size3.Width / 2, centerY - size3.Height / 2);
                    g.DrawString("6", _fontArial8, Brushes.White, centerX - (size6.Width / 2), ellipsenTop + ellipsenDurchmesser - size6.Height / 2);
                    g.DrawString("9", _fontArial8, Brushes.White, ellipsenLeft + 15, centerY - size9.Height / 2);
                }

                // The vector comparison needs both an HD camera and a known pipe direction.
                if (kameraRenvenoHD != null && _currentPipeDirection.HasValue)
                {
                    // Horizontal case: the pipe heading is taken in the XZ plane and the
                    // comparison turns about the Y axis.
                    if (!kameraRenvenoHD.IsInFallRohr)
                    {
                        Vector3D lookDirection = kameraRenvenoHD.CurrentLookDirection;

                        //project onto xz plane
                        Vector project = new Vector(_currentPipeDirection.Value.X, _currentPipeDirection.Value.Z);
                        // The normalised XZ projection feeds Atan2(x, z), giving the pipe's
                        // heading in degrees, which is then shifted by 180.
                        project.Normalize();

                        double newAngleY = Math.Atan2(project.X, project.Y) * 180 / Math.PI;
                        newAngleY -= 180;

                        // Turning both the pipe and look vectors about Y by this angle expresses
                        // them in a frame that follows the pipe's heading.
                        Matrix3D matY3D = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), -newAngleY)).Value;

                        Vector3D newPipeDirection = matY3D.Transform(_currentPipeDirection.Value);
                        Vector3D newLookDirection = matY3D.Transform(lookDirection);

                        // The wedge direction is the Atan2 of the X and Y differences between the
                        // two rotated vectors; 0 means a positive Y difference with no X
                        // difference.
                        Vector newPipeDirection2D = new Vector(newLookDirection.X, newLookDirection.Y);
                        Vector newLookDirection2D = new Vector(newPipeDirection.X, newPipeDirection.Y);

                        double diffToAngle2D = newPipeDirection2D.X - newLookDirection2D.X;
                        double diffToAngle2Dy = newPipeDirection2D.Y - newLookDirection2D.Y;
                        double newAngle2D = Math.Atan2(diffToAngle2D, diffToAngle2Dy) * 180 / Math.PI;

                        // AngleBetween returns degrees and is formatted without decimals, for
                        // example 12.6 becomes "13°". The same value is used as the wedge diameter
                        // in pixels.
                        double diff = Vector3D.AngleBetween(lookDirection, _currentPipeDirection.Value);
                        string diffText = diff.ToString("#0°");
                        SizeF sizeGradText = g.MeasureString(diffText, _fontArialGross);

                        // The wedge is centred on the dial centre. Its start is newAngle2D - 105
                        // with a 30° sweep, so newAngle2D = 0 covers -105 to -75 and points
                        // straight up.
                        if (diff > 0.01)
                        {
                            double left = 55 - diff / 2 + ellipsenLeft;
                            double top = 55 - diff / 2 + ellipsenTop;

                            using (var pieBrush = new SolidBrush(Color.FromArgb(255, 173, 255, 47)))
                                g.FillPie(pieBrush, (float)left, (float)top, (float)diff, (float)diff, (float)newAngle2D - 15 - 90, 30);
                        }

                        // GradText
                        float offsetX = 0;
                        float offsetY = 0;

                        // Rotating (0,15) by newAngle2D gives (-15·sinθ, 15·cosθ). At 0 this is 15
                        // pixels below the centre, on the side opposite the upward wedge. Below 1°
                        // the text stays centred.
                        if (diff > 1)
                        {
                            double angleRad = newAngle2D * Math.PI / 180;
                            double cosTheta = Math.Cos(angleRad);
                            double sinTheta = Math.Sin(angleRad);
                            Vector v3 = new Vector(0, 15);
                            offsetX = (float)(cosTheta * v3.X - sinTheta * v3.Y);
                            offsetY = (float)(sinTheta * v3.X + cosTheta * v3.Y);
                        }

                        // The text box is centred on the dial centre plus the offset.
                        g.DrawString(diffText, _fontArialGross, Brushes.White, _offsetEllipse + ellipsenLeft - sizeGradText.Width / 2 + ellipsenDurchmesser / 2 + offsetX, _offsetEllipse + ellipsenTop - sizeGradText.Height / 2 + ellipsenDurchmesser / 2 + offsetY);
                    }
                    else
                    {
                        // Vertical pipe case: the same comparison, but it projects onto the YZ
                        // plane and turns about the X axis by +newAngleY.
                        Vector3D lookDirection = kameraRenvenoHD.CurrentLookDirection;

                        //project onto yz plane
                        Vector project = new Vector(_currentPipeDirection.Value.Y, _currentPipeDirection.Value.Z);
                        project.Normalize();

                        double newAngleY = Math.Atan2(project.X, project.Y) * 180 / Math.PI;
                        newAngleY -= 180;

                        Matrix3D matX3D = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(1, 0, 0), newAngleY)).Value;

                        Vector3D newPipeDirection = matX3D.Transform(_currentPipeDirection.Value);
                        Vector3D newLookDirection = matX3D.Transform(lookDirection);

                        Vector newPipeDirection2D = new Vector(newLookDirection.X, newLookDirection.Y);
                        Vector newLookDirection2D = new Vector(newPipeDirection.X, newPipeDirection.Y);

                        double diffToAngle2D = newPipeDirection2D.X - newLookDirection2D.X;
                        double diffToAngle2Dy = newPipeDirection2D.Y - newLookDirection2D.Y;
                        double newAngle2D = Math.Atan2(diffToAngle2D, diffToAngle2Dy) * 180 / Math.PI;

                        // When the pipe's Y is positive the angle is mirrored, for example 30
                        // becomes -210.
                        if (_currentPipeDirection.Value.Y > 0)
                        {
                            newAngle2D += 180;
                            newAngle2D *= -1;
                        }

                        double diff = Vector3D.AngleBetween(lookDirection, _currentPipeDirection.Value);
                        string diffText = diff.ToString("#0°");
                        SizeF sizeGradText = g.MeasureString(diffText, _fontArialGross);

                        // GradText (Winkelbogen)
                        if (diff > 0.01)
                        {
                            // Same centring and wedge geometry as the horizontal case; this is
                            // drawn under the dial rotation from the start of the method.
                            double left = 55 - diff / 2 + ellipsenLeft;
                            double top = 55 - diff / 2 + ellipsenTop;

                            using (var pieBrush = new SolidBrush(Color.FromArgb(255, 173, 255, 47)))
                                g.FillPie(pieBrush, (float)left, (float)top, (float)diff, (float)diff, (float)newAngle2D - 15 - 90, 30);
                        }

                        // GradText
                        float offsetX = 0;
                        // Same 15-pixel offset opposite the wedge as in the horizontal case.
                        float offsetY = 0;

                        if (diff > 1)
                        {
                            double angleRad = newAngle2D * Math.PI / 180;
                            double cosTheta = Math.Cos(angleRad);
                            double sinTheta = Math.Sin(angleRad);
                            Vector v3 = new Vector(0, 15);
                            offsetX = (float)(cosTheta * v3.X - sinTheta * v3.Y);
                            offsetY = (float)(sinTheta * v3.X + cosTheta * v3.Y);
                        }

                        float gradTextLeft = _offsetEllipse + ellipsenLeft + ellipsenDurchmesser / 2 + offsetX;
                        float gradTextTop = _offsetEllipse + ellipsenTop + ellipsenDurchmesser / 2 + offsetY;
                        // Counter-rotates about the text's own centre by -PlanVerdrehung. This
                        // cancels the dial rotation, so the digits stay upright while their
                        // position follows the rotated dial.
                        g.TranslateTransform((float)gradTextLeft, (float)gradTextTop);
                        g.RotateTransform((float)-kameraRenvenoHD.PlanVerdrehung);
                        g.TranslateTransform((float)-gradTextLeft, (float)-gradTextTop);

                        g.DrawString(diffText, _fontArialGross, Brushes.White, gradTextLeft - sizeGradText.Width / 2, gradTextTop - sizeGradText.Height / 2);
                    }
                }
                else if (fahrwagenRenvenoHD != null && _currentPipeDirection.HasValue)
                {
                    // Same computation as the horizontal camera case, using the carriage's look
                    // direction and with no dial rotation.
                    Vector3D lookDirection = fahrwagenRenvenoHD.CurrentLookDirection;

                    //project onto xz plane
                    Vector project = new Vector(_currentPipeDirection.Value.X, _currentPipeDirection.Value.Z);
                    project.Normalize();

                    double newAngleY = Math.Atan2(project.X, project.Y) * 180 / Math.PI;
                    newAngleY -= 180;

                    Matrix3D matY3D = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), -newAngleY)).Value;
                    
                    Vector3D newPipeDirection = matY3D.Transform(_currentPipeDirection.Value);
                    Vector3D newLookDirection = matY3D.Transform(lookDirection);

                    Vector newPipeDirection2D = new Vector(newLookDirection.X, newLookDirection.Y);
                    Vector newLookDirection2D = new Vector(newPipeDirection.X, newPipeDirection.Y);

                    double diffToAngle2D = newPipeDirection2D.X - newLookDirection2D.X;
                    double diffToAngle2Dy = newPipeDirection2D.Y - newLookDirection2D.Y;
                    double newAngle2D = Math.Atan2(diffToAngle2D, diffToAngle2Dy) * 180 / Math.PI;

                    double diff = Vector3D.AngleBetween(lookDirection, _currentPipeDirection.Value);
                    string diffText = diff.ToString("#0°");
                    SizeF sizeGradText = g.MeasureString(diffText, _fontArialGross);

                    if (diff > 0.01)
                    {
                        double left = 55 - diff / 2 + ellipsenLeft;
                        double top = 55 - diff / 2 + ellipsenTop;

                        using (var pieBrush = new SolidBrush(Color.FromArgb(255, 173, 255, 47)))
                            g.FillPie(pieBrush, (float)left, (float)top, (float)diff, (float)diff, (float)newAngle2D - 15 - 90, 30);
                    }

                    // GradText
                    float offsetX = 0;
                    float offsetY = 0;

                    if (diff > 1)
                    {
                        double angleRad = newAngle2D * Math.PI / 180;
                        double cosTheta = Math.Cos(angleRad);
                        double sinTheta = Math.Sin(angleRad);
                        Vector v3 = new Vector(0, 15);
                        offsetX = (float)(cosTheta * v3.X - sinTheta * v3.Y);
                        offsetY = (float)(sinTheta * v3.X + cosTheta * v3.Y);
                    }

                    g.DrawString(diffText, _fontArialGross, Brushes.White, _offsetEllipse + ellipsenLeft - sizeGradText.Width / 2 + ellipsenDurchmesser / 2 + offsetX, _offsetEllipse + ellipsenTop - sizeGradText.Height / 2 + ellipsenDurchmesser / 2 + offsetY);
                }
                else
                {
                    // Entered whenever KameraSchwenkPos is set; otherwise the CamFlex, K50 and
                    // swivel-head types are tried in turn.
                    if (KameraSchwenkPos != null ||
                    (KameraSchwenkPos != null && Math.Abs(KameraSchwenkPos.SchwenkWinkel - 0.0) > EPSILON))
                    {
                        KameraRenvenoK60HD kameraRenvenoK60HD = KameraRenveno as KameraRenvenoK60HD;
                        // Only a K60HD in normal mode uses the X/Y joystick-style offset; any
                        // other camera falls to the pan/tilt wedge.
                        if (kameraRenvenoK60HD != null && kameraRenvenoK60HD.IsNormal)
                        {
                            // The wedge diameter is capped at 70 pixels.
                            float radius = ellipsenDurchmesser - 20f;

                            double newX;
                            double newY;

                            // The live hold-mode position is preferred while hold mode is active;
                            // otherwise the last X/Y values are used.
                            if (kameraRenvenoK60HD.KameraHaltebetriebMove != null && kameraRenvenoK60HD.KameraHaltebetriebMove.IsActive)
                            {
                                newX = kameraRenvenoK60HD.KameraHaltebetriebMove.AktHalteBetriebX;
                                newY = kameraRenvenoK60HD.KameraHaltebetriebMove.AktHalteBetriebY;
                            }
                            else
                            {
                                newX = kameraRenvenoK60HD.LastX;
                                newY = kameraRenvenoK60HD.LastY;
                            }

                            // Y is negated because GDI+ angles run clockwise with Y pointing down.
                            // So (0,10) gives -90 and a wedge pointing up, and (10,0) gives 0 and
                            // points right. The diameter is the offset length.
                            float newAngle = (float)(Math.Atan2(-newY, newX) * 180 / Math.PI);
                            float diff = (float)Math.Sqrt((newX * newX) + (newY * newY));

                            // A zero offset draws no wedge.
                            if (Math.Abs(diff - 0.0) > EPSILON)
                            {
                                float newStart = newAngle - 15;
                                float fact = 1;
                                // Offsets beyond the radius are scaled down to it, for example 140
                                // gives fact 2 and a diameter of 70; smaller offsets are
                                // unchanged.
                                if (diff > radius)
                                {
                                    fact = diff / radius;
                                }

                                diff /= fact;

                                float left = 55 - diff / 2 + ellipsenLeft;
                                float top = 55 - diff / 2 + ellipsenTop;
                                float width = 1f * diff;
                                float height = 1f * diff;

                                g.FillPie(Brushes.White, left, top, width, height, newStart, 30);
                            }
                        }
                        else
                        {
                            // Half the pan angle becomes the pie radius, and the direction is
                            // DrehWinkel - 360.
                            float angle = (float)(KameraSchwenkPos.SchwenkWinkel / 2d);

                            float newAngle = (float)(360d - KameraSchwenkPos.DrehWinkel);
                            newAngle *= -1;

                            // A carriage camera replaces these with its own tilt and turn; the -90
                            // makes a turn of 0 point up.
                            FahrwagenRenvenoHD fahrwagenRenvenoHD1 = KameraRenveno as FahrwagenRenvenoHD;
                            if (fahrwagenRenvenoHD1 != null)
                            {
                                angle = (float)(fahrwagenRenvenoHD1.KippWinkelGradOhneHubIst / 2d);
                                newAngle = (float)fahrwagenRenvenoHD1.DrehWinkelGradOhneHubIst - 90;
                            }

                            // A negative tilt moves the wedge to the opposite side, for example
                            // -40 gives radius 20 and a direction reduced by 180.
                            if (angle < 0)
                            {
                                angle = Math.Abs(angle);
                                newAngle -= 180;
                            }
                            float newStart = newAngle - 15;
                            float size = angle * 2;
                            // Keeps the pie at least 1 pixel across when the tilt is zero.
                            if (size <= 0)
                                size = 1;

                            // A box at 55-angle with size 2·angle centres the pie on the dial
                            // centre.
                            g.FillPie(Brushes.White, 55 - angle + ellipsenLeft, 55 - angle + ellipsenTop, size, size, newStart, 30);
                            if (_showGradText)
                            {
                                // The label shows the pan angle, or the carriage tilt when a
                                // carriage camera is present.
                                string text = KameraSchwenkPos.SchwenkWinkel.ToString("#0°");
                                FahrwagenRenvenoHD fahrwagenRenvenoHD2 = KameraRenveno as FahrwagenRenvenoHD;
                                if (fahrwagenRenvenoHD2 != null)
                                {
                                    text = fahrwagenRenvenoHD2.KippWinkelGradOhneHubIst.ToString("#0°");
                                }
                                // Left-pads the label to four characters, so "5°" becomes "  5°";
                                // longer texts get no padding.
                                int padding = 4 - text.Length;
                                for (int i = 0; i < padding; i++)
                                    text = " " + text;
                                // A 45×25 box at left+33 and top+45 sits behind the text so it
                                // stays readable over the video.
                                g.FillRectangle(_background, ellipsenLeft + 33, 55 - _offsetEllipse + ellipsenTop, 45, 25);
                                g.DrawString(text, _fontArialGross, Brushes.White, ellipsenLeft + 36, 55 - _offsetEllipse + ellipsenTop);
                            }
                        }
                    }
                    else if (KameraRenveno is KameraRenvenoCamFlexHD)
                    {
                        // CamFlexHD uses a 90-pixel cap instead of 70.
                        KameraRenvenoCamFlexHD camFlexRenveno = KameraRenveno as KameraRenvenoCamFlexHD;

                        float radius = ellipsenDurchmesser;

                        // Hold mode counts here only if the CamFlexHD property also reports
                        // IsSchwenkbetrieb; the wedge is then built from X/Y exactly as in the K60
                        // branch.
                        if (camFlexRenveno.KameraHaltebetriebMove != null && camFlexRenveno.KameraHaltebetriebMove.IsActive && CamFlexHD.IsSchwenkbetrieb)
                        {
                            double newX = camFlexRenveno.KameraHaltebetriebMove.AktHalteBetriebX;
                            double newY = camFlexRenveno.KameraHaltebetriebMove.AktHalteBetriebY;

                            float newAngle = (float)(Math.Atan2(-newY, newX) * 180 / Math.PI);
                            float diff = (float)Math.Sqrt((newX * newX) + (newY * newY));

                            if (Math.Abs(diff - 0.0) > EPSILON)
                            {
                                float fact = 1;
                                if (diff > radius)
                                {
                                    fact = diff / radius;
                                }

                                diff /= fact;

                                float newStart = newAngle - 15;

                                float left = 55 - diff / 2 + ellipsenLeft;
                                float top = 55 - diff / 2 + ellipsenTop;
                                float width = 1f * diff;
                                float height = 1f * diff;

                                g.FillPie(Brushes.White, left, top, width, height, newStart, 30);
                            }
                        }
                        else
                        {
                            // A zero Winkel draws nothing.
                            if (Math.Abs(camFlexRenveno.Winkel - 0.0) > EPSILON)
                            {
                                camFlexRenveno.Winkel *= 1;

                                double wink = camFlexRenveno.BlickWinkel;

                                // BlickWinkel is mirrored into a start angle: -30 gives 30, and 30
                                // gives 330.
                                if (camFlexRenveno.BlickWinkel <= 0)
                                {
                                    wink = Math.Abs(camFlexRenveno.BlickWinkel);
                                }
                                else
                                {
                                    wink = (180 - camFlexRenveno.BlickWinkel) + 180;
                                }

                                double newStart = wink - 15;

                                // Winkel sets the wedge diameter in pixels, centred on the dial
                                // centre, with a minimum of 1.
                                float left = (float)(55 - camFlexRenveno.Winkel / 2 + ellipsenLeft);
                                float top = (float)(55 - camFlexRenveno.Winkel / 2 + ellipsenTop);
                                float size = (float)camFlexRenveno.Winkel;
                                if (size <= 0)
                                    size = 1;

                                g.FillPie(Brushes.White, left, top, size, size, (float)newStart, 30);
                            }
                        }
                    }
                    else if (KameraRenveno is KameraRenvenoCamFlex)
                    {
                        // Same wedge as the CamFlexHD case without hold mode.
                        KameraRenvenoCamFlex KameraRenvenoCamFlex = KameraRenveno as KameraRenvenoCamFlex;
                        if (Math.Abs(KameraRenvenoCamFlex.Winkel - 0.0) > EPSILON)
                        {
                            KameraRenvenoCamFlex.Winkel *= 1;

                            double wink = KameraRenvenoCamFlex.BlickWinkel;

                            if (KameraRenvenoCamFlex.BlickWinkel <= 0)
                            {
                                wink = Math.Abs(KameraRenvenoCamFlex.BlickWinkel);
                            }
                            else
                            {
                                wink = (180 - KameraRenvenoCamFlex.BlickWinkel) + 180;
                            }

                            double newStart = wink - 15;

                            float left = (float)(55 - KameraRenvenoCamFlex.Winkel / 2 + ellipsenLeft);
                            float top = (float)(55 - KameraRenvenoCamFlex.Winkel / 2 + ellipsenTop);
                            float size = (float)KameraRenvenoCamFlex.Winkel;
                            if (size <= 0)
                                size = 1;

                            g.FillPie(Brushes.White, left, top, size, size, (float)newStart, 30);
                        }
                    }
                    else if (KameraRenveno is KameraRenvenoK50HD)
                    {
                        // The shift in degrees sets the wedge diameter, and the shift direction
                        // turned by -90 sets where it points.
                        KameraRenvenoK50HD kameraRenvenoK50HD = (KameraRenvenoK50HD)KameraRenveno;
                        double shiftGrad = kameraRenvenoK50HD.IstShiftGrad;
                        double left = 55 - shiftGrad / 2 + ellipsenLeft;
                        double top = 55 - shiftGrad / 2 + ellipsenTop;
                        double size = shiftGrad;

                        // Start = direction - 105 with a 30° sweep, so a direction of 0 points up.
                        double newStart = kameraRenvenoK50HD.BildShiftRichtungsWinkelGrad;
                        newStart -= 90;
                        newStart -= 15;

                        // A shift of magnitude 1 or less is drawn 1 pixel across.
                        if (Math.Abs(size) <= 1)
                            size = 1;

                        g.FillPie(Brushes.White, (float)left, (float)top, (float)size, (float)size, (float)newStart, 30);
                    }
                    else // KameraRenveno is KameraRenvenoSchwenkkopfHD
                    {
                        // Swivel head: it uses the OSD turn and tilt values directly.
                        KameraRenvenoSchwenkkopfHD kameraRenvenoSchwenkkopfHD = KameraRenveno as KameraRenvenoSchwenkkopfHD;
                        if (kameraRenvenoSchwenkkopfHD != null)
                        {
                            float newAngle = kameraRenvenoSchwenkkopfHD.OsdDrehWinkelGrad;
                            float kippWinkel = kameraRenvenoSchwenkkopfHD.OsdKippWinkelGrad;

                            // Tilts of zero or below draw no wedge.
                            if (kippWinkel > 0)
                            {
                                // In a vertical pipe the current image rotation is taken off the
                                // turn angle.
                                if (kameraRenvenoSchwenkkopfHD.IsInFallRohr)
                                {
                                    //analog zu den OsdSchwenkkopfInfos... (dort wird eigentlich das Bild gedreht, und im OSD der snake)
                                    newAngle -= kameraRenvenoSchwenkkopfHD.BildRotationCurrent;
                                }

                                float left = 55 - kippWinkel / 2 + ellipsenLeft;
                                float top = 55 - kippWinkel / 2 + ellipsenTop;
                                float width = 1f * kippWinkel;
                                float height = 1f * kippWinkel;

                                //Osd physikalisch unten (in 10Uhr Position - das ist die Kameraposition ohne Rotation)
                                //newAngle -= 90: Osd == ähnlich zur Rollachse unten
                                //       Sonst:Osd == ähnlich zur Schwenkachse

                                g.FillPie(Brushes.White, left, top, width, height, newAngle - 15 - 90, 30);
                            }
                        }
                    }
                }

                // Restores the saved transform so the dial and text rotations do not carry over to
                // other overlays drawn with the same Graphics.
                g.Transform = backupMtx;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                if (backupMtx != null)
                {
                    g.Transform = backupMtx;
                    backupMtx.Dispose();
                }
            }
        }

        /// <summary>
        /// Converts degrees to radians and rotates counter-clockwise in maths axes, for example
        /// (1,0) by 90 gives (0,1).
        /// </summary>
        private Vector Rotate(Vector v, double degrees)
        {
            return RotateRadians(v, degrees * DegToRad);
        }

        // Rotate v by angle radians, and return the result
        private Vector RotateRadians(Vector v, double radians)
        {
            // |cosθ  −sinθ| |x|   |xcosθ - ysinθ|
            // |sinθ   cosθ| |y| = |xsinθ + ycosθ|
            double cosTheta = Math.Cos(radians);
            // Standard 2D rotation matrix applied to v.
            double sinTheta = Math.Sin(radians);

            return new Vector((cosTheta * v.X - sinTheta * v.Y),
                         (sinTheta * v.X + cosTheta * v.Y));
        }

        /// <summary>
        /// Liefert oder setzt den Winkel, optional den BlickWinkel
        /// </summary>
        public IKameraSchwenkPos KameraSchwenkPos { get; set; }

        public KameraRenveno KameraRenveno { get; internal set; }

        /// <summary>
        /// Read in Zeichne for IsEntlasten, which hides the dial, and for IsSchwenkbetrieb, which
        /// gates hold mode.
        /// </summary>
        public KameraRenvenoCamFlexHD CamFlexHD
        {
            get
            {
                return _camFlexHD;
            }
            set
            {
                _camFlexHD = value;
            }
        }

        /// <summary>
        /// Null turns off the vector branches; the next Zeichne then uses the fallback indicators.
        /// </summary>
        internal void SetCurrentPipeDirection(Vector3D? vector3D)
        {
            if (_currentPipeDirection != vector3D)
            {
                _currentPipeDirection = vector3D;
            }
        }
    }
}
