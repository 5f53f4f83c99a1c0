/*
 * Backs a control derived from the overlay base class, whose constructor runs before this
 * control's own layout is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für TastaturView.xaml
    /// </summary>
    public partial class TastaturView : CamEasy.UserControls.UserControlWithOverlay
    {
        #region Constructor

        public TastaturView()
            : base()
        {
            // Base construction has already finished here, so whatever it sets up exists before
            // the declared elements are created.
            InitializeComponent();
        }

        #endregion      
    }
}
