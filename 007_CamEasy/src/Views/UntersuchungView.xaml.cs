using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CamEasy.Main;
using Hauskoordinaten.Main.Views;
using Easy.Interfaces;
using EasyDevice.EasyRSK.Main.Models;
using CamEasy.Utilities;
using EasyDevice.Models;
using Easy.Enum;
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
			this.InitializeComponent();        
		}
    }
}
