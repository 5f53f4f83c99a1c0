/*
 * WPF code-behind for a view whose only work is loading its XAML in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Caliburn.Micro;

namespace CamEasy.Views
{
	/// <summary>
	/// Interaction logic for UntersuchungView.xaml
	/// </summary>
	public partial class UntersuchungView
	{
		public UntersuchungView()
		{
			// Loads the markup-defined elements; named fields stay null until this runs.
			this.InitializeComponent();        
		}
    }
}
