/*
 * Builds a multi-page WPF FixedDocument that draws a pipe inspection to scale, then saves it as
 * XPS and, for most language settings, as PDF. The constructor gathers and sorts the findings,
 * lets DoBestFit try each scale, rebuilds the report at the chosen scale and exports it.
 * UpdateBericht makes one page canvas per loop pass, and Haltungsgrafik fills the drawing area of
 * each page. Haltungsgrafik keeps its position in fields (_aktFeststellungIndex, _aktSeite,
 * _stationierungLetzteSeite), so each call continues where the previous page stopped. It resets
 * those fields after the last finding is placed, so the next UpdateBericht starts again from the
 * first finding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using zalvoDor.Bericht.Element.Maßstab;
using CamEasy.Properties;
using CamEasy.Views;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Easy.DTO;
using Control = System.Windows.Controls.Control;
using SeitenzahlData = CamEasy.ViewModels.BerichtVM.SeitenzahlData;
using System.Threading;
using Point = System.Windows.Point;
using Path = System.IO.Path;
using PdfSharp.Xps;
using TextAlignment = System.Windows.TextAlignment;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.IO.Compression;
using System.Windows.Media.TextFormatting;
using System.Security.AccessControl;

namespace CamEasy.ViewModels.BerichtVM
{
    public class BerichtEditorViewModel : ElementData
    {
        /// <summary>
        /// Station in metres at the top of the current page; pipe positions on a page are measured
        /// from here.
        /// </summary>
        private double _stationierungLetzteSeite;
        /// <summary>
        /// Tolerance for comparing doubles with zero.
        /// </summary>
        private const double EPSILON = 0.00000001;
        private bool _onlyMaßnahmenLegende = false;
        /// <summary>
        /// Index into _feststellungen of the next finding to place; it survives between
        /// Haltungsgrafik calls so that a new page continues the list.
        /// </summary>
        private int _aktFeststellungIndex;
        [System.Xml.Serialization.XmlIgnore]
        public double Maßstab
        {
            get => _maßstab;
        }
        /// <summary>
        /// Scale denominator used for drawing; it stays 25 until DoBestFit picks another value.
        /// </summary>
        private double _maßstab = 25;
        /// <summary>
        /// Ordered from coarsest to finest; DoBestFit relies on this order and stops at the first
        /// scale that needs more pages.
        /// </summary>
        private readonly List<int> _maßstäbe = new List<int> { 1000, 750, 500, 400, 300, 250, 200, 150, 100, 75, 50, 25 };
        private int _aktSeite = 1;
        /// <summary>
        /// Findings of the report, always sorted ascending by station in GetFeststellungen.
        /// </summary>
        private List<FeststellungInfoViewModel> _feststellungen = new List<FeststellungInfoViewModel>();
        /// <summary>
        /// Size of each photo in the left column and the base for the x positions of the pipe and
        /// text columns in Haltungsgrafik.
        /// </summary>
        private const double FOTO_BREITE = 266;
        private const double FOTO_HÖHE = 200;
        private const int FONT_SIZE = 10;
        private const int FONT_SIZE_WITH_SPACE = 12;
        private int _offset = 1;
        private const int HEIGHT_OFFSET = 15;
        private const int START_INDEX_TEXT = 30;
        private double _rohrLineYEnde = 0;
        private double _rohrLineYStart = 0;
        private double _vorherigeStationierung = 0;
        private double _vorherigeStationierungMeter = 0;
        /// <summary>
        /// One UserControl per page of the current document; UpdateBericht clears it and
        /// BerichtClose empties its canvases.
        /// </summary>
        private readonly ObservableCollection<FrameworkElement> _dokumentPages = new ObservableCollection<FrameworkElement>();
        private int _aktIndexMaßnahme;
        private double _restPixel;
        private double _meter2;
        private double _meter;
        private UntersuchungViewModel _untersuchungTvInspektion;
        private MainViewModel _mainView;
        private FixedDocument _berichtDokument;

        /// <summary>
        /// The second inspection and both end stations are optional; findings of the second
        /// inspection are only merged when both end stations are given.
        /// </summary>
        public BerichtEditorViewModel(MainViewModel mainView, UntersuchungViewModel untersuchungTvInspektion, UntersuchungViewModel untersuchungTvInspektion2 = null, decimal? stationierungEndeUntersuchung1 = null, decimal? stationierungEndeUntersuchung2 = null)
        {
            _mainView = mainView;
            _untersuchungTvInspektion = untersuchungTvInspektion;
            GetFeststellungen(untersuchungTvInspektion, untersuchungTvInspektion2, stationierungEndeUntersuchung1, stationierungEndeUntersuchung2);
            bool isBildBerichtOhneFotos = true;
            // Runs UpdateBericht once per scale, so the report is built several times before the
            // final build below.
            DoBestFit(untersuchungTvInspektion);
            // Rebuilds the report at the scale DoBestFit chose; the document from the last trial
            // run is not reused.
            var bericht = UpdateBericht(false, false, out isBildBerichtOhneFotos);
            // The PDF is named after the edge name of the main view and written to the
            // inspection's folder under the local root.
            GenerierePDF(bericht, Path.Combine(Global.Paths.LOCAL_ROOT, untersuchungTvInspektion.SpeicherPfad), mainView.KanteName);
        }

        /// <summary>
        /// Picks the finest scale that does not raise the page count above that of the coarser
        /// scales. Example: if scales 1000, 750 and 500 each give 1 page and 400 gives 2, the loop
        /// stops at 400 and the scale becomes 500. If the first scale is never reached with a
        /// document, 100 stays.
        /// </summary>
        public void DoBestFit(UntersuchungViewModel tvInspektion)
        {
            if (tvInspektion != null)
            {
                int letzterMaßstab = 100;
                // Starts high so that the first scale tried is always accepted.
                int letzteHöchstSeitenzahl = Int16.MaxValue;
                foreach (var maßstab in _maßstäbe)
                {
                    // UpdateBericht reads _maßstab, so the field is set before each trial build.
                    _maßstab = maßstab;
                    bool isBildBerichtOhneFotos;
                    var bericht = UpdateBericht(false, false, out isBildBerichtOhneFotos);
                    if (bericht != null)
                    {
                        int anzahlSeiten = bericht.Pages.Count;
                        if (anzahlSeiten > letzteHöchstSeitenzahl)
                        {
                            break;
                        }
                        letzterMaßstab = maßstab;
                        letzteHöchstSeitenzahl = anzahlSeiten;
                    }
                }
                // Leaves the field on the chosen scale for the next UpdateBericht call.
                _maßstab = letzterMaßstab;
            }
        }
        /// <summary>
        /// Writes the document as XPS into zielOrdner; unless the language is "HE" it converts the
        /// XPS to a PDF named dateiNamePdf and deletes the XPS. Nothing is written when
        /// dateiNamePdf is null or empty. Any exception is shown as an error message and not
        /// rethrown.
        /// </summary>
        public void GenerierePDF(FixedDocument fixedDoc, string zielOrdner, string dateiNamePdf)
        {
            try
            {
                if (!string.IsNullOrEmpty(dateiNamePdf))
                {
                    // The XPS takes the document's Name; a time stamp name is used when Name is
                    // empty.
                    string dateiNameKanal = fixedDoc.Name;
                    if (string.IsNullOrEmpty(dateiNameKanal))
                    {
                        dateiNameKanal = "tmp_" + DateTime.Now.ToString("yyyyMMddhhmmss");
                    }
                    var xpsFilePath = Path.Combine(zielOrdner, dateiNameKanal + ".xps");
                    // With "HE" the XPS itself is the result, so it is named like the PDF would be
                    // and kept.
                    if (Settings.Default.Sprache == "HE")
                    {
                        xpsFilePath = Path.Combine(zielOrdner, dateiNamePdf + ".xps");
                    }
                    // FileMode.Create overwrites an XPS of the same name.
                    using (FileStream outputStream = new FileStream(xpsFilePath, FileMode.Create))
                    {
                        ConvertToXps(fixedDoc, outputStream);
                        outputStream.Close();
                    }
                    if (Settings.Default.Sprache != "HE")
                    {
                        var pdfDateiPfad = Path.Combine(zielOrdner, dateiNamePdf + ".pdf");
                        // PdfSharp converts the finished XPS file; the stream above must be closed
                        // first so that the package is complete on disk.
                        XpsConverter.Convert(xpsFilePath, pdfDateiPfad, 0);
                        // Same path as xpsFilePath in this branch, so the temporary XPS is removed
                        // after conversion.
                        string xpsFile = Path.Combine(zielOrdner, dateiNameKanal + ".xps");
                        if (File.Exists(xpsFile))
                        {
                            File.Delete(xpsFile);
                        }
                    }
                }

                // Gives the UI thread a moment and pumps pending messages after the file work.
                Thread.Sleep(50);
                App.DoEvents();
            }
            catch (Exception exception)
            {
                Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, exception.Message);
            }
        }
        /// <summary>
        /// Wraps the FixedDocument in a FixedDocumentSequence and writes it as an XPS package into
        /// outputStream. The XpsDocument is closed before the Package so that its parts are flushed
        /// into the stream.
        /// </summary>
        public void ConvertToXps(FixedDocument fixedDoc, Stream outputStream)
        {
            Package package = Package.Open(outputStream, FileMode.Create);
            XpsDocument xpsDoc = new XpsDocument(package, CompressionOption.Normal);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDoc);
            var fixedSeq = new FixedDocumentSequence();
            var sourceRef = new DocumentReference();
            // DocumentReference needs BeginInit/EndInit around SetDocument; the sequence only gets
            // the reference after EndInit.
            sourceRef.BeginInit();
            sourceRef.SetDocument(fixedDoc);
            fixedSeq.DocumentPaginator.PageSize = fixedDoc.DocumentPaginator.PageSize;
            // Forces each page to the paginator's page size so every page is written at report
            // size; pages without a FixedPage are skipped.
            foreach (var page in fixedDoc.Pages)
            {
                if (page.Child == null) continue;
                FixedPage fixedPage = page.Child;
                fixedPage.Height = fixedDoc.DocumentPaginator.PageSize.Height;
                fixedPage.Width = fixedDoc.DocumentPaginator.PageSize.Width;
            }
            sourceRef.EndInit();
            (fixedSeq as IAddChild).AddChild(sourceRef);
            writer.Write(fixedSeq.DocumentPaginator);
            xpsDoc.Close();
            package.Close();
        }

        /// <summary>
        /// Builds the whole report again from the first finding: one canvas per page until
        /// Haltungsgrafik reports no more findings, then wraps each page in a FixedPage. The result
        /// is kept in _berichtDokument and returned. closeBericht first empties the canvases of the
        /// previous build; otherwise pending UI messages are pumped.
        /// </summary>
        public FixedDocument UpdateBericht(bool einpassen, bool closeBericht, out bool isBildBerichtOhneFotos, bool invalidateBericht = false, bool transform = false, bool addKonfigUserControl = true)
        {
            if (closeBericht)
            {
                BerichtClose();
            }
            else
            {
                App.DoEvents();
            }

            // DrawElements sets this to false again for each page.
            isBildBerichtOhneFotos = false;
            _berichtDokument = new FixedDocument();
            _dokumentPages.Clear();
            const int firmenKopfHöhe = Global.Constants.FIRMENKOPF_HÖHE;
            int offsetHöhe = 1;
            SeitenzahlData seitenanzahl = null;
            bool hasMorePages = true;
            int aktSeite = 1;
            // All page canvases are kept so that page numbers can be drawn on each of them once
            // the last page is known.
            List<Canvas> alleBerichtTab = new List<Canvas>();
            while (hasMorePages)
            {
                // Children are added in a fixed order: header (index 0), properties form (1),
                // graphic (2), scale (3), page number (4). DrawMaßstab and DrawSeitenzahl write to
                // the children by these indexes.
                var cBericht = new Canvas
                {
                    Width = Global.Constants.BERICHT_BREITE,
                    Height = Global.Constants.BERICHT_HÖHE
                };
                DrawFirmenKopf(firmenKopfHöhe, cBericht);
                // Sets hasMorePages from Haltungsgrafik, which ends the loop after the page that
                // holds the last finding.
                DrawElements(einpassen, out isBildBerichtOhneFotos, addKonfigUserControl, cBericht, aktSeite, offsetHöhe, ref seitenanzahl, firmenKopfHöhe, out hasMorePages);
                DrawMaßstab(cBericht, aktSeite, offsetHöhe, _maßstab);
                // Carries the same SeitenzahlData from page to page.
                seitenanzahl = GetSeitenanzahl(cBericht, aktSeite, offsetHöhe, seitenanzahl);
                alleBerichtTab.Add(cBericht);
                if (!hasMorePages)
                {
                    // Runs only once, after the last page, and adds the page number as the fifth
                    // child of every canvas.
                    for (int i = 0; i <= alleBerichtTab.Count - 1; i++)
                    {
                        DrawSeitenzahl(alleBerichtTab[i], i + 1, offsetHöhe, seitenanzahl);
                    }
                }
                // The canvas is wrapped so that each page is one element in _dokumentPages.
                var page = new UserControl
                {
                    Content = cBericht
                };
                _dokumentPages.Add(page);
                aktSeite++;

                // Raised once per finished page, before the next page is built.
                PageFinished?.Invoke();

            }
            SetBerichtDateiName();
            _berichtDokument.Name = "Test";
            var breite = Global.Constants.BERICHT_BREITE;
            var höhe = Global.Constants.BERICHT_HÖHE;
            if (transform)
            {
                transform = false;
            }
            _berichtDokument.DocumentPaginator.PageSize = new Size(breite, höhe);
            // Each page element gets its own FixedPage and PageContent of report size, added in
            // page order.
            foreach (FrameworkElement page in _dokumentPages)
            {
                PageContent pageContent = new PageContent();
                FixedPage fixedPage = new FixedPage
                {
                    Width = breite,
                    Height = höhe
                };
                if (transform)
                {
                    RotateTransform rotate = new RotateTransform(-90);
                    TranslateTransform moveTrans = new TranslateTransform(0, höhe);
                    TransformGroup group = new TransformGroup();
                    group.Children.Add(rotate);
                    group.Children.Add(moveTrans);
                    page.RenderTransform = group;
                }
                // A WPF element can have only one logical parent, so a page still attached to an
                // earlier FixedPage is detached before it is added to the new one.
                if (page.Parent is FixedPage parentPage)
                {
                    parentPage.Children.Remove(page);
                }
                fixedPage.Children.Add(page);
                ((IAddChild)pageContent).AddChild(fixedPage);
                _berichtDokument.Pages.Add(pageContent);

            }
            // Stores the page size as the document's DataContext.
            _berichtDokument.DataContext = new Size(Global.Constants.BERICHT_BREITE, Global.Constants.BERICHT_HÖHE);
            if (invalidateBericht)
            {

                var aktDocSize = _berichtDokument.DocumentPaginator.PageSize;
                _berichtDokument.DocumentPaginator.PageSize = new Size(aktDocSize.Width, aktDocSize.Height);
            }
            return _berichtDokument;
        }

        /// <summary>
        /// Fills the page below the header: the properties form comes first, then the to-scale
        /// graphic. hasMorePages and isBildBerichtOhneFotos are both set to false before
        /// Haltungsgrafik sets hasMorePages.
        /// </summary>
        private void DrawElements(bool einpassen, out bool isBildBerichtOhneFotos, bool addKonfigUserControl, Canvas cBericht,
            int aktSeite, int offsetHöhe, ref SeitenzahlData seitenanzahl, int firmenKopfHöhe, out bool hasMorePages)
        {
            isBildBerichtOhneFotos = false;
            hasMorePages = false;
            Eigenschaften(_mainView, cBericht);
            var tvGrafik = Haltungsgrafik(out hasMorePages,_untersuchungTvInspektion);
            cBericht.Children.Add(tvGrafik);

        }

        /// <summary>
        /// Marks the document through its Tag.
        /// </summary>
        private void SetBerichtDateiName()
        {
            _berichtDokument.Tag = "zalvoDor Print";
        }
        /// <summary>
        /// Empties the canvases of the current pages. The Children.Clear calls run later through
        /// the dispatcher, while a UserControl loses its Canvas content at once. Null entries are
        /// skipped.
        /// </summary>
        public void BerichtClose()
        {
            foreach (FrameworkElement control in _dokumentPages)
            {
                if (control == null)
                {
                    continue;
                }
                if (control is Canvas)
                {
                    // Captured in a local copy for the queued lambda.
                    var frameworkElement = control;
                    Application.Current.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Normal,
            new ThreadStart(() =>
            {
                ((Canvas)frameworkElement).Children.Clear();
                return;
            }));

                }
                else if (control is UserControl)
                {
                    UserControl user = (UserControl)control;
                    if (user.Content is Canvas)
                    {
                        var content = user.Content;
                        // Detaches the canvas from its UserControl now; its children are cleared
                        // when the dispatcher runs the queued call.
                        user.Content = null;
                        Application.Current.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Normal,
            new ThreadStart(() =>
            {
                ((Canvas)content).Children.Clear();
                return;
            }));
                    }
                    else
                    {
                        user.Content = null;
                    }
                }
            }
        }
        /// <summary>
        /// Adds an empty canvas of full report width and header height, which reserves the header
        /// area as child 0 of the page.
        /// </summary>
        private static void DrawFirmenKopf(int firmenKopfHöhe, Canvas cBericht)
        {

            var builder = new Canvas
            {
                Width = Global.Constants.BERICHT_BREITE,
                Height = firmenKopfHöhe,
            };
            cBericht.Children.Add(builder);

        }

        /// <summary>
        /// Fills _feststellungen sorted by station. The second inspection's findings are added only
        /// when it is given and both end stations are non-null; the station values themselves are
        /// not used here. OrderBy is stable, so findings with equal stations keep their order,
        /// first inspection before second.
        /// </summary>
        private void GetFeststellungen(UntersuchungViewModel untersuchungTvInspektion, UntersuchungViewModel untersuchungTvInspektion2, decimal? stationierungEndeUntersuchung1, decimal? stationierungEndeUntersuchung2)
        {
            _feststellungen.Clear();
            if (untersuchungTvInspektion2 == null)
            {
                List<FeststellungInfoViewModel> list = new List<FeststellungInfoViewModel>();
                foreach (var item in untersuchungTvInspektion.Feststellungen)
                {
                    list.Add(item);
                }

                _feststellungen =
                    list.OrderBy(f => f.Stationierung).ToList();
            }
            else
            {
                List<FeststellungInfoViewModel> list = new List<FeststellungInfoViewModel>();
                foreach (var item in untersuchungTvInspektion.Feststellungen)
                {
                    list.Add(item);
                }
                if (stationierungEndeUntersuchung1 != null && stationierungEndeUntersuchung2 != null)
                {
                    foreach (var item in untersuchungTvInspektion2.Feststellungen)
                    {
                        list.Add(item);
                    }
                }
                _feststellungen =
                    list.OrderBy(f => f.Stationierung).ToList();
            }
        }
        /// <summary>
        /// Adds the scale visual as child 3 and sets its text, e.g. "1 : 25" for a scale of 25. The
        /// scale is passed on as an int.
        /// </summary>
        private static void DrawMaßstab(Canvas cBericht, int aktSeite, int offsetHöhe, double maßstab)
        {
            var maßstabData = new MaßstabDataViewModel();
            maßstabData.Maßstab = (int)maßstab;
            cBericht.Children.Add(maßstabData.GetNewVisual(aktSeite, 1122, ""));
            // Index 3 is the scale visual because the header, form and graphic are added before
            // it.
            cBericht.Children[3].SetCurrentValue(TextBlock.TextProperty, "1 : " + maßstab);
        }
        /// <summary>
        /// Adds the page number visual as child 4 of a finished page. A new SeitenzahlData is
        /// cloned only when none is passed in; otherwise the shared one is updated with the current
        /// page.
        /// </summary>
        private SeitenzahlData DrawSeitenzahl(Canvas cBericht, int aktSeite, int offsetHöhe, SeitenzahlData seitenanzahl)
        {

            if (seitenanzahl == null)
            {
                var data = new SeitenzahlData();
                seitenanzahl = (SeitenzahlData)data.Clone();
            }
            seitenanzahl.Seite = aktSeite;
            cBericht.Children.Add(seitenanzahl.GetNewVisual(aktSeite, 1122, ""));
            // Index 4 holds because every page canvas has exactly four children before this call.
            cBericht.Children[4].SetCurrentValue(TextBlock.TextProperty, seitenanzahl.Text);
            return seitenanzahl;
        }
        /// <summary>
        /// Creates the shared SeitenzahlData on the first page and sets its Seite to the current
        /// page; Seiten is assigned only on page 1.
        /// </summary>
        private SeitenzahlData GetSeitenanzahl(Canvas cBericht, int aktSeite, int offsetHöhe, SeitenzahlData seitenanzahl)
        {
            if (seitenanzahl == null)
            {
                var data = new SeitenzahlData();
                seitenanzahl = (SeitenzahlData)data.Clone();
            }
            if (aktSeite == 1)
            {
                seitenanzahl.Seiten = aktSeite;
            }
            seitenanzahl.Seite = aktSeite;
            return seitenanzahl;
        }
        /// <summary>
        /// Adds the properties form for the main view as child 1 of the page.
        /// </summary>
        private void Eigenschaften(MainViewModel mainView, Canvas cBericht)
        {
            var formular = new BerichtEigenschaftenView(mainView);
            cBericht.Children.Add(formular);
        }
        /// <summary>
        /// Draws one page of the pipe graphic and places findings from _aktFeststellungIndex on
        /// until one no longer fits. When a finding does not fit, it draws the pipe down to the
        /// page end, sets hasMorePages and leaves the index on that finding. Columns from left to
        /// right: photos at x 0, the pipe, the station labels, the video time and the finding text.
        /// Text and photos each have their own vertical cursor (startY, startY2).
        /// </summary>
        private Canvas Haltungsgrafik(out bool hasMorePages, UntersuchungViewModel untersuchungTvInspektion)
        {
            // The inherited size may be infinite; report size is used in that case.
            if (double.IsPositiveInfinity(Width))
            {
                Width = Global.Constants.BERICHT_BREITE;
            }

            if (double.IsPositiveInfinity(Height))
            {
                Height = Global.Constants.BERICHT_HÖHE;
            }

            double startY = 0;
            double startY2 = 0;
            var width = FOTO_BREITE;
            var height = FOTO_HÖHE;
            double scaleBildX = FOTO_BREITE;
            bool underExposed = false;
            // With a photo width of 266 the pipe's left edge is at x 306, the station label at
            // 340, the time at 416 and the finding text at 451.
            double linePosX = 40 + scaleBildX;
            double lineRCPosX = 74 + scaleBildX;
            double lineStationPosX = 40;
            double stationierungPosX = 150 + scaleBildX;
            double maßnahmePosX = 165 + scaleBildX + 20;
            // Text wraps within what is left of the width after the text column start and a 20 px
            // margin.
            double maxTextWidth = Width - maßnahmePosX - 20;
            // Pixels per metre of pipe at the current scale, with 96 dpi / 25.4 mm per inch.
            // Example: scale 100 gives 10 × 96 / 25.4 ≈ 37.8 px per metre, scale 25 ≈ 151.2.
            var pixelProMeter = 1 / _maßstab * 1000 * 96 / 25.4; //dpi /25.4 = pixel pro mm;
            var pixelProCentimeter = 0.1 * pixelProMeter;
            _vorherigeStationierung = 0;
            // The pipe is drawn as wide as 0.1 m at the current scale, e.g. about 3.78 px at scale
            // 100.
            var lineHorizontalOffset = pixelProCentimeter;
            // Added to pipe positions; it is set to 0 when a page break is drawn.
            double offsetWegenCanvasBeginn = 50;
            hasMorePages = false;
            var tvGrafik = new Canvas();
            if (_aktSeite == 1)
            {
                // The graphic starts below the header and ends 35 px above the page bottom.
                Canvas.SetTop(tvGrafik, Top + Global.Constants.FIRMENKOPF_HÖHE);
                tvGrafik.Height = Height - Global.Constants.FIRMENKOPF_HÖHE - 35;
            }
            else
            {
                Canvas.SetTop(tvGrafik, Top + Global.Constants.FIRMENKOPF_HÖHE);
                tvGrafik.Height = Height - Global.Constants.FIRMENKOPF_HÖHE - 35;
            }
            Canvas.SetLeft(tvGrafik, Left);
            tvGrafik.Width = Width;
            bool firstPageM = true;
            // Pipe y of the last placed finding on this page; pipe fill and leader lines start
            // here.
            double ycoorPageReferenz = 0;
            string stationierungsFormat = "#0.0m";

            // Each pass either places the current finding and advances the index, or draws the
            // page end and breaks.
            while (_aktFeststellungIndex < _feststellungen.Count)
            {
                bool changePage = false;
                var yPosition = (double)_feststellungen[_aktFeststellungIndex].Stationierung;
                double yPositionStationierung;
                // The first finding of each call sets its position against the start station of
                // the page. The very first finding of the report sits at y 0, and its station
                // becomes the page start, so the pipe begins at the first finding.
                if (firstPageM)
                {
                    if (_aktFeststellungIndex == 0)
                    {
                        yPositionStationierung = 0;
                        _stationierungLetzteSeite = (double)_feststellungen[_aktFeststellungIndex].Stationierung;
                    }
                    else
                    {
                        // Example at scale 100: page start 12.0 m and finding at 15.0 m gives y =
                        // 3.0 × 37.8 ≈ 113.4 px.
                        yPositionStationierung = (yPosition - _stationierungLetzteSeite) * pixelProMeter;
                    }
                    if (_aktSeite == 1)
                    {
                        var stationierungText = new TextBlock();
                        stationierungText.FontFamily = new FontFamily("Arial");
                        stationierungText.FontSize = 13;
                        Canvas.SetLeft(stationierungText, lineRCPosX);
                        Canvas.SetTop(stationierungText, 25);
                        tvGrafik.Children.Add(stationierungText);
                    }
                    firstPageM = false;
                }
                else
                {
                    // Later findings are placed by their distance from the previous finding; e.g.
                    // 2.0 m and 5.5 m at scale 100 are 3.5 × 37.8 ≈ 132.3 px apart.
                    yPositionStationierung = (yPosition - _vorherigeStationierung) * pixelProMeter;
                    yPositionStationierung += ycoorPageReferenz;
                }
                bool addFoto = false;
                var stationierung = new TextBlock
                {
                    TextAlignment = TextAlignment.Right,
                    Text = _feststellungen[_aktFeststellungIndex].Stationierung.ToString(stationierungsFormat),
                    Width = lineStationPosX
                };
                stationierung.Arrange(new Rect());
                stationierung.FontFamily = new FontFamily("Arial");
                stationierung.FontSize = FONT_SIZE;
                // Any of these checks moves the finding to the next page: the text cursor beyond
                // the graphic height, the pipe mark within 50 px of the bottom, or the photo
                // column without room for 1.5 photo heights.
                if (startY + stationierung.ActualHeight > tvGrafik.Height)
                {
                    changePage = true;
                }
                if (startY > tvGrafik.Height)
                {
                    changePage = true;
                }
                var meldung = new TextBlock
                {
                    Text = _feststellungen[_aktFeststellungIndex].FeststellungText.Replace("\n", "")
                };

                var quantifizierung = "";
                if (quantifizierung != "")
                {
                    meldung.Text += " (" + quantifizierung + ")";
                }

                meldung.Width = maxTextWidth;
                meldung.TextWrapping = TextWrapping.Wrap;
                meldung.Arrange(new Rect());
                meldung.FontFamily = new FontFamily("Arial");
                meldung.FontSize = FONT_SIZE;
                if (startY + meldung.ActualHeight > tvGrafik.Height)
                {
                    changePage = true;
                }
                if (yPositionStationierung + 50 > tvGrafik.Height)
                {
                    changePage = true;
                }
                Image img = null;
                // A finding with FotoName gets a photo even if the file is missing; the Image then
                // has no source but still takes up its place in the photo column.
                if (_feststellungen[_aktFeststellungIndex].FotoName != null)
                {
                    addFoto = true;
                    img = new Image();
                    img.BeginInit();

                    img.Source = BitmapImageFromFile(_feststellungen[_aktFeststellungIndex].FotoName.FullName);

                    img.Width = width;
                    img.Height = height;

                    img.EndInit();
                    if (startY2 + img.Height * 1.5 > tvGrafik.Height)
                    {
                        changePage = true;
                    }
                }
                if (!changePage)
                {
                    // Text never sits above its pipe mark: the cursor jumps down to the finding's
                    // y when it is higher, or stays lower if earlier text has pushed it down.
                    if (startY < yPositionStationierung)
                    {
                        startY = yPositionStationierung;
                    }
                    Canvas.SetLeft(stationierung, lineRCPosX);
                    Canvas.SetTop(stationierung, startY);
                    tvGrafik.Children.Add(stationierung);
                    var stationierungText = new TextBlock();
                    // The frame number divided by 25 gives seconds, shown as mm:ss; e.g. frame
                    // 3000 gives 120 s, "02:00".
                    TimeSpan t = TimeSpan.FromSeconds(_feststellungen[_aktFeststellungIndex].FrameNr / 25d);
                    stationierungText.Text = t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
                    stationierungText.TextWrapping = TextWrapping.Wrap;
                    stationierungText.Arrange(new Rect());
                    stationierungText.FontFamily = new FontFamily("Arial");
                    stationierungText.FontSize = FONT_SIZE;
                    Canvas.SetTop(stationierungText, startY);
                    Canvas.SetLeft(stationierungText, stationierungPosX);
                    tvGrafik.Children.Add(stationierungText);
                    Canvas.SetLeft(meldung, maßnahmePosX);
                    Canvas.SetTop(meldung, startY);
                    tvGrafik.Children.Add(meldung);
                    startY += meldung.ActualHeight;
                    if (addFoto)
                    {
                        Canvas.SetLeft(img, 0);
                        Canvas.SetTop(img, startY2);
                        tvGrafik.Children.Add(img);
                        // The next photo goes one photo height plus 20 px lower, so startY2 - 20
                        // is the bottom edge of this photo.
                        startY2 = startY2 + img.Height + 20;
                    }
                    _meter = 0;
                    if (yPosition > _stationierungLetzteSeite && Math.Abs(_vorherigeStationierung - 0) > EPSILON)
                    {
                        _meter = yPosition - _vorherigeStationierung;
                    }
                    else
                    {
                        _meter = yPosition - _vorherigeStationierung - _stationierungLetzteSeite;
                    }

                    // The two black lines are the pipe walls from the previous finding to this
                    // one; the grey rectangle between them is drawn only when the segment has a
                    // positive length.
                    Line linieRcVertikal = new Line()
                    {
                        Y1 = ycoorPageReferenz,
                        X1 = linePosX,
                        Y2 = yPositionStationierung,
                        X2 = linePosX,
                        Stroke = Brushes.Black,
                    };
                    tvGrafik.Children.Add(linieRcVertikal);

                    Line linieRcVertikal2 = new Line()
                    {
                        Y1 = ycoorPageReferenz,
                        X1 = linePosX + lineHorizontalOffset,
                        Y2 = yPositionStationierung,
                        X2 = linePosX + lineHorizontalOffset,
                        Stroke = Brushes.Black
                    };

                    tvGrafik.Children.Add(linieRcVertikal2);
                    var diffy = yPositionStationierung - ycoorPageReferenz;
                    if (diffy > 0)
                    {
                        Rectangle rechts = new Rectangle();
                        Canvas.SetLeft(rechts, linePosX);
                        Canvas.SetTop(rechts, ycoorPageReferenz);
                        rechts.Width = linieRcVertikal2.X1 - linieRcVertikal.X1;
                        rechts.Height = diffy;
                        rechts.Fill = Brushes.LightGray;
                        tvGrafik.Children.Add(rechts);
                    }
                    // A grey tick across the pipe marks the finding and then leads to the start of
                    // its station label.
                    Line linieRcHorizontal = new Line()
                    {
                        Y1 = yPositionStationierung,
                        X1 = linePosX + lineHorizontalOffset / 2,
                        Y2 = yPositionStationierung,
                        X2 = linePosX + lineHorizontalOffset + lineHorizontalOffset / 2,
                        Stroke = Brushes.LightGray
                    };
                    tvGrafik.Children.Add(linieRcHorizontal);
                    Line linieText = new Line()
                    {
                        Y1 = yPositionStationierung,
                        X1 = linePosX + lineHorizontalOffset + lineHorizontalOffset / 2,
                        Y2 = startY - meldung.ActualHeight + stationierung.ActualHeight,
                        X2 = lineRCPosX,
                        Stroke = Brushes.LightGray
                    };
                    tvGrafik.Children.Add(linieText);
                    Line linieText2 = new Line()
                    {
                        Y1 = startY - meldung.ActualHeight + stationierung.ActualHeight,
                        X1 = lineRCPosX,
                        Y2 = startY - meldung.ActualHeight + stationierung.ActualHeight,
                        X2 = lineRCPosX + lineStationPosX,
                        Stroke = Brushes.LightGray,
                    };
                    tvGrafik.Children.Add(linieText2);
                    // For a finding with a photo, a grey leader runs from the left pipe wall to
                    // the bottom right corner of that photo.
                    if (addFoto)
                    {
                        Line linieLR = new Line()
                        {
                            Y1 = yPositionStationierung,
                            X1 = linePosX,
                            Y2 = yPositionStationierung,
                            X2 = linePosX - lineHorizontalOffset / 2,
                            Stroke = Brushes.LightGray
                        };
                        tvGrafik.Children.Add(linieLR);

                        Line linieFoto = new Line()
                        {
                            Y1 = yPositionStationierung,
                            X1 = linePosX - lineHorizontalOffset / 2,
                            Y2 = startY2 - 20,
                            X2 = 0 + img.Width + lineHorizontalOffset / 2,
                            Stroke = Brushes.LightGray
                        };
                        tvGrafik.Children.Add(linieFoto);

                        Line linieFoto11 = new Line()
                        {
                            Y1 = startY2 - 20,
                            X1 = 0 + img.Width + lineHorizontalOffset / 2,
                            Y2 = startY2 - 20,
                            X2 = 0 + img.Width,
                            Stroke = Brushes.LightGray
                        };
                        tvGrafik.Children.Add(linieFoto11);
                        if (addFoto && underExposed)
                        {
                            TextBlock photoName = new TextBlock();
                            photoName.Arrange(new Rect());
                            photoName.FontFamily = new FontFamily("Arial");
                            photoName.FontSize = FONT_SIZE;
                            photoName.Text = _feststellungen[_aktFeststellungIndex].FotoName.Name;
                            Canvas.SetTop(photoName, linieFoto11.Y2);
                            Canvas.SetLeft(photoName, 0);
                            tvGrafik.Children.Add(photoName);
                        }
                    }
                    // Becomes the reference for the next finding's distance and for the next
                    // segment of pipe.
                    _vorherigeStationierung = yPosition;
                    ycoorPageReferenz = yPositionStationierung;
                    _aktFeststellungIndex++;
                }
                else
                {
                    //wenn neue Seite anfängt
                    offsetWegenCanvasBeginn = 0;

                    // No finding was placed yet on this page, so the pipe continues from the
                    // station where the page began.
                    if ((Math.Abs(_vorherigeStationierung - 0) < EPSILON) && (_stationierungLetzteSeite > 0))
                    {
                        _vorherigeStationierung = _stationierungLetzteSeite;
                    }


                    // Pixels left below the last placed finding are turned into metres of pipe,
                    // but not past the station of the finding that did not fit. Example at scale
                    // 100: 300 px left is about 7.9 m; from 10.0 m with the next finding at 14.0
                    // m, only 4.0 m is drawn.
                    _restPixel = tvGrafik.Height - ycoorPageReferenz - offsetWegenCanvasBeginn;

                    _meter2 = _restPixel / (pixelProMeter);
                    var endeStationierung = (double)_feststellungen[_aktFeststellungIndex].Stationierung;
                    if (_vorherigeStationierung + _meter2 > endeStationierung)
                    {
                        _meter2 = endeStationierung - _vorherigeStationierung;
                    }

                    _vorherigeStationierungMeter = _vorherigeStationierung + _meter2;
                    // Pipe y values are measured from the station at the top of the page.
                    _rohrLineYStart = _vorherigeStationierung * pixelProMeter - _stationierungLetzteSeite * pixelProMeter + offsetWegenCanvasBeginn;
                    _rohrLineYEnde = _vorherigeStationierungMeter * pixelProMeter - _stationierungLetzteSeite * pixelProMeter + offsetWegenCanvasBeginn;

                    var rohrLine = new Line()
                    {
                        Y1 = _rohrLineYStart,
                        X1 = linePosX,
                        Y2 = _rohrLineYEnde,
                        X2 = linePosX,
                        Stroke = Brushes.Black,
                    };
                    tvGrafik.Children.Add(rohrLine);

                    var rohrLine2 = new Line()
                    {
                        Y1 = _rohrLineYStart,
                        X1 = linePosX + lineHorizontalOffset,
                        Y2 = _rohrLineYEnde,
                        X2 = linePosX + lineHorizontalOffset,
                        Stroke = Brushes.Black,

                    };
                    tvGrafik.Children.Add(rohrLine2);

                    var diffy2 = _rohrLineYEnde - _rohrLineYStart;
                    if (diffy2 > 0)
                    {
                        Rectangle rechts = new Rectangle();
                        Canvas.SetLeft(rechts, linePosX);
                        Canvas.SetTop(rechts, _rohrLineYStart);
                        rechts.Width = rohrLine2.X1 - rohrLine.X1;
                        rechts.Height = diffy2;
                        rechts.Fill = Brushes.LightGray;
                        tvGrafik.Children.Add(rechts);
                    }
                    // The current finding stays unplaced, so the next call starts the new page
                    // with it.
                    hasMorePages = true;
                    _aktSeite++;
                    break;
                }
                // 10 px gap between the texts of consecutive findings.
                startY += 10;
            }

            _vorherigeStationierungMeter = _vorherigeStationierung + _meter2;
            _rohrLineYStart = _vorherigeStationierung * pixelProMeter - _stationierungLetzteSeite * pixelProMeter + offsetWegenCanvasBeginn;
            _rohrLineYEnde = _vorherigeStationierungMeter * pixelProMeter - _stationierungLetzteSeite * pixelProMeter + offsetWegenCanvasBeginn;
            // The station where this page's pipe ends becomes the top of the next page, so the
            // next call measures from it.
            _stationierungLetzteSeite = _vorherigeStationierung + _meter2;
            _aktSeite++;
            // After the last finding, a text block is added below both the text and the pipe, at
            // least 35 px below the last pipe mark. Then the paging state is reset, so a new build
            // (as in DoBestFit) starts again with the first finding on page 1.
            if (hasMorePages == false)
            {
                if (!_onlyMaßnahmenLegende)
                {
                    TextBlock checkText = new TextBlock();
                    checkText.FontFamily = new FontFamily("Arial");
                    checkText.FontSize = 13;
                    Canvas.SetLeft(checkText, lineRCPosX);
                    if (startY > ycoorPageReferenz + 35)
                    {
                        Canvas.SetTop(checkText, startY + 5);
                    }
                    else
                    {
                        Canvas.SetTop(checkText, ycoorPageReferenz + 35);
                    }
                    tvGrafik.Children.Add(checkText);
                }
                _aktSeite = 1;
                _aktFeststellungIndex = 0;
                _stationierungLetzteSeite = 0;
                _onlyMaßnahmenLegende = false;
            }
            return tvGrafik;
        }

        /// <summary>
        /// Returns null for a null, empty or missing path. Otherwise the file is read fully into
        /// memory, so the bitmap keeps no handle on it after loading.
        /// </summary>
        public BitmapImage BitmapImageFromFile(string fileName)
        {
            if (fileName == null || fileName == "" || !File.Exists(fileName))
            {
                return null;
            }
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
            bitmap.EndInit();
            return bitmap;
        }

        /// <summary>
        /// Raised by UpdateBericht after each page has been added.
        /// </summary>
        public event Action PageFinished;
    }
}
