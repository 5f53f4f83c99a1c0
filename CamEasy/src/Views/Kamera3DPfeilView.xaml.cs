/*
 * Code-behind of a plain WPF UserControl; the constructor only loads Kamera3DPfeilView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für Kamera3DPfeilView.xaml
    /// </summary>
    public partial class Kamera3DPfeilView : UserControl
    {
        public Kamera3DPfeilView()
        {
            InitializeComponent();
        }
    }
}
