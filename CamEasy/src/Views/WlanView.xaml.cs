/*
 * Code-behind for a UserControlWithOverlay view; the constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for WlanView.xaml
    /// </summary>
    public partial class WlanView : CamEasy.UserControls.UserControlWithOverlay
    {
        public WlanView()
        {
            InitializeComponent();
        }
    }
}
