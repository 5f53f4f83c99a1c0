/*
 * Code-behind for a UserControlWithOverlay view whose constructor does nothing but load its
 * markup-declared layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for PushBuddyView.xaml
    /// </summary>
    public partial class PushBuddyView : CamEasy.UserControls.UserControlWithOverlay
    {
        public PushBuddyView()
        {
            InitializeComponent();
        }
    }
}
