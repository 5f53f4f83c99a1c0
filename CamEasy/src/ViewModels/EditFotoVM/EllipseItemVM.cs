/*
 * Keeps an ellipse drawn between two corner points and converts them into the top-left position
 * and size that a bound element needs. Both SetPoint methods store their corner and recompute X,
 * Y, Width and Height, so the corners may be given in any order.
 */
using System;
using System.Windows;
using Point = System.Windows.Point;

namespace CamEasy.ViewModels.EditFotoVM
{
    public class EllipseItemVM : DrawItemVM
    {
        private double _x1;

        /// <summary>
        /// Left edge computed by UpdatePositionSize; its setter is public, but the next SetPoint
        /// call overwrites any value assigned from outside, as it does for Y.
        /// </summary>
        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
                NotifyOfPropertyChange(nameof(X));
            }
        }

        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                NotifyOfPropertyChange(nameof(Y));
            }
        }

        public double X1
        {
            get { return _x1; }
            private set
            {
                _x1 = value;
                NotifyOfPropertyChange(nameof(X1));
            }
        }

        private double _x2;

        public double X2
        {
            get { return _x2; }
            private set
            {
                _x2 = value;
                NotifyOfPropertyChange(nameof(X2));
            }
        }

        private double _y1;

        public double Y1
        {
            get { return _y1; }
            private set
            {
                _y1 = value;
                NotifyOfPropertyChange(nameof(Y1));
            }
        }

        private double _y2;
        private double _width;
        private double _height;
        private double _x;
        private double _y;

        public double Y2
        {
            get { return _y2; }
            private set
            {
                _y2 = value;
                NotifyOfPropertyChange(nameof(Y2));
            }
        }

        public double Width
        {
            get { return _width; }
            private set
            {
                _width = value;
                NotifyOfPropertyChange(nameof(Width));
            }
        }

        public double Height
        {
            get { return _height; }
            private set
            {
                _height = value;
                NotifyOfPropertyChange(nameof(Height));
            }
        }

        public override void SetPoint1(Point point)
        {
            X1 = point.X;
            Y1 = point.Y;

            UpdatePositionSize();
        }

        public override void SetPoint2(Point point)
        {
            X2 = point.X;
            Y2 = point.Y;

            UpdatePositionSize();
        }

        /// <summary>
        /// X and Y take the smaller coordinate of the two corners, and Width and Height their
        /// distance: corners (50, 80) and (20, 100) give X = 20, Y = 80, Width = 30, Height = 20.
        /// Until SetPoint2 is first called, X2 and Y2 are still 0, so the box spans from the origin
        /// to the first point.
        /// </summary>
        private void UpdatePositionSize()
        {
            if (X2 > X1)
            {
                X = X1;
            }
            else
            {
                X = X2;
            }
            if (Y2 > Y1)
            {
                Y = Y1;
            }
            else
            {
                Y = Y2;
            }

            Width = Math.Abs(X2 - X1);
            Height = Math.Abs(Y2 - Y1);
        }
    }
}
