/*
 * Loads the project type selection layout, a UserControlWithOverlay holding a Cancel and an Ok
 * button; the code-behind adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using CamEasy.UserControls;
using CamEasy.ViewModels;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for ProjektartAuswahlView.xaml
    /// </summary>
    public partial class ProjektartAuswahlView : UserControlWithOverlay
    {
        public ProjektartAuswahlView() : base()
        {
            InitializeComponent();
        }
    }
}
