/*
 * Code-behind for a WPF control based on UserControlWithOverlay that loads its markup and supplies
 * a generic automation peer.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for NumTastaturView.xaml
    /// </summary>
    public partial class NumTastaturView : CamEasy.UserControls.UserControlWithOverlay
    {
        public NumTastaturView()
        {
            InitializeComponent();
        }

        #region Automation
        /// <summary>
        /// Returning a FrameworkElementAutomationPeer makes this control visible to UI automation
        /// clients as a plain framework element.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FrameworkElementAutomationPeer(this);
        }
        #endregion
    }
}
