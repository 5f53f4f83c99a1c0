/*
 * Shows a colour as the control's background. A mouse-up over it opens a modal colour dialog that
 * starts at the current colour, and the choice is stored in the Color dependency property that the
 * XAML brush binds to.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace CamEasy.Allgemein {
	/// <summary>
	/// Interaction logic for UCColorPicker.xaml
	/// </summary>
	public partial class UCColorPicker {
		#region DependencyProperty

		/// <summary>
		/// DependencyProperty for the color.
		/// </summary>
		[SuppressMessage("ReSharper", "SpecifyACultureInStringConversionExplicitly")]
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(UCColorPicker),
			new UIPropertyMetadata(Colors.Aqua));

		public Color Color {
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		#endregion

		public UCColorPicker() {
			InitializeComponent();
		}

		private void Border_MouseUp(object sender, MouseButtonEventArgs e) {
			var colorPickerDialog = new ColorPickerDialog();
			colorPickerDialog.StartingColor = Color;
			var result = colorPickerDialog.ShowDialog();
			// ShowDialog returns a nullable bool, so a null or false result leaves Color
			// unchanged.
			if (result ?? false) {
				Color = colorPickerDialog.SelectedColor;
			}
		}
	}
}
