/*
 * Code-behind of a UserControlWithOverlay whose constructor only loads the layout from
 * KameraEinstellungenView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für KameraEinstellungenView.xaml
    /// </summary>
    public partial class KameraEinstellungenView : CamEasy.UserControls.UserControlWithOverlay
    {
        public KameraEinstellungenView()
        {
            InitializeComponent();
        }
    }
}
