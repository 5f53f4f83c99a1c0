/*
 * Displays the circle laser measurement. Whenever an HDLasermessungKreisViewModel becomes the data
 * context, its graphic scale is reset to 1 on both axes and the grdMessung grid is handed to it.
 * Any other data context is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using CamEasy.ViewModels;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaction logic for HDLasermessungKreisView.xaml
    /// </summary>
    public partial class HDLasermessungKreisView : UserControl
    {
        public HDLasermessungKreisView() : base()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue is HDLasermessungKreisViewModel viewModel)
            {
                viewModel.GrafikScaleX = 1;
                viewModel.GrafikScaleY = 1;
                viewModel.SetGrid(grdMessung);
            }
        }
    }
}
