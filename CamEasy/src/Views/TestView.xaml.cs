/*
 * Builds an overlay-derived control whose constructor runs the base constructor first and then
 * loads its declared markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für TestView.xaml
    /// </summary>
    public partial class TestView : CamEasy.UserControls.UserControlWithOverlay
    {
        #region Constructors

        public TestView()
            : base()
        {
            // Named elements from the markup are assigned here, and reading them earlier yields
            // null.
            InitializeComponent();
        }

        #endregion
    }
}
