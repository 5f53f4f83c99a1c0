/*
 * Code-behind of a UserControlWithOverlay whose constructor only loads the layout from
 * EditFotoView.xaml.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für EditFotoView.xaml
    /// </summary>
    public partial class EditFotoView : CamEasy.UserControls.UserControlWithOverlay
    {
        public EditFotoView()
        {
            InitializeComponent();
        }
    }
}
