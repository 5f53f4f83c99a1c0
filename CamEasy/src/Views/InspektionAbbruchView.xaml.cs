/*
 * Loads the inspection abort layout, whose buttons have the same names as those in RohrendeView;
 * the code-behind does nothing more.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for InspektionAbbruchView.xaml
    /// </summary>
    public partial class InspektionAbbruchView : UserControl
    {
        public InspektionAbbruchView()
        {
            InitializeComponent();
        }
    }
}
