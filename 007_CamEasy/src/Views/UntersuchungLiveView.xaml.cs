using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using CamEasy.Main;
using CamEasy.Models;
using CamEasy.UserControls;
using EasyDevice.Views;
using Easy.Interfaces;
using CamEasy.Properties;
using Hauskoordinaten.Main.Views;
using Easy.Helper;
using System.Windows;
using CamEasy.Utilities;
using Easy.Enum;
using VideoRecord;
using PushBody;


namespace CamEasy.Views
{
    public partial class UntersuchungLiveView
    {
        public UntersuchungLiveView()
        {
            this.InitializeComponent();
        }


    }
}
