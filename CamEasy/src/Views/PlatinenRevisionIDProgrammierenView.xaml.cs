/*
 * Code-behind of a plain WPF UserControl; the constructor only loads the
 * PlatinenRevisionIDProgrammierenView.xaml layout.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für PlatinenRevisionIDProgrammierenView.xaml
    /// </summary>
    public partial class PlatinenRevisionIDProgrammierenView : UserControl
    {
        public PlatinenRevisionIDProgrammierenView()
        {
            InitializeComponent();
        }
    }
}
