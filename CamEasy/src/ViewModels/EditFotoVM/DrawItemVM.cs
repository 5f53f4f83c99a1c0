/*
 * Base for shapes drawn onto a photo: each shape is defined by two points passed in by the drawing
 * code and has a stroke width and brush, 3 and red by default, with a notification raised on every
 * assignment.
 */
using System.Windows.Media;
using Caliburn.Micro;
using Point = System.Windows.Point;

namespace CamEasy.ViewModels.EditFotoVM
{
    public abstract class DrawItemVM : PropertyChangedBase
    {
        private double _strokeThickness = 3;
        private Brush _strokeBrush = Brushes.Red;

        /// <summary>
        /// SetPoint1 receives the first point of a shape and SetPoint2 the second; each subclass
        /// decides how the two define its shape.
        /// </summary>
        public abstract void SetPoint1(Point point);

        public abstract void SetPoint2(Point point);

        public double StrokeThickness
        {
	        get { return _strokeThickness; }
	        set
	        {
		        _strokeThickness = value;
		        NotifyOfPropertyChange(nameof(StrokeThickness));
	        }
        }

        public Brush StrokeBrush
        {
	        get { return _strokeBrush; }
	        set
	        {
		        _strokeBrush = value;
		        NotifyOfPropertyChange(nameof(StrokeBrush));
	        }
        }
    }
}
