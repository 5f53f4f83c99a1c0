/*
 * Backs an overlay-derived control: construction runs the base constructor, then loads the
 * declared layout, and no other step runs in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using System.Timers;

using LeadToolsMultimedia;
using System.Windows.Threading;
using Microsoft.Win32;

using System.Printing;
    

using System.Xml.Serialization;

using PdfSharp.Xps;



namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für MeldungView.xaml
    /// </summary>
    public partial class MeldungView : CamEasy.UserControls.UserControlWithOverlay
    {
        #region Konstruktor

        public MeldungView()
            : base()
        {
            // This call creates the declared elements and attaches any event handlers named in the
            // markup, after the base class has finished constructing.
            InitializeComponent();
        }

        #endregion
    }
}
