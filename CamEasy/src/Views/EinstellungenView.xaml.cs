/*
 * Code-behind of a UserControlWithOverlay whose constructor only loads the layout from
 * EinstellungenView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für EinstellungenView.xaml
    /// </summary>
    public partial class EinstellungenView : CamEasy.UserControls.UserControlWithOverlay
    {
        public EinstellungenView()
        {
            InitializeComponent();
        }
    }
}
