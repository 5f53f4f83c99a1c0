/*
 * Loads the laser measurement layout with an Abbruch and an Ok button; the code-behind adds no
 * behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for LasermessungFeststellungView.xaml
    /// </summary>
    public partial class LasermessungFeststellungView : UserControl
    {
        public LasermessungFeststellungView()
        {
            InitializeComponent();
        }
    }
}
