/*
 * Basis der Views zu ScreenWithOverlay: legt über den in XAML geschriebenen Inhalt eine Ebene, die
 * das ActiveItem (Overlay) des View-Models zeigt, solange IsOverlayVisible gilt, mit der
 * Rahmenbreite OverlayRandBreite.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CamEasy.UserControls
{
    public class UserControlWithOverlay : UserControl
    {
        /// <summary>
        /// Takes over the control's own Content; the XAML content is moved into _inhalt, which lies
        /// under the overlay layer.
        /// </summary>
        private readonly Grid _grid = new Grid();
        private readonly ContentControl _inhalt = new ContentControl { Focusable = false, IsTabStop = false };
        private bool _setzeInhalt;

        public UserControlWithOverlay()
        {
            var overlayInhalt = new ContentControl
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            overlayInhalt.SetBinding(Caliburn.Micro.View.ModelProperty, new Binding("ActiveItem"));

            var rahmen = new Border
            {
                Child = overlayInhalt,
                BorderBrush = Brushes.Gray,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            rahmen.SetBinding(Border.BorderThicknessProperty, new Binding("OverlayRandBreite"));

            // Alpha 0x80 makes the black backdrop about half transparent, so it dims the content
            // beneath it.
            var overlay = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            overlay.Children.Add(rahmen);
            // These bindings name no source, so they resolve against the inherited DataContext;
            // FallbackValue keeps the overlay collapsed when IsOverlayVisible cannot be resolved
            // there.
            overlay.SetBinding(UIElement.VisibilityProperty, new Binding("IsOverlayVisible") { Converter = new BooleanToVisibilityConverter(), FallbackValue = Visibility.Collapsed });

            _grid.Children.Add(_inhalt);
            // Added after _inhalt, so the overlay is drawn on top of it.
            _grid.Children.Add(overlay);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // Setting Content to _grid re-enters this method; the flag and the _grid check stop
            // that call from wrapping the grid again.
            if (_setzeInhalt || newContent == _grid)
            {
                return;
            }

            _setzeInhalt = true;
            // _grid must become Content first, because that releases newContent from this control.
            // A WPF element can have only one logical parent, so only then may _inhalt take it.
            Content = _grid;
            _inhalt.Content = newContent;
            _setzeInhalt = false;
        }
    }
}
