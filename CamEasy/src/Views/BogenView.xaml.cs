/*
 * Builds a plain user control from its markup, with no logic beyond that load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für BogenView.xaml
    /// </summary>
    public partial class BogenView : UserControl
    {
        #region Consturctor

        public BogenView()
        {
            // Without this call the control would show nothing, as none of its declared content
            // would be created.
            InitializeComponent();
        }

        #endregion
	}
}
