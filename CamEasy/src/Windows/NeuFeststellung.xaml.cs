/*
 * Shows a window with an info label and an OK button. Touching the button writes the handler name
 * into the label and closes the window; there is no click handler, so only touch closes it.
 */
using System.Windows;
using System.Windows.Input;

namespace CamEasy.Windows
{
    /// <summary>
    /// Interaction logic for NeuFeststellung.xaml
    /// </summary>
    public partial class NeuFeststellung : Window
    {
        public NeuFeststellung()
        {
            InitializeComponent();
        }

        private void bOkay_TouchDown(object sender, TouchEventArgs e)
        {
            lInfo.Content = "bOkay_TouchDown";
            Close();
        }
        
    }
}
