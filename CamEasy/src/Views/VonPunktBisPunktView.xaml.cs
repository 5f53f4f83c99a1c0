/*
 * Provides a user control whose only setup is building the element tree declared in its markup.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für VonPunktBisPunktView.xaml
    /// </summary>
    public partial class VonPunktBisPunktView : UserControl
    {
        #region Constructor

        /// <summary>
        /// The constructor adds no state or logic beyond loading the declared layout.
        /// </summary>
        public VonPunktBisPunktView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
