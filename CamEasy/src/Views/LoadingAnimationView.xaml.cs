/*
 * Supplies a user control whose constructor only creates its declared visual content.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für LoadingAnimationView.xaml
    /// </summary>
    public partial class LoadingAnimationView : UserControl
    {
        #region Constructor

        public LoadingAnimationView()
        {
            // Resources declared in the markup become available only after this call returns.
            InitializeComponent();
        }

        #endregion
    }
}
