/*
 * Creates a user control by loading its declared layout, with no further setup.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für ProjektView.xaml
    /// </summary>
    public partial class ProjektView : UserControl
    {
        #region Constructor

        public ProjektView()
        {
            // The named elements exist only once this call has run.
            InitializeComponent();
        }

        #endregion
    }
}
