/*
 * Provides a user control whose constructor only loads the layout declared in its markup and keeps
 * no other setup or state in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

using System.Windows.Media.Animation;
using LeadToolsMultimedia;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für UntersuchungPlayView.xaml
    /// </summary>
    public partial class UntersuchungPlayView : UserControl
    {
        public UntersuchungPlayView()
        {
            // Named fields from the markup stay null until this call has built the element tree.
            InitializeComponent();
        }
    }
}
