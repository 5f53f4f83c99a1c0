/*
 * Fills a report header with details of the selected pipe section and project from the main view
 * model. The constructor sets the reading direction from the language setting. Only when a section
 * is selected does it copy texts into the named text blocks. It also loads an optional logo
 * through BitmapImageFromFile and colours two lines and the heading from a settings value.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Brush = System.Windows.Media.Brush;
using CamEasy.Converter;

namespace CamEasy.Views
{
    /// <summary>
    /// Interaktionslogik für BerichtEigenschaftenView.xaml
    /// </summary>
    public partial class BerichtEigenschaftenView : UserControl
    {

        public BerichtEigenschaftenView(MainViewModel mainView)
        {
            InitializeComponent();

            // Only the exact setting value "HE" gives right-to-left layout, and any other value
            // gives left-to-right.
            if (Properties.Settings.Default.Sprache.Equals("HE"))  
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                this.FlowDirection = FlowDirection.LeftToRight;
            }

            // These start empty, so a missing usage, material or direction shows as blank text.
            string Nutzung = "";
            string Material = "";
            string Fliessrichtung = "";

            // With no selected section, nothing is filled and the controls keep their XAML
            // content. Inside this block the selected project and the inspection are used without
            // checks, so both must be set.
            if (mainView.KanteViewModel.SelectedKante!= null)
            {
                if (mainView.KanteViewModel.SelectedKante.Nutzung != null)
                {
                    Nutzung = mainView.KanteViewModel.SelectedKante.Nutzung.Bezeichnung;
                }

                if (mainView.KanteViewModel.SelectedKante.Material != null)
                {
                    Material = mainView.KanteViewModel.SelectedKante.Material.Bezeichnung;
                }

                tbUeberschrift.Text = pelriRel.App.GetResourceString("s706", null).ToUpper();
                tbDatum.Text = mainView.KanteViewModel.SelectedKante.Untersuchung.ErstellungsDatum.ToShortDateString();
                tbOrt.Text = mainView.ProjektViewModel.SelectedProject.Ort;
                tbStrasse.Text = mainView.ProjektViewModel.SelectedProject.Strasse;
                tbLeitung.Text = mainView.KanteViewModel.SelectedKante.Name;
                tbKanalart.Text = Nutzung;
                tbMaterial.Text = Material;
                tbInspekteur.Text = mainView.ProjektViewModel.SelectedProject.Inspekteur;
                tbProjektname.Text = mainView.ProjektViewModel.SelectedProject.Name;
                tbAuftraggeber.Text = mainView.ProjektViewModel.SelectedProject.Auftraggeber;
                tbAuftragnehmer.Text = mainView.ProjektViewModel.SelectedProject.Auftragnehmer;
                tbDurchmesser.Text = mainView.KanteViewModel.SelectedKante.Durchmesser;

                // Only true or false picks a resource text; if neither comparison holds, the
                // direction stays empty.
                if (mainView.KanteViewModel.SelectedKante.Untersuchung.IsInFließrichtung == true)
                {
                    Fliessrichtung = pelriRel.App.GetResourceString("s282", null);
                }
                else if (mainView.KanteViewModel.SelectedKante.Untersuchung.IsInFließrichtung == false)
                {
                    Fliessrichtung = pelriRel.App.GetResourceString("s283", null);
                }

                tbFliessrichtung.Text = Fliessrichtung;

                // An empty name skips the logo. A name whose file is missing still assigns a null
                // source and applies the alignment.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.LogoDateiname))
                {
                    this.imgIcon.Source = BitmapImageFromFile(Properties.Settings.Default.LogoDateiname);
                    this.imgIcon.HorizontalAlignment = Properties.Settings.Default.LogoAusrichtung;
                }

                // If the colour conversion throws, the message goes to the console and the lines
                // and heading keep their previous colours.
                try
                {
                    var converter = new ColorToSolidColorBrushValueConverter();
                    var colorBrush = (Brush)converter.Convert(Properties.Settings.Default.BerichtkopfFarbe, Type.GetType("Brush"), null, null);
                    line1.Stroke = colorBrush;
                    line2.Stroke = colorBrush;
                    tbUeberschrift.Foreground = colorBrush;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
        public BitmapImage BitmapImageFromFile(string fileName)
        {

            // Returns null rather than throwing for a null, empty or nonexistent path.
            if (fileName == null || fileName == "" || !File.Exists(fileName))
            {
                return null;
            }
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // The file is read fully into memory first, so the image decodes from that byte copy
            // and this method leaves no file stream open.
            image.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
            image.EndInit();

            return image;
        }
    }
}
