/*
 * Holds the layout and styling of one report property element: a description cell and a value cell
 * placed on a grid, each with its own size, colour, font, alignment and text decoration. The
 * public x-prefixed fields hold the persisted state for XML serialization. The matching properties
 * are marked XmlIgnore, wrap those fields and raise property-change notifications for bound views.
 * Colour setters clear the stored brush of the same part. The display text is switched between the
 * value code and the value text according to KürzelZeigen.
 */
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Controls;
using pelriRel;

namespace CamEasy.ViewModels.BerichtVM
{
    public class EigenschaftData : ElementData
    {
        #region public felder
        /// <summary>
        /// XmlSerializer writes and reads only public fields here, because every property below
        /// carries XmlIgnore, so these fields and the initialised ones further down are what
        /// survive a save and load.
        /// </summary>
        public double xHeightRow2;
        public bool xIsTextMehrzeilig;
        public bool xKürzelZeigen;
        public int xGridColumnBeschreibung;
        public int xGridRowBeschreibung;
        public int xGridColumnWert;
        /// <summary>
        /// Private, so XmlSerializer does not write them and their values are not kept across a
        /// save and load.
        /// </summary>
        private bool xÜbernehmeBeschreibungWert;
        private bool xÜbernehmeWertVonSeite1;
        public int xGruppeNr;
        public int xEigenschaftNr;
        public int xObjektEbene;
        public int xEigenschaftTyp;
        public string xBezeichnungText;
        public string xBeispielText;
        public bool xFestePosition;
        public bool xIsSonderEigenschaft;
        public string xSonderEigenschaft;
        public System.Windows.HorizontalAlignment xBeschreibungAlignment;
        public System.Windows.HorizontalAlignment xWertAlignment;
        public TextDecorationLocation xBeschreibungTextDecorationLocation;
        /// <summary>
        /// Brushes live in private fields and are never serialized; only the colours held in the
        /// public fields persist.
        /// </summary>
        private Brush _beschreibungTextDecorationBrush;
        public TextDecorationLocation xWertTextDecorationLocation;
        private Brush _wertTextDecorationBrush;
        private Brush _backgroundBeschreibungBrush;
        private Brush _backgroundWertBrush;
        private Brush _textBrushBeschreibung;
        private Brush _textBrushWert;
        private string _wertCode;
        private string _bezeichnungCode;
        private string _wertText;
        private string _anzeigeText;
        #endregion

        [XmlIgnore]
        public UIElement Visual
        {
            get
            {
                // The getter calls UpdateUCVisualEditMode only while ucVisual is null; once it is
                // set, every later read returns the same element unchanged.
                if (ucVisual == null)
                {
                    ucVisual = null;
                    UpdateUCVisualEditMode();
                    ucVisual.Background = Brushes.Transparent;
                }

                return ucVisual;
            }
        }

        [XmlIgnore]
        public UIElement VisualEdit
        {
            get { return ucEdit ?? (ucEdit = null); }
        }

        [XmlIgnore]
        public bool FestePosition
        {
            get { return xFestePosition; }
            set { xFestePosition = value; }
        }

        [XmlIgnore]
        public Brush BackgroundWertBrush
        {
            get { return _backgroundWertBrush ?? (_backgroundWertBrush = null); }
            set
            {
                _backgroundWertBrush = value;
                OnPropertyChanged("BackgroundWertBrush");
            }
        }

        [XmlIgnore]
        public double TextSizeBeschreibung
        {
            get { return xTextSizeBeschreibung; }
            set
            {
                xTextSizeBeschreibung = value;
                OnPropertyChanged("TextSizeBeschreibung");
            }
        }

        [XmlIgnore]
        public double TextSizeWert
        {
            get { return xTextSizeWert; }
            set
            {
                xTextSizeWert = value;
                OnPropertyChanged("TextSizeWert");
            }
        }

        /// <summary>
        /// Clearing the description brush raises that brush's change notification before this one,
        /// so anything bound to the brush re-reads it whenever the colour changes.
        /// </summary>
        [XmlIgnore]
        public Color TextColourBeschreibung
        {
            get { return xTextColourBeschreibung; }
            set
            {
                xTextColourBeschreibung = value;
                TextBrushBeschreibung = null;
                OnPropertyChanged("TextColourBeschreibung");
            }
        }

        [XmlIgnore]
        public Brush TextBrushBeschreibung
        {
            get { return _textBrushBeschreibung ?? (_textBrushBeschreibung = null); }
            set
            {
                _textBrushBeschreibung = value;
                OnPropertyChanged("TextBrushBeschreibung");
            }
        }

        /// <summary>
        /// Works like TextColourBeschreibung but for the value cell: the value brush is cleared and
        /// notified first, then the colour change is announced.
        /// </summary>
        [XmlIgnore]
        public Color TextColourWert
        {
            get { return xTextColourWert; }
            set
            {
                xTextColourWert = value;
                TextBrushWert = null;
                OnPropertyChanged("TextColourWert");
            }
        }

        [XmlIgnore]
        public Brush TextBrushWert
        {
            get { return _textBrushWert ?? (_textBrushWert = null); }
            set
            {
                _textBrushWert = value;
                OnPropertyChanged("TextBrushWert");
            }
        }

        /// <summary>
        /// Changing the flag re-selects the display text at once: true shows WertCode, false shows
        /// WertText, and AnzeigeText raises its own notification.
        /// </summary>
        [XmlIgnore]
        public bool KürzelZeigen
        {
            get { return xKürzelZeigen; }
            set
            {
                xKürzelZeigen = value;
                AnzeigeText = (value) ? WertCode : WertText;
                OnPropertyChanged("KürzelZeigen");
            }
        }

        [XmlIgnore]
        public string BezeichnungText
        {
            get { return xBezeichnungText; }
            set
            {
                xBezeichnungText = value;
                OnPropertyChanged("BezeichnungText");
            }
        }

        [XmlIgnore]
        public string BeispielText
        {
            get { return xBeispielText; }
            set { xBeispielText = value; }
        }

        [XmlIgnore]
        public int GridColumnBeschreibung
        {
            get { return xGridColumnBeschreibung; }
            set
            {
                xGridColumnBeschreibung = value;
                OnPropertyChanged("GridColumnBeschreibung");
            }
        }

        [XmlIgnore]
        public int GridRowBeschreibung
        {
            get { return xGridRowBeschreibung; }
            set
            {
                xGridRowBeschreibung = value;
                OnPropertyChanged("GridRowBeschreibung");
            }
        }

        /// <summary>
        /// A stored span of zero or less reads as 1, so a grid never receives an invalid span; the
        /// field itself keeps whatever was stored.
        /// </summary>
        [XmlIgnore]
        public int GridColumnSpanBeschreibung
        {
            get { return (xGridColumnSpanBeschreibung <= 0) ? 1 : xGridColumnSpanBeschreibung; }
            set
            {
                xGridColumnSpanBeschreibung = value;
                OnPropertyChanged("GridColumnSpanBeschreibung");
            }
        }

        [XmlIgnore]
        public int GridRowSpanBeschreibung
        {
            get { return (xGridRowSpanBeschreibung <= 0) ? 1 : xGridRowSpanBeschreibung; }
            set
            {
                xGridRowSpanBeschreibung = value;
                OnPropertyChanged("GridRowSpanBeschreibung");
            }
        }

        /// <summary>
        /// The getter also writes back to the field.
        /// </summary>
        [XmlIgnore]
        public int GridColumnWert
        {
            get
            {
                // When the value cell sits at column 1 of row 1, it is moved to column 0 and the
                // change is kept in the field, so the next save writes 0. Example: column 1, row 1
                // reads as 0; column 1, row 0 is returned unchanged.
                if (xGridColumnWert == 1 && xGridRowWert == 1) xGridColumnWert = 0;
                return xGridColumnWert;
            }
            set
            {
                xGridColumnWert = value;
                OnPropertyChanged("GridColumnWert");
            }
        }

        [XmlIgnore]
        public int GridRowWert
        {
            get { return xGridRowWert; }
            set
            {
                xGridRowWert = value;
                OnPropertyChanged("GridRowWert");
            }
        }

        [XmlIgnore]
        public int GridColumnSpanWert
        {
            get { return (xGridColumnSpanWert <= 0) ? 1 : xGridColumnSpanWert; }
            set
            {
                xGridColumnSpanWert = value;
                OnPropertyChanged("GridColumnSpanWert");
            }
        }

        /// <summary>
        /// These identity properties raise no notifications, so changing them does not refresh
        /// bound views.
        /// </summary>
        [XmlIgnore]
        public int GruppeNr
        {
            get { return xGruppeNr; }
            set { xGruppeNr = value; }
        }

        [XmlIgnore]
        public int EigenschaftNr
        {
            get { return xEigenschaftNr; }
            set { xEigenschaftNr = value; }
        }

        [XmlIgnore]
        public int ObjektEbene
        {
            get { return xObjektEbene; }
            set { xObjektEbene = value; }
        }

        [XmlIgnore]
        public int EigenschaftTyp
        {
            get { return xEigenschaftTyp; }
            set { xEigenschaftTyp = value; }
        }

        /// <summary>
        /// No notification is raised for the code itself; only AnzeigeText notifies.
        /// </summary>
        [XmlIgnore]
        public string WertCode
        {
            get { return _wertCode; }
            set
            {
                _wertCode = value;
                // The display text follows the new code only when KürzelZeigen is true; otherwise
                // WertText is re-applied as it currently stands.
                AnzeigeText = (KürzelZeigen) ? value : WertText;
            }
        }

        [XmlIgnore]
        public string BezeichnungCode
        {
            get { return _bezeichnungCode; }
            set { _bezeichnungCode = value; }
        }

        /// <summary>
        /// Setting WertText does not refresh AnzeigeText. Set it before WertCode or KürzelZeigen so
        /// that the display text picks up the new value.
        /// </summary>
        [XmlIgnore]
        public string WertText
        {
            get { return _wertText; }
            set { _wertText = value; }
        }
        [XmlIgnore]
        public string Format
        {
            get { return xFormat; }
            set { xFormat = value; }
        }

        [XmlIgnore]
        public string AnzeigeText
        {
            get { return _anzeigeText; }
            set
            {
                _anzeigeText = value;
                OnPropertyChanged("AnzeigeText");
            }
        }

        [XmlIgnore]
        public HorizontalAlignment BeschreibungAlignment
        {
            get { return xBeschreibungAlignment; }
            set
            {
                xBeschreibungAlignment = value;
                OnPropertyChanged("BeschreibungAlignment");
            }
        }

        [XmlIgnore]
        public HorizontalAlignment WertAlignment
        {
            get { return xWertAlignment; }
            set
            {
                xWertAlignment = value;
                OnPropertyChanged("WertAlignment");
            }
        }

        /// <summary>
        /// Weight and style are held as name strings rather than FontWeight or FontStyle values, so
        /// they serialize as plain text.
        /// </summary>
        [XmlIgnore]
        public string BeschreibungFontWeight
        {
            get { return xBeschreibungFontWeight; }
            set
            {
                xBeschreibungFontWeight = value;
                OnPropertyChanged("BeschreibungFontWeight");
            }
        }
        [XmlIgnore]
        public string WertFontWeight
        {
            get { return xWertFontWeight; }
            set
            {
                xWertFontWeight = value;
                OnPropertyChanged("WertFontWeight");
            }
        }

        [XmlIgnore]
        public string BeschreibungFontStyle
        {
            get { return xBeschreibungFontStyle; }
            set
            {
                xBeschreibungFontStyle = value;
                OnPropertyChanged("BeschreibungFontStyle");
            }
        }

        [XmlIgnore]
        public string WertFontStyle
        {
            get { return xWertFontStyle; }
            set
            {
                xWertFontStyle = value;
                OnPropertyChanged("WertFontStyle");
            }
        }

        [XmlIgnore]
        public TextDecorationLocation BeschreibungTextDecorationLocation
        {
            get { return xBeschreibungTextDecorationLocation; }
            set
            {
                xBeschreibungTextDecorationLocation = value;
                OnPropertyChanged("BeschreibungTextDecorationLocation");
            }
        }

        [XmlIgnore]
        public Color BeschreibungTextDecorationColour
        {
            get { return xBeschreibungTextDecorationColour; }
            set
            {
                xBeschreibungTextDecorationColour = value;
                BeschreibungTextDecorationBrush = null;
                OnPropertyChanged("BeschreibungTextDecorationColour");
            }
        }
        /// <summary>
        /// Set to null by BeschreibungTextDecorationColour each time that colour changes.
        /// </summary>
        [XmlIgnore]
        public Brush BeschreibungTextDecorationBrush
        {
            get { return _beschreibungTextDecorationBrush ?? (_beschreibungTextDecorationBrush = null); }
            set
            {
                _beschreibungTextDecorationBrush = value;
                OnPropertyChanged("BeschreibungTextDecorationBrush");
            }
        }

        [XmlIgnore]
        public double BeschreibungTextDecorationThickness
        {
            get { return xBeschreibungTextDecorationThickness; }
            set
            {
                xBeschreibungTextDecorationThickness = value;
                OnPropertyChanged("BeschreibungTextDecorationThickness");
            }
        }

        [XmlIgnore]
        public TextDecorationLocation WertTextDecorationLocation
        {
            get { return xWertTextDecorationLocation; }
            set
            {
                xWertTextDecorationLocation = value;
                OnPropertyChanged("WertTextDecorationLocation");
            }
        }

        [XmlIgnore]
        public Color WertTextDecorationColour
        {
            get { return xWertTextDecorationColour; }
            set
            {
                xWertTextDecorationColour = value;
                WertTextDecorationBrush = null;
                OnPropertyChanged("WertTextDecorationColour");
            }
        }

        /// <summary>
        /// Set to null by WertTextDecorationColour each time that colour changes.
        /// </summary>
        [XmlIgnore]
        public Brush WertTextDecorationBrush
        {
            get { return _wertTextDecorationBrush ?? (_wertTextDecorationBrush = null); }
            set
            {
                _wertTextDecorationBrush = value;
                OnPropertyChanged("WertTextDecorationBrush");
            }
        }

        [XmlIgnore]
        public double WertTextDecorationThickness
        {
            get { return xWertTextDecorationThickness; }
            set
            {
                xWertTextDecorationThickness = value;
                OnPropertyChanged("WertTextDecorationThickness");
            }
        }

        /// <summary>
        /// Field initialisers run before either constructor body, so both constructors start from
        /// these defaults, and XML deserialization then overwrites them with stored values.
        /// </summary>
        public double xWidthColumn1 = 100.0;
        public double xWidthColumn2 = 100.0;
        public double xHeightRow1 = 25.0;
        public Color xBackgroundBeschreibung = Colors.Transparent;
        public Color xBackgroundWert = Colors.Transparent;
        public double xTextSizeBeschreibung = 10.0;
        public double xTextSizeWert = 10.0;
        public Color xTextColourBeschreibung = Colors.Black;
        public Color xTextColourWert = Colors.Black;
        public string xFormat = "";
        /// <summary>
        /// Both cells default to spanning two columns; the value defaults to row 1, below the
        /// description, whose row field defaults to 0.
        /// </summary>
        public int xGridColumnSpanBeschreibung = 2;
        public int xGridRowSpanBeschreibung = 1;
        public int xGridRowWert = 1;
        public int xGridColumnSpanWert = 2;
        public int xGridRowSpanWert = 1;
        public string xBeschreibungFontWeight = FontWeights.Bold.ToString();
        public string xWertFontWeight = FontWeights.Normal.ToString();
        public string xBeschreibungFontStyle = FontStyles.Normal.ToString();
        public string xWertFontStyle = FontStyles.Normal.ToString();
        public Color xBeschreibungTextDecorationColour = Colors.Transparent;
        public double xBeschreibungTextDecorationThickness = 1.0;
        public Color xWertTextDecorationColour = Colors.Transparent;
        public double xWertTextDecorationThickness = 1.0;

        #region constructor
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create an instance before it fills
        /// the public fields.
        /// </summary>
        public EigenschaftData()
        {
        }

        /// <summary>
        /// Assigns the fields directly rather than the properties, so no change notifications are
        /// raised during construction; xTop and xLeft belong to the base element.
        /// </summary>
        public EigenschaftData(double top, double left, int gruppeNr, int eigenschaftNr, int objektEbene, int eigenschaftTyp, string bezeichnungText, string beispielText, string sonderEigenschaft)
        {
            xTop = top;
            xLeft = left;
            xGruppeNr = gruppeNr;
            xEigenschaftNr = eigenschaftNr;
            xObjektEbene = objektEbene;
            xEigenschaftTyp = eigenschaftTyp;
            xBezeichnungText = bezeichnungText;
            xBeispielText = beispielText;
            xSonderEigenschaft = sonderEigenschaft;
        }
        #endregion
    }
}
