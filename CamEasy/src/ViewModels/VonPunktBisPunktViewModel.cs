/*
 * Handles mouse input on the shapes of a clock face: Path segments and centre Ellipses. A press
 * clears the highlight of every earlier selected shape, highlights the pressed one and raises
 * UhrzeitChanged with the integer in its Tag. When MultiSelektErlaubt is set, dragging with the
 * left button adds further Paths and a release raises UhrzeitMouseUp. The two lists hold the
 * highlighted shapes, so the next press can clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CamEasy.Helpers;

namespace CamEasy.ViewModels
{
    public class VonPunktBisPunktViewModel : PropertyChangedHelper
    {
        public bool MultiSelectErlaubt { get; set; }
        /// <summary>
        /// Highlighted shapes, kept so that the next press can reset their fill to transparent.
        /// </summary>
        private List<Path> _lastPaths;
        private List<Ellipse> _lastEllipses;

        public event Action<int> UhrzeitChanged;
        public event Action<int> UhrzeitMouseUp;
        
        public VonPunktBisPunktViewModel()
        {
            _lastPaths = new List<Path>();
            _lastEllipses = new List<Ellipse>();
        }

        /// <summary>
        /// Both lists are cleared, so pressing a segment also removes a centre selection. Tags that
        /// do not parse as integers still get highlighted but raise no event.
        /// </summary>
        public void UhrMouseDown(Path p, MouseButtonEventArgs mbea)
        {
            if (_lastPaths != null)
            {
                foreach (var path in _lastPaths)
                {
                    path.Fill = Brushes.Transparent;
                }

                foreach (var ellipse in _lastEllipses)
                {
                    ellipse.Fill = Brushes.Transparent;
                }

                _lastEllipses.Clear();
                _lastPaths.Clear();
            }

            if (p != null)
            {
                p.Fill = (System.Windows.Media.SolidColorBrush)App.Current.Resources["Brush_Renveno"];
                if (Int32.TryParse(p.Tag.ToString(), out var uhrzeit))
                {
                    UhrzeitChanged?.Invoke(uhrzeit);
                }
            }

            if (!_lastPaths.Contains(p))
            {
                _lastPaths.Add(p);
            }
        }

        /// <summary>
        /// Extends the selection while dragging, but only when no centre ellipse is selected; it
        /// raises no event.
        /// </summary>
        public void UhrMouseEnter(Path p, MouseEventArgs mea)
        {
            if (mea.LeftButton == MouseButtonState.Pressed && MultiSelectErlaubt && !_lastEllipses.Any())
            {
                if (p != null)
                {
                    p.Fill = (System.Windows.Media.SolidColorBrush)App.Current.Resources["Brush_Renveno"];
                    if (!_lastPaths.Contains(p))
                    {
                        _lastPaths.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Reports the Tag of the segment where the button was released; nothing happens when
        /// MultiSelectErlaubt is off.
        /// </summary>
        public void UhrMouseUp(Path p, MouseEventArgs mea)
        {
            if (mea.LeftButton == MouseButtonState.Released && MultiSelectErlaubt)
            {
                if (p != null)
                {
                    if (Int32.TryParse(p.Tag.ToString(), out var uhrzeit))
                    {
                        UhrzeitMouseUp?.Invoke(uhrzeit);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors UhrMouseDown for the centre ellipse and likewise clears any segment selection.
        /// </summary>
        public void UhrMitteMouseDown(Ellipse p, MouseButtonEventArgs mbea)
        {
            if (_lastEllipses != null)
            {
                foreach (var ellipse in _lastEllipses)
                {
                    ellipse.Fill = Brushes.Transparent;
                }

                foreach (var path in _lastPaths)
                {
                    path.Fill = Brushes.Transparent;
                }

                _lastPaths.Clear();
                _lastEllipses.Clear();
            }

            if (p != null)
            {
                p.Fill = (System.Windows.Media.SolidColorBrush)App.Current.Resources["Brush_Renveno"];
                if (Int32.TryParse(p.Tag.ToString(), out var uhrzeit))
                {
                    UhrzeitChanged?.Invoke(uhrzeit);
                }
            }

            if (!_lastEllipses.Contains(p))
            {
                _lastEllipses.Add(p);
            }
        }
    }
}
