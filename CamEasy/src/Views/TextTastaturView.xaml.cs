/*
 * Constructs an overlay-derived control by running the base constructor and then building its
 * declared layout.
 */
using System.Windows.Controls;
using CamEasy.ViewModels;
using LeadToolsMultimedia;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für TextTastaturView.xaml
    /// </summary>
    public partial class TextTastaturView : CamEasy.UserControls.UserControlWithOverlay
    {
        public TextTastaturView()
            : base()
        {
            // After this returns, the declared elements and their named fields are ready for use.
            InitializeComponent();
        }
    }
}
