/*
 * Code-behind of a plain WPF UserControl; the constructor only loads FreierTextView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für FreierTextView.xaml
    /// </summary>
    public partial class FreierTextView : UserControl
    {
        public FreierTextView()
        {
            InitializeComponent();
        }
    }
}
