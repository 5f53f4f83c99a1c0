/*
 * Passes mouse positions and size changes from the background border to the view model taken from
 * the DataContext. Pressing captures the mouse, so dragging with the left button keeps reporting
 * positions relative to the border, even outside it, until release.
 */
using System.Windows;
using System.Windows.Input;

namespace CamEasy.AbzweigBogenUhr {
	/// <summary>
	/// Interaction logic for UCWinkelUhr.xaml
	/// </summary>
	public partial class UCWinkelUhr {
		WinkelUhrVM _winkelUhrVM;

		public WinkelUhrVM WinkelUhrVM => _winkelUhrVM;

		/// <summary>
		/// A DataContext that is not a WinkelUhrVM sets the field to null, and every handler then
		/// does nothing.
		/// </summary>
		private void UCWinkelUhr_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			_winkelUhrVM = e.NewValue as WinkelUhrVM;
		}

		public UCWinkelUhr() {
			InitializeComponent();
		}

		private void hintergrund_MouseDown(object sender, MouseButtonEventArgs e) {
			hintergrund.CaptureMouse();
			if (WinkelUhrVM != null)
				WinkelUhrVM.AktPosMouse = e.GetPosition(hintergrund);
		}
		private void hintergrund_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
			if (e.LeftButton == MouseButtonState.Pressed && WinkelUhrVM != null)
				WinkelUhrVM.AktPosMouse = e.GetPosition(hintergrund);
		}
		private void hintergrund_MouseUp(object sender, MouseButtonEventArgs e) {
			hintergrund.ReleaseMouseCapture();
		}

		private void UCWinkelUhr_OnSizeChanged(object sender, SizeChangedEventArgs e) {
			if (WinkelUhrVM != null)
				WinkelUhrVM.OnSizeChanged(e.NewSize);
		}
	}
}
