/*
 * WPF code-behind whose constructor only loads the view's XAML layout, leaving behavior to the
 * markup and elsewhere.
 */
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using CamEasy.UserControls;
using CamEasy.Properties;
using System.Windows;
using VideoRecord;


namespace CamEasy.Views
{
    public partial class UntersuchungLiveView
    {
        public UntersuchungLiveView()
        {
            // Creates the XAML-declared elements; without it the view renders empty.
            this.InitializeComponent();
        }


    }
}
