/*
 * Loads the network settings layout, a list with five action buttons; the code-behind only
 * initializes it.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for NetzwerkeinstellungenView.xaml
    /// </summary>
    public partial class NetzwerkeinstellungenView : UserControl
    {
        public NetzwerkeinstellungenView() : base()
        {
            InitializeComponent();
        }
    }
}
