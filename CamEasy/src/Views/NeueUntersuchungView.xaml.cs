/*
 * WPF code-behind for a view deriving from UserControlWithOverlay, with no logic beyond loading
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using CamEasy.UserControls;
using CamEasy.Properties;


namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for NeueUntersuchungView.xaml
    /// </summary>
    public partial class NeueUntersuchungView : UserControlWithOverlay
	{
		public NeueUntersuchungView()
		{			
			// Builds the markup-defined element tree and binds named fields, so it must run before
			// they are touched.
			InitializeComponent();       
		}
  }	
}
