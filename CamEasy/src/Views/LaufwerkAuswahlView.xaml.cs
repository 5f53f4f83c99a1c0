/*
 * Backs a control derived from the overlay base class, built only by loading the layout declared
 * in its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für LaufwerkAuswahlView.xaml
    /// </summary>
    public partial class LaufwerkAuswahlView : CamEasy.UserControls.UserControlWithOverlay
    {
		
        #region Constructor
        public LaufwerkAuswahlView( )
        { 
            // Named elements from the markup are created and assigned here, so they are null
            // before this call.
            InitializeComponent();
        }
		
        #endregion
    }
}
