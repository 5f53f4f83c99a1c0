/*
 * Constructs a user control whose only step is loading the layout declared for it.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für LiveView.xaml
    /// </summary>
    public partial class LiveView : UserControl
    {
        #region Constructor

        public LiveView()
        {
            // The declared elements and named fields exist only after this call.
            InitializeComponent();
        }

        #endregion
    }
}
