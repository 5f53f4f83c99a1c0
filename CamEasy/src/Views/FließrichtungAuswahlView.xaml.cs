/*
 * Code-behind of a UserControlWithOverlay whose constructor only loads the layout from
 * FließrichtungAuswahlView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für FließrichtungAuswahlView.xaml
    /// </summary>
    public partial class FließrichtungAuswahlView : CamEasy.UserControls.UserControlWithOverlay
    {
        public FließrichtungAuswahlView()
        {
            InitializeComponent();
        }
    }
}
