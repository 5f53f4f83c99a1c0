/*
 * Code-behind for a WPF view based on UserControlWithOverlay; the constructor only loads the
 * layout declared in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for HauskoordinatenEinstellungView.xaml
    /// </summary>
    public partial class HauskoordinatenEinstellungView : CamEasy.UserControls.UserControlWithOverlay
    {
        public HauskoordinatenEinstellungView()
        {
            InitializeComponent();
        }
    }
}
