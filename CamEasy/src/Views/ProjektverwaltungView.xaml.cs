/*
 * WPF view code-behind deriving from UserControlWithOverlay; its constructor only loads the
 * markup-defined content via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for ProjektverwaltungView.xaml
    /// </summary>
    public partial class ProjektverwaltungView : CamEasy.UserControls.UserControlWithOverlay
    {
        public ProjektverwaltungView()
        {
            InitializeComponent();
        }
    }
}
