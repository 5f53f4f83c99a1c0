/*
 * Code-behind of a plain WPF UserControl; the constructor only loads RohranfangView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für RohranfangView.xaml
    /// </summary>
    public partial class RohranfangView : UserControl
    {
        public RohranfangView()
        {
            InitializeComponent();
        }
    }
}
