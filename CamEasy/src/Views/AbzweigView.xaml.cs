/*
 * Constructs a user control whose only runtime step is building the element tree declared in its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für AbzweigView.xaml
    /// </summary>
    public partial class AbzweigView : UserControl
    {

        #region Constructor

        public AbzweigView()
        {
            // This must run before any named element is touched, since those fields stay null
            // until then.
            InitializeComponent();
        }

        #endregion
    }
}
