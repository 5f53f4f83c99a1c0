/*
 * Code-behind of a plain WPF UserControl; the constructor only loads ServiceMenüView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für ServiceMenüView.xaml
    /// </summary>
    public partial class ServiceMenüView : UserControl
    {
        public ServiceMenüView()
        {
            InitializeComponent();
        }
    }
}
