using System.Windows;
using System.Windows.Controls;
using CamEasy.Main;
using IConfigurator;

using CamEasy.Utilities;
using CamEasy.UserControls;
using Easy.Enum;
using CamEasy.Properties;
using Easy.Main.Models;
using Easy.Main.Utilities;
using Easy.FreierText.Models;
using EasyDevice.Models;
using Easy.Helper;
using Watermark;
using LeadTools.Multimedia;
using CamEasy.Models;


namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for NeueUntersuchungView.xaml
    /// </summary>
    public partial class NeueUntersuchungView : UserControlWithOverlay
	{
		public NeueUntersuchungView()
		{			
			InitializeComponent();       
		}
  }	
}
