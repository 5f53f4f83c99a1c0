/*
 * Loads the pipe-end layout with a RohrendeAbbruch and a RohrendeOk button; the code-behind only
 * initializes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for RohrendeView.xaml
    /// </summary>
    public partial class RohrendeView : UserControl
    {
        public RohrendeView()
        {
            InitializeComponent();
        }
    }
}
