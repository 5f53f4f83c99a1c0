/*
 * Stores an arrow's start and end for drawing on a photo: SetPoint1 fills X1 and Y1, SetPoint2
 * fills X2 and Y2, and each assignment raises a change notification so a bound shape redraws.
 */
using Point = System.Windows.Point;

namespace CamEasy.ViewModels.EditFotoVM
{
    public class ArrowItemVM : DrawItemVM
    {
        private double _x1;

        public double X1
        {
            get { return _x1; }
            // Notifies on every assignment, even of the same value; X values can only be set
            // through SetPoint1 and SetPoint2, while the Y setters are public.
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
            set
            {
                _y1 = value;
                NotifyOfPropertyChange(nameof(Y1));
            }
        }
        
        private double _y2;

        public double Y2
        {
            get { return _y2; }
            set
            {
                _y2 = value;
                NotifyOfPropertyChange(nameof(Y2));
            }
        }

        public override void SetPoint1(Point point)
        {
            X1 = point.X;
            Y1 = point.Y;
        }

        public override void SetPoint2(Point point)
        {
            X2 = point.X;
            Y2 = point.Y;
        }
    }
}
