/*
 * Code-behind of a UserControlWithOverlay whose constructor only loads the layout from
 * BerichtskopfView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für BerichtskopfView.xaml
    /// </summary>
    public partial class BerichtskopfView : CamEasy.UserControls.UserControlWithOverlay
    {
        public BerichtskopfView()
        {
            InitializeComponent();
        }
    }
}
