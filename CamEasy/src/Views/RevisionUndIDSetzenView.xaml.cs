/*
 * Code-behind of a plain WPF UserControl; the constructor only loads the
 * RevisionUndIDSetzenView.xaml layout.
 */
using System.Windows.Controls;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für RevisionUndIDSetzenView.xaml
    /// </summary>
    public partial class RevisionUndIDSetzenView : UserControl
    {
        public RevisionUndIDSetzenView()
        {
            InitializeComponent();
        }
    }
}
