/*
 * Code-behind of a UserControlWithOverlay whose constructor only loads the layout from
 * NormAuswahlView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für NormAuswahlView.xaml
    /// </summary>
    public partial class NormAuswahlView : CamEasy.UserControls.UserControlWithOverlay
    {
        public NormAuswahlView()
        {
            InitializeComponent();
        }
    }
}
