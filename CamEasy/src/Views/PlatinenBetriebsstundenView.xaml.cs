/*
 * Code-behind of a plain WPF UserControl; the constructor only loads the
 * PlatinenBetriebsstundenView.xaml layout.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für PlatinenBetriebsstundenView.xaml
    /// </summary>
    public partial class PlatinenBetriebsstundenView : UserControl
    {
        public PlatinenBetriebsstundenView()
        {
            InitializeComponent();
        }
    }
}
