/*
 * Code-behind whose constructor only loads the XAML content of this overlay-capable user control.
 */
namespace CamEasy
{
    /// <summary>
    /// Interaktionslogik für MainWithOverlayView.xaml
    /// </summary>
    public partial class MainWithOverlayView : CamEasy.UserControls.UserControlWithOverlay
    {
        public MainWithOverlayView()
        {
            InitializeComponent();
        }
    }
}
