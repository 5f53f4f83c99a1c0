using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for VideoTutorialView.xaml
    /// </summary>
    public partial class VideoTutorialView : UserControl
    {
        public VideoTutorialView()
        {
            InitializeComponent();
        }
    }
}
