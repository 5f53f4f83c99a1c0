/*
 * Code-behind of a plain WPF UserControl; the constructor only loads the
 * HDLasermessungCalibrationView.xaml layout.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für HDLasermessungCalibrationView.xaml
    /// </summary>
    public partial class HDLasermessungCalibrationView : UserControl
    {
        public HDLasermessungCalibrationView()
        {
            InitializeComponent();
        }
    }
}
