/*
 * Farbauswahl-Dialog des UCColorPicker: beginnt bei StartingColor, die Farbe wird mit drei
 * Reglern (Rot, Grün, Blau) gewählt und in einer Fläche gezeigt; OK liefert sie in SelectedColor
 * (ShowDialog true), Abbrechen lässt sie verworfen (false).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CamEasy.Allgemein
{
    /// <summary>
    /// The whole layout is built in code: a preview border, three 0–255 sliders and a button row,
    /// stacked vertically. The sliders update the preview as they move, and only OK copies the
    /// composed color out.
    /// </summary>
    public class ColorPickerDialog : Window
    {
        private readonly Slider _rot = NeuerRegler();
        private readonly Slider _grün = NeuerRegler();
        private readonly Slider _blau = NeuerRegler();
        private readonly Border _vorschau = new Border { Height = 60, Margin = new Thickness(0, 0, 0, 8) };
        private Color _startingColor;

        public ColorPickerDialog()
        {
            Title = "Farbe";
            Width = 320;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(4) };
            ok.Click += (s, e) =>
            {
                // The sliders are read when OK is clicked. Setting DialogResult to true closes the
                // dialog and makes ShowDialog return true.
                SelectedColor = AktuelleFarbe();
                DialogResult = true;
            };
            // IsCancel closes the dialog with a false result and leaves SelectedColor at whatever
            // StartingColor last set.
            var abbrechen = new Button { Content = "Abbrechen", IsCancel = true, Width = 80, Margin = new Thickness(4) };

            var knöpfe = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            knöpfe.Children.Add(ok);
            knöpfe.Children.Add(abbrechen);

            var inhalt = new StackPanel { Margin = new Thickness(10) };
            inhalt.Children.Add(_vorschau);
            inhalt.Children.Add(_rot);
            inhalt.Children.Add(_grün);
            inhalt.Children.Add(_blau);
            inhalt.Children.Add(knöpfe);
            Content = inhalt;

            // These handlers are attached after the sliders exist, so slider changes made later by
            // the StartingColor setter also repaint the preview.
            _rot.ValueChanged += (s, e) => ZeigeFarbe();
            _grün.ValueChanged += (s, e) => ZeigeFarbe();
            _blau.ValueChanged += (s, e) => ZeigeFarbe();
        }

        public Color StartingColor
        {
            get { return _startingColor; }
            set
            {
                _startingColor = value;
                // SelectedColor is reset here too, so cancelling yields the starting color. The
                // explicit ZeigeFarbe call covers the case where a slider already holds the new
                // value and raises no ValueChanged.
                SelectedColor = value;
                _rot.Value = value.R;
                _grün.Value = value.G;
                _blau.Value = value.B;
                ZeigeFarbe();
            }
        }

        public Color SelectedColor { get; private set; }

        private static Slider NeuerRegler()
        {
            // Snapping to ticks of 1 keeps the values whole, so the byte casts in AktuelleFarbe
            // lose nothing.
            return new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, Margin = new Thickness(0, 2, 0, 2) };
        }

        private Color AktuelleFarbe()
        {
            // Alpha comes from the starting color, but an alpha of 0 is replaced by 255. For
            // example, a start with A 0 and sliders at 16, 32 and 48 gives opaque ARGB 255, 16,
            // 32, 48.
            return Color.FromArgb(_startingColor.A == 0 ? (byte)255 : _startingColor.A, (byte)_rot.Value, (byte)_grün.Value, (byte)_blau.Value);
        }

        private void ZeigeFarbe()
        {
            _vorschau.Background = new SolidColorBrush(AktuelleFarbe());
        }
    }
}
