/*
 * Code-behind for a UserControlWithOverlay view whose constructor does nothing but load its
 * markup-declared layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for SprachAuswahlView.xaml
    /// </summary>
    public partial class SprachAuswahlView : CamEasy.UserControls.UserControlWithOverlay
    {
        public SprachAuswahlView()
        {
            InitializeComponent();
        }
    }
}
