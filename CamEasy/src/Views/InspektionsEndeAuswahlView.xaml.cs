/*
 * Loads the inspection-end selection layout, a UserControlWithOverlay with a Cancel and an Ok
 * button; the code-behind adds no further behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using CamEasy.UserControls;
using CamEasy.ViewModels;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for InspektionsEndeAuswahlView.xaml
    /// </summary>
    public partial class InspektionsEndeAuswahlView : UserControlWithOverlay
    {
        public InspektionsEndeAuswahlView() : base()
        {
            InitializeComponent();
        }
    }
}
