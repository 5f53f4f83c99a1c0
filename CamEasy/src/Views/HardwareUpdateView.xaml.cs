/*
 * WPF view code-behind deriving from UserControlWithOverlay; its constructor only loads the
 * markup-defined content via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for HardwareUpdateView.xaml
    /// </summary>
    public partial class HardwareUpdateView : CamEasy.UserControls.UserControlWithOverlay
    {
        public HardwareUpdateView()
        {
            InitializeComponent();
        }
    }
}
