/*
 * Code-behind of a UserControlWithOverlay whose constructor only loads the layout from
 * HaspelProgrammierenView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für HaspelProgrammierenView.xaml
    /// </summary>
    public partial class HaspelProgrammierenView : CamEasy.UserControls.UserControlWithOverlay
    {
        public HaspelProgrammierenView()
        {
            InitializeComponent();
        }
    }
}
