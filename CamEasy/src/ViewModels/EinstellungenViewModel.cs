/*
 * Backs the settings page: date and time, frequency, auto pause, the language flag and the two
 * address-input switches. InitData fills the bindable properties from the application settings.
 * The button methods change those properties or open further overlays for language, report header,
 * house coordinates and the number pad. EinstellungenOk writes changed values back and sets the
 * clock through an external program. Both address switches count only when the stored language is
 * DE, and IsLanguageDE must be set before they are assigned, because their setters read it. Auto
 * pause and Festwortspeicher deletion take effect at once through event handlers, not on
 * EinstellungenOk.
 */
namespace CamEasy.ViewModels
{
    using Caliburn.Micro;
    using CamEasy.Festwortspeicher;
    using CamEasy.UserControls;
    using pelriRel;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Enthält die Logik der Einstellungssseite.
    /// </summary>
    public class EinstellungenViewModel : ScreenWithOverlay
    {
        #region -   Fields and Properties   -
        /// <summary>
        /// Referenz auf MainViewModel.
        /// </summary>
        private MainViewModel _mainViewModel;

        /// <summary>
        /// Wert zur Einstellung des Datums.
        /// </summary>
        private DateTime _dateTime;
        /// <summary>
        /// Date chosen for the clock; DatumUhrzeitSetzen uses only its Date part, and the time of
        /// day comes from SelectedTime or the current time.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                return _dateTime;
            }
            set
            {
                if (_dateTime != value)
                {
                    _dateTime = value;
                    NotifyOfPropertyChange(() => DateTime);
                }
            }
        }
        /// <summary>
        /// Time of day edited by PlusButton and MinusButton, whose bounds keep it between 00:00:00
        /// and 23:59:59.
        /// </summary>
        private TimeSpan _selectedTime;
        public TimeSpan SelectedTime
        {
            get
            {
                return _selectedTime;
            }
            set
            {
                if (_selectedTime != value)
                {
                    _selectedTime = value;
                    NotifyOfPropertyChange(() => SelectedTime);
                }
            }
        }
        /// <summary>
        /// Snapshot of SelectedTime taken in InitData; DatumUhrzeitSetzen compares against it to
        /// tell whether the user changed the time.
        /// </summary>
        public TimeSpan VorherigeUhrzeit { get; set; }

        /// <summary>
        /// Liste der verfügbaren Sprachen.
        /// </summary>
        public List<string> SprachenList { get; set; } = new List<string>();

        /// <summary>
        /// Quellpfad der Sprachflagge.
        /// </summary>
        public string ImageSource { get; internal set; }

        /// <summary>
        /// Status ob Hauskoordinaten und/ oder unterstützte Adresseingabe aktiv sind.
        /// </summary>
        private bool _isUnterstützteAdresseingabeVisible;
        /// <summary>
        /// Set only by the HauskoordinatenAktiv setter, and true only while house coordinates are
        /// active and the language is DE.
        /// </summary>
        public bool IsUnterstützteAdresseingabeVisible
        {
            get
            {
                return _isUnterstützteAdresseingabeVisible;
            }
            set
            {
                if (_isUnterstützteAdresseingabeVisible != value)
                {
                    _isUnterstützteAdresseingabeVisible = value;
                    NotifyOfPropertyChange(() => IsUnterstützteAdresseingabeVisible);
                }
            }
        }

        /// <summary>
        /// Gibt an ob es sich um die das deutsche Land handelt.
        /// </summary>
        public bool IsLanguageDE { get; set; }

        /// <summary>
        /// Gewählte Frequenz.
        /// </summary>
        public short Frequenz { get; set; }

        /// <summary>
        /// Liste möglicher Frequenzen.
        /// </summary>
        public List<short> FrequenzListe { get; set; } = new List<short>();

        /// <summary>
        /// Eingestellte Sprache.
        /// </summary>
        public string AktSprache { get; set; }

        /// <summary>
        /// Eingestellte Autopause.
        /// </summary>
        public int AktAutopause { get; set; }

        /// <summary>
        /// Rahmenstärke der Hauskoordinaten-Schaltfläche.
        /// </summary>
        private int _hauskoordinatenBorderThickness;
        public int HauskoordinatenBorderThickness
        {
            get
            {
                return _hauskoordinatenBorderThickness;
            }
            set
            {
                if (_hauskoordinatenBorderThickness != value)
                {
                    _hauskoordinatenBorderThickness = value;
                    NotifyOfPropertyChange(() => HauskoordinatenBorderThickness);
                }
            }
        }
        private SolidColorBrush _hauskoordinatenBackground;
        /// <summary>
        /// Unlike most setters here, this one notifies on every assignment, even when the same
        /// brush is set again.
        /// </summary>
        public SolidColorBrush HauskoordinatenBackground
        {
            get
            {
                return _hauskoordinatenBackground;
            }
            set
            {
                _hauskoordinatenBackground = value;
                NotifyOfPropertyChange(() => HauskoordinatenBackground);
            }
        }
        private bool _hauskoordinaten;
        /// <summary>
        /// The setter stores the value as given, but the visuals depend on both the value and
        /// IsLanguageDE. Only when both are true does it show the active look: text, no border and
        /// the Brush_Renveno background. Otherwise it shows the inactive look with a 2-pixel border
        /// and a transparent background. It always raises a notification.
        /// </summary>
        public bool HauskoordinatenAktiv
        {
            get
            {
                return _hauskoordinaten;
            }
            set
            {
                _hauskoordinaten = value;
                // Example: with language EN and value true, _hauskoordinaten becomes true but the
                // page shows "Adresseingabe deaktiviert".
                if (_hauskoordinaten && IsLanguageDE)
                {
                    IsUnterstützteAdresseingabeVisible = true;
                    HauskoordinatenText = "Adresseingabe aktiviert";
                    HauskoordinatenBorderThickness = 0;
                    HauskoordinatenBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                }
                else
                {
                    IsUnterstützteAdresseingabeVisible = false;
                    HauskoordinatenText = "Adresseingabe deaktiviert";
                    HauskoordinatenBorderThickness = 2;
                    HauskoordinatenBackground = Brushes.Transparent;
                }
                NotifyOfPropertyChange(() => HauskoordinatenAktiv);
            }
        }
        private string _hauskoordinatenText;
        public string HauskoordinatenText
        {
            get
            {
                return _hauskoordinatenText;
            }
            set
            {
                if (_hauskoordinatenText != value)
                {
                    _hauskoordinatenText = value;
                    NotifyOfPropertyChange(() => HauskoordinatenText);
                }
            }
        }

        /// <summary>
        /// Ob Bedieneinheit gesperrt wird.
        /// </summary>
        private bool _isDisabled;
        public bool IsDisabled
        {
            get
            {
                return _isDisabled;
            }
            set
            {
                if (_isDisabled != value)
                {
                    _isDisabled = value;
                    NotifyOfPropertyChange(() => IsDisabled);
                }
            }
        }

        /// <summary>
        /// Klasse zum Auswählen des Autopause-Wert auf Rev-Samples.
        /// </summary>
        private NumTastaturViewModel _numTastaturViewModel;

        /// <summary>
        /// Rahmenstärke der Schaltfläche für unterstützte Adresseingabe.
        /// </summary>
        private int _unterstützteAdresseingabeBorderThickness;
        public int UnterstützteAdresseingabeBorderThickness
        {
            get
            {
                return _unterstützteAdresseingabeBorderThickness;
            }
            set
            {
                if (_unterstützteAdresseingabeBorderThickness != value)
                {
                    _unterstützteAdresseingabeBorderThickness = value;
                    NotifyOfPropertyChange(() => UnterstützteAdresseingabeBorderThickness);
                }
            }
        }
        private SolidColorBrush _unterstützteAdresseingabeBackground;
        public SolidColorBrush UnterstützteAdresseingabeBackground
        {
            get
            {
                return _unterstützteAdresseingabeBackground;
            }
            set
            {
                _unterstützteAdresseingabeBackground = value;
                NotifyOfPropertyChange(() => UnterstützteAdresseingabeBackground);
            }
        }
        private bool _unterstützteAdresseingabe;
        /// <summary>
        /// Unlike HauskoordinatenAktiv, this setter ignores the language; InitData and
        /// Hauskoordinaten set it false where it must be off.
        /// </summary>
        public bool UnterstützteAdresseingabeAktiv
        {
            get
            {
                return _unterstützteAdresseingabe;
            }
            set
            {
                _unterstützteAdresseingabe = value;
                if (_unterstützteAdresseingabe)
                {
                    UnterstützteAdresseingabeText = "Unterstützte Adresseingabe aktiviert";
                    UnterstützteAdresseingabeBorderThickness = 0;
                    UnterstützteAdresseingabeBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                }
                else
                {
                    UnterstützteAdresseingabeText = "Unterstützte Adresseingabe deaktiviert";
                    UnterstützteAdresseingabeBorderThickness = 2;
                    UnterstützteAdresseingabeBackground = Brushes.Transparent;
                }
                NotifyOfPropertyChange(() => UnterstützteAdresseingabeAktiv);
            }
        }
        private string _unterstützteAdresseingabeText;
        public string UnterstützteAdresseingabeText
        {
            get
            {
                return _unterstützteAdresseingabeText;
            }
            set
            {
                if (_unterstützteAdresseingabeText != value)
                {
                    _unterstützteAdresseingabeText = value;
                    NotifyOfPropertyChange(() => UnterstützteAdresseingabeText);
                }
            }
        }
        private bool _isHourSelected;
        /// <summary>
        /// Selection flag for the hour segment of the time editor. The setter swaps that segment's
        /// background between Brush_Selected and Brush_Renveno, and each of HourButton,
        /// MinuteButton and SecondButton sets exactly one of the three flags true.
        /// </summary>
        public bool IsHourSelected
        {
            get
            {
                return _isHourSelected;
            }
            set
            {
                if (_isHourSelected != value)
                {
                    _isHourSelected = value;
                    if (_isHourSelected)
                    {
                        HourBackground = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
                    }
                    else
                    {
                        HourBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                    }
                    NotifyOfPropertyChange(() => IsHourSelected);
                }
            }
        }
        private bool _isMinuteSelected;
        public bool IsMinuteSelected
        {
            get
            {
                return _isMinuteSelected;
            }
            set
            {
                if (_isMinuteSelected != value)
                {
                    _isMinuteSelected = value;
                    if (_isMinuteSelected)
                    {
                        MinuteBackground = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
                    }
                    else
                    {
                        MinuteBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                    }
                    NotifyOfPropertyChange(() => IsMinuteSelected);
                }
            }
        }
        private bool _isSecondSelected;
        public bool IsSecondSelected
        {
            get
            {
                return _isSecondSelected;
            }
            set
            {
                if (_isSecondSelected != value)
                {
                    _isSecondSelected = value;
                    if (_isSecondSelected)
                    {
                        SecondBackground = (SolidColorBrush)Application.Current.Resources["Brush_Selected"];
                    }
                    else
                    {
                        SecondBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
                    }
                    NotifyOfPropertyChange(() => IsSecondSelected);
                }
            }
        }
        /// <summary>
        /// The initial background is read from the application resources when the instance is
        /// created, so Application.Current must exist by then.
        /// </summary>
        private SolidColorBrush _hourBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
        public SolidColorBrush HourBackground
        {
            get
            {
                return _hourBackground;
            }
            set
            {
                _hourBackground = value;
                NotifyOfPropertyChange(() => HourBackground);
            }
        }
        private SolidColorBrush _minuteBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
        public SolidColorBrush MinuteBackground
        {
            get
            {
                return _minuteBackground;
            }
            set
            {
                _minuteBackground = value;
                NotifyOfPropertyChange(() => MinuteBackground);
            }
        }
        private SolidColorBrush _secondBackground = (SolidColorBrush)Application.Current.Resources["Brush_Renveno"];
        public SolidColorBrush SecondBackground
        {
            get
            {
                return _secondBackground;
            }
            set
            {
                _secondBackground = value;
                NotifyOfPropertyChange(() => SecondBackground);
            }
        }
        #endregion -   Fields and Properties   -

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="mainViewModel">Referenz auf MainViewModel.</param>
        public EinstellungenViewModel(MainViewModel mainViewModel)
        {
            // Kept for the language dialog, which receives it in Sprache.
            _mainViewModel = mainViewModel;

            InitData();
        }
        #region -   Methods   -
        /// <summary>
        /// Daten aus Einstellungen auslesen, Sprachen-Objekte befüllen und Sprache sowie Land aus Einstellungen lesen.
        /// </summary>
        private void InitData()
        {
            // Date and time start from the current clock; VorherigeUhrzeit copies the starting
            // time so an untouched time can be detected later.
            DateTime = System.DateTime.Now;
            SelectedTime = System.DateTime.Now.TimeOfDay;
            VorherigeUhrzeit = SelectedTime;

            // Fixed frequency choices; the stored Frequenz is not checked against this list.
            FrequenzListe.Add(512);
            FrequenzListe.Add(633);
            FrequenzListe.Add(640);
            Frequenz = Properties.Settings.Default.Frequenz;
            AktAutopause = Properties.Settings.Default.Autopause;
            AktSprache = Properties.Settings.Default.Sprache;
            // Maps the stored language code to a flag image path; unknown codes leave ImageSource
            // null, and only "DE" sets IsLanguageDE.
            switch (Properties.Settings.Default.Sprache)
            {
                case "DE":
                    IsLanguageDE = true;
                    ImageSource = "/Bilder/flag_germany.png";
                    break;
                case "AUT":
                    ImageSource = "/Bilder/flag_austria.png";
                    break;
                case "CH-FR":
                    ImageSource = "/Bilder/flag_france_switzerland.png";
                    break;
                case "CH-IT":
                    ImageSource = "/Bilder/flag_chitaly.png";
                    break;
                case "CH-DE":
                    ImageSource = "/Bilder/flag_germany_switzerland.png";
                    break;
                case "CZ":
                    ImageSource = "/Bilder/flag_czech.png";
                    break;
                case "DK":
                    ImageSource = "/Bilder/flag_denmark.png";
                    break;
                case "EN":
                    ImageSource = "/Bilder/flag_great_britain.png";
                    break;
                case "ES":
                    ImageSource = "/Bilder/flag_spain.png";
                    break;
                case "FI":
                    ImageSource = "/Bilder/flag_finland.png";
                    break;
                case "FR":
                    ImageSource = "/Bilder/flag_france.png";
                    break;
                case "HR":
                    ImageSource = "/Bilder/flag_croatia.png";
                    break;
                case "IT":
                    ImageSource = "/Bilder/flag_italy.png";
                    break;
                case "NL":
                    ImageSource = "/Bilder/flag_netherlands.png";
                    break;
                case "NO":
                    ImageSource = "/Bilder/flag_norway.png";
                    break;
                case "PL":
                    ImageSource = "/Bilder/flag_poland.png";
                    break;
                case "RU":
                    ImageSource = "/Bilder/flag_russia.png";
                    break;
                case "SE":
                    ImageSource = "/Bilder/flag_sweden.png";
                    break;
                case "HE":
                    ImageSource = "/Bilder/flag_israel.png";
                    break;
                default:
                    break;
            }
            // Must come after the switch, because the HauskoordinatenAktiv setter reads
            // IsLanguageDE; outside DE both switches start off whatever is stored.
            if (IsLanguageDE)
            {
                HauskoordinatenAktiv = Properties.Settings.Default.Hauskoordinaten;
                UnterstützteAdresseingabeAktiv = Properties.Settings.Default.UnterstützteAdresseingabe;
            }
            else
            {
                HauskoordinatenAktiv = false;
                UnterstützteAdresseingabeAktiv = false;
            }
        }

        /// <summary>
        /// Ändern der Sprache.
        /// </summary>
        public void Sprache()
        {
            // SprachAuswahlViewModel gets the MainViewModel reference kept by the constructor.
            Global.Overlay.ShowGlobalOverlay<SprachAuswahlViewModel>(new SprachAuswahlViewModel(_mainViewModel), false, true);
        }

        /// <summary>
        /// Klick auf Berichtskopf.
        /// </summary>
        public void Berichtskopf()
        {
            // A new header dialog is built on each click, so it always starts from the stored
            // settings.
            Global.Overlay.ShowGlobalOverlay<BerichtskopfViewModel>(new BerichtskopfViewModel(), false, true);
        }

        /// <summary>
        /// Hauskoordinaten-Einstellungen.
        /// </summary>
        public void HauskoordinatenEinstellungen()
        {
            Global.Overlay.ShowGlobalOverlay<HauskoordinatenEinstellungViewModel>(new HauskoordinatenEinstellungViewModel(), false, true);
        }

        /// <summary>
        /// Alle Festwortspeicher löschen.
        /// </summary>
        public void FestwortspeicherLöschen()
        {
            // The handler is attached before the question is shown and removes itself after any
            // answer, so one confirmation triggers at most one deletion.
            Global.MeldungViewModel.ResultChanged += MeldungViewModel_ResultChanged;
            Global.MeldungViewModel.Show(MELDUNG_TYP.FRAGE, pelriRel.App.GetResourceString("s950"));
        }

        /// <summary>
        /// (De-)Aktiviert Hauskoordinaten sowie unterstützte Adresseingabe (falls zutreffend).
        /// </summary>
        public void Hauskoordinaten()
        {
            // Switching off also switches supported address input off; switching on leaves that
            // switch as it was.
            if (HauskoordinatenAktiv)
            {
                HauskoordinatenAktiv = false;
                UnterstützteAdresseingabeAktiv = false;
            }
            else
            {
                HauskoordinatenAktiv = true;
            }
        }

        /// <summary>
        /// Öffnet Screen zum Einstellen des Autopause-Wert auf Rev-Samples.
        /// </summary>
        public void Autopause()
        {
            // A fresh number pad is created each time, preset with the stored auto pause value;
            // the Deactivated handler reads its result.
            _numTastaturViewModel = new NumTastaturViewModel(App.GetResourceString("s126"), 0, Properties.Settings.Default.Autopause);
            _numTastaturViewModel.Deactivated += NumTastaturViewModel_Deactivated;
            Global.Overlay.ShowGlobalOverlay(_numTastaturViewModel, false, true);
        }

        /// <summary>
        /// Makes hours the segment that PlusButton and MinusButton change.
        /// </summary>
        public void HourButton()
        {
            IsHourSelected = true;
            IsMinuteSelected = false;
            IsSecondSelected = false;
        }

        public void MinuteButton()
        {
            IsHourSelected = false;
            IsMinuteSelected = true;
            IsSecondSelected = false;
        }

        public void SecondButton()
        {
            IsHourSelected = false;
            IsMinuteSelected = false;
            IsSecondSelected = true;
        }

        /// <summary>
        /// Steps the selected segment up by one without carrying: hours stop at 23, minutes and
        /// seconds at 59. Example: 09:59:30 with minutes selected stays 09:59:30. With no segment
        /// selected, the first press only selects seconds and leaves the time unchanged.
        /// </summary>
        public void PlusButton()
        {
            if (IsHourSelected)
            {
                if (SelectedTime.Hours < 23)
                {
                    SelectedTime = new TimeSpan(SelectedTime.Hours + 1, SelectedTime.Minutes, SelectedTime.Seconds);
                }
            }
            else if (IsMinuteSelected)
            {
                if (SelectedTime.Minutes < 59)
                {
                    SelectedTime = new TimeSpan(SelectedTime.Hours, SelectedTime.Minutes + 1, SelectedTime.Seconds);
                }
            }
            else if (IsSecondSelected)
            {
                if (SelectedTime.Seconds < 59)
                {
                    SelectedTime = new TimeSpan(SelectedTime.Hours, SelectedTime.Minutes, SelectedTime.Seconds + 1);
                }
            }
            else
            {
                SecondButton();
            }
        }

        /// <summary>
        /// Mirrors PlusButton with a floor of 0 per segment. Example: at 10:00:05 with minutes
        /// selected nothing changes; with seconds selected it becomes 10:00:04.
        /// </summary>
        public void MinusButton()
        {
            if (IsHourSelected)
            {
                if (SelectedTime.Hours > 0)
                {
                    SelectedTime = new TimeSpan(SelectedTime.Hours - 1, SelectedTime.Minutes, SelectedTime.Seconds);
                }
            }
            else if (IsMinuteSelected)
            {
                if (SelectedTime.Minutes > 0)
                {
                    SelectedTime = new TimeSpan(SelectedTime.Hours, SelectedTime.Minutes - 1, SelectedTime.Seconds);
                }
            }
            else if (IsSecondSelected)
            {
                if (SelectedTime.Seconds > 0)
                {
                    SelectedTime = new TimeSpan(SelectedTime.Hours, SelectedTime.Minutes, SelectedTime.Seconds - 1);
                }
            }
            else
            {
                SecondButton();
            }
        }

        /// <summary>
        /// (De-)Aktiviert unterstützte Adresseingabe.
        /// </summary>
        public void UnterstützteAdresseingabe()
        {
            // Flips the switch; the setter updates text, border and background to match.
            if (UnterstützteAdresseingabeAktiv)
            {
                UnterstützteAdresseingabeAktiv = false;
            }
            else
            {
                UnterstützteAdresseingabeAktiv = true;
            }
        }

        /// <summary>
        /// Autopause-Wert einstellen.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void NumTastaturViewModel_Deactivated(object sender, DeactivationEventArgs e)
        {
            // Stores only a confirmed dialog that has a value, clamping zero and negatives to 0:
            // -5 is saved as 0, 12 as 12. The value is saved at once, independent of
            // EinstellungenOk.
            if (_numTastaturViewModel.DialogResult)
            {
                if (_numTastaturViewModel.Result.HasValue)
                {
                    if (_numTastaturViewModel.Result.Value <= 0)
                    {
                        Properties.Settings.Default.Autopause = 0;
                    }
                    else
                    {
                        Properties.Settings.Default.Autopause = (int)_numTastaturViewModel.Result.Value;
                    }
                    Properties.Settings.Default.Save();
                }
            }
            // Detaching and clearing the field releases this number pad, and the next Autopause
            // call builds a new one.
            _numTastaturViewModel.Deactivated -= NumTastaturViewModel_Deactivated;
            _numTastaturViewModel = null;
        }

        /// <summary>
        /// View abbrechen - Einstellungen nicht speichern.
        /// </summary>
        public void EinstellungenAbbruch()
        {
            // Closes without writing; auto pause and Festwortspeicher deletion were already
            // applied when confirmed.
            this.TryClose();
        }

        /// <summary>
        /// Öffnet das Programm automatisch neu.
        /// </summary>
        /// <param name="applicationName">Anwendungsname. z.B. "XYZ.exe".</param>
        private static void RestartApp(string applicationName)
        {
            try
            {
                MainViewModel main = new MainViewModel();
                main.ShutdownApp();
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
            }
            Process.Start(applicationName, "");
        }

        /// <summary>
        /// Einstellungen speichern.
        /// </summary>
        public void EinstellungenOk()
        {
            // The clock is set first, on every confirm, even when date and time were not touched.
            DatumUhrzeitSetzen(DateTime, SelectedTime);
            if (Frequenz != Properties.Settings.Default.Frequenz)
            {
                Properties.Settings.Default.Frequenz = Frequenz;
            }
            // Both address switches are written only under DE, so values stored for other
            // languages are kept.
            if ((HauskoordinatenAktiv != Properties.Settings.Default.Hauskoordinaten) && IsLanguageDE)
            {
                Properties.Settings.Default.Hauskoordinaten = HauskoordinatenAktiv;
            }
            if ((UnterstützteAdresseingabeAktiv != Properties.Settings.Default.UnterstützteAdresseingabe) && IsLanguageDE)
            {
                Properties.Settings.Default.UnterstützteAdresseingabe = UnterstützteAdresseingabeAktiv;
            }
            // One Save call persists all changed values before the page closes.
            Properties.Settings.Default.Save();
            this.TryClose();
        }

        /// <summary>
        /// obj is the user's answer to the question shown in FestwortspeicherLöschen; only true
        /// deletes.
        /// </summary>
        private void MeldungViewModel_ResultChanged(bool obj)
        {
            if (obj)
            {
                FestwortspeicherManager.Löschen();
            }
            Global.MeldungViewModel.ResultChanged -= MeldungViewModel_ResultChanged;
        }

        /// <summary>
        /// Starts UAC.exe from the current directory with the new date and time as arguments.
        /// Nothing happens if the program is missing, and a failed start is ignored.
        /// </summary>
        public void DatumUhrzeitSetzen(DateTime dateTime, TimeSpan selectedTime)
        {
            Process ausgabeProcess = new Process();
            string pfad = Path.Combine(Environment.CurrentDirectory, "UAC.exe");
            if (File.Exists(pfad))
            {
                ausgabeProcess.StartInfo.FileName = pfad;
                // Takes the date at midnight and adds the time of day. Example: SelectedTime
                // changed to 14:30:00 adds 52,200,000 ms, giving 14:30:00. If the time was
                // untouched, the current time of day is used, so the clock does not jump back to
                // when the page opened.
                DateTime datum = dateTime.Date;
                if (selectedTime != VorherigeUhrzeit)
                {
                    datum = datum.AddMilliseconds(selectedTime.TotalMilliseconds);
                }
                else
                {
                    datum = datum.AddMilliseconds(System.DateTime.Now.TimeOfDay.TotalMilliseconds);
                }
                // Space-separated fields in 24-hour form; a time of 14:30:05 ends the string in
                // "14 30 05".
                string datum2 = datum.ToString("yyyy MM dd HH mm ss");
                ausgabeProcess.StartInfo.Arguments = datum2;
                try
                {
                    ausgabeProcess.Start();
                }
                catch { }
            }
            // Disposing the Process object frees only this handle and does not stop the started
            // program.
            ausgabeProcess.Dispose();
        }
        #endregion -   Methods   -
    }
}
