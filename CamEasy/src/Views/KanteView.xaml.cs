/*
 * Constructs a user control by loading its declared markup and nothing else.
 */
using System.Windows.Controls;
using LeadToolsMultimedia;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für KanteView.xaml
    /// </summary>
    public partial class KanteView : UserControl
    {
        #region Constructor

        public KanteView()
        {
            // Creates the elements declared in markup and assigns their named fields.
            InitializeComponent();
        }

        #endregion
    }
}
