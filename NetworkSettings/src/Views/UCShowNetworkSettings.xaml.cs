/*
 * Code-behind for a user control holding one named, empty list view; it only loads its markup.
 */
using NetworkSettings.Classes;
using NetworkSettings.Functions;
using System.Windows.Controls;

namespace NetworkSettings.Views
{
    /// <summary>
    /// Interaktionslogik für UCShowNetworkSettings.xaml
    /// </summary>
    public partial class UCShowNetworkSettings : UserControl
    {
        public UCShowNetworkSettings()
        {
            InitializeComponent();
        }
    }
}
