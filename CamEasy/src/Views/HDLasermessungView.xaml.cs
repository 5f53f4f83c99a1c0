/*
 * WPF user control code-behind whose constructor only builds its markup-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for HDLasermessungView.xaml
    /// </summary>
    public partial class HDLasermessungView : UserControl
    {
        public HDLasermessungView()
        {
            InitializeComponent();
        }
    }
}
