/*
 * WPF user control code-behind whose constructor only builds its markup-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for SchadenskatalogView.xaml
    /// </summary>
    public partial class SchadenskatalogView : UserControl
    {
        public SchadenskatalogView()
        {
            InitializeComponent();
        }
    }
}
