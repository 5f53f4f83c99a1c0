/*
 * Code-behind of a plain WPF UserControl; the constructor only loads the
 * KameraSeriennummerView.xaml layout.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für KameraSeriennummerView.xaml
    /// </summary>
    public partial class KameraSeriennummerView : UserControl
    {
        public KameraSeriennummerView()
        {
            InitializeComponent();
        }
    }
}
