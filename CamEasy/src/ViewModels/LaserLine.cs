/*
 * Turns an angle in degrees and a length into the start and end points of a line, exposed as
 * WPF-bindable properties. The constructor stores the angle and length and computes the points
 * once. Setting Scale computes them again. Each point setter raises PropertyChanged only when its
 * value actually changes. The offsets are read only during a computation, so a new offset appears
 * only after the next Scale change.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace CamEasy.ViewModels
{
    public class LaserLine : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Only BerechnePunkt writes the four coordinates; their setters are private.
        /// </summary>
        public double X1
        {
            get
            {
                return _x1;
            }
            private set
            {
                // The exact comparison skips the event when a computation gives the same
                // coordinate again.
                if (_x1 != value)
                {
                    _x1 = value;
                    OnPropertyChanged("X1");
                }
            }
        }

        public double X2
        {
            get
            {
                return _x2;
            }
            private set
            {
                if (_x2 != value)
                {
                    _x2 = value;
                    OnPropertyChanged("X2");
                }
            }
        }

        public double Y1
        {
            get
            {
                return _y1;
            }
            private set
            {
                if (_y1 != value)
                {
                    _y1 = value;
                    OnPropertyChanged("Y1");
                }
            }
        }

        public double Y2
        {
            get
            {
                return _y2;
            }
            private set
            {
                if (_y2 != value)
                {
                    _y2 = value;
                    OnPropertyChanged("Y2");
                }
            }
        }

        /// <summary>
        /// Stored from the constructor's int argument; nothing shown here reads it.
        /// </summary>
        public double Pixel
        {
            get;
            private set;
        }

        #region Read only Properties
        double _scale = 1.0;
        public double Scale
        {
            get
            {
                return this._scale;
            }
            // Computes the points again even when the value is unchanged. This is the only setter
            // here that does so.
            internal set
            {
                this._scale = value;
                BerechnePunkt();
            }
        }

        public double OffsetX
        {
            get;
            internal set;
        }

        public double OffsetY
        {
            get;
            internal set;
        }
        #endregion


        #region Events
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// winkel is in degrees. If länge is zero or less, all four points stay at 0.
        /// </summary>
        public LaserLine(double winkel, double länge, int pixel)
        {
            _winkel = winkel;
            _länge = länge;
            Pixel = pixel;
            BerechnePunkt();

        }

        private double _winkel = 0.0;
        private double _länge = 0.0;
        private double _x1 = 0.0;
        private double _x2 = 0.0;
        private double _y1 = 0.0;
        private double _y2 = 0.0;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this,
                new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }



        private void BerechnePunkt()
        {
            if (_länge > 0)
            {
                double l = _länge * Scale;
                X1 = 0;
                Y1 = 0;

                // These cosine and sine values are replaced by the rotated points below.
                X2 = Math.Cos(_winkel / 180*Math.PI) * l;
                Y2 = Math.Sin(_winkel / 180*Math.PI) * l;

                // The end point lies at the scaled length l and the start point at a fixed 30,
                // both 3.5 above the axis. Both are then rotated by winkel degrees about the
                // origin. For example, winkel 90, länge 100 and Scale 2 give a start of (3.5, 30)
                // and an end of (3.5, 200) before offsets.
                Point ur = new Point(l, -3.5);
                RotateTransform t1 = new RotateTransform(_winkel);
                Point ur2 = t1.Transform(ur);

                Point fo = new Point(30, -3.5);
                Point fo2 = t1.Transform(fo);

                // The offsets are multiplied by Scale, so they are in the same unscaled units as
                // länge.
                X1 = fo2.X + (OffsetX * Scale);
                Y1 = fo2.Y + (OffsetY * Scale);

                X2 = ur2.X + (OffsetX * Scale);
                Y2 = ur2.Y + (OffsetY * Scale);
            }
        }
    }
}
