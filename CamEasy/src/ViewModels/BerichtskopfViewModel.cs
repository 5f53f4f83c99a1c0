/*
 * Edits the report-header settings: a colour, a logo image and the logo's horizontal alignment,
 * all held in the application settings. The constructor loads the stored values into bindable
 * properties. The button methods change those properties while the dialog is open, and only
 * BerichtskopfOk writes them back and saves. A chosen logo is copied into the Festwortspeicher
 * folder and read into memory through BitmapImageFromFile, so the view shows the copy, not the
 * picked file. Most property setters raise a change notification only when the value actually
 * differs.
 */
namespace CamEasy.ViewModels
{
    using Caliburn.Micro;
    using CamEasy.UserControls;
    using pelriRel;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Klasse die das ViewModel zur Berichtskopf-Einstellung darstellt.
    /// </summary>
    public class BerichtskopfViewModel : ScreenWithOverlay
    {
        #region -   Fields and Properties   -
        /// <summary>
        /// Bildquelle, die eingeladen wurde.
        /// </summary>
        private BitmapImage _imageSource;
        /// <summary>
        /// Bound logo image; null means no logo, which BerichtskopfOk treats as a request to delete
        /// the stored file.
        /// </summary>
        public BitmapImage ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    NotifyOfPropertyChange(() => ImageSource);
                }
            }
        }

        /// <summary>
        /// Gibt an ob ein Logo vorhanden ist.
        /// </summary>
        private bool _isLogoVorhanden;
        public bool IsLogoVorhanden
        {
            get
            {
                return _isLogoVorhanden;
            }
            set
            {
                if (_isLogoVorhanden != value)
                {
                    _isLogoVorhanden = value;
                    NotifyOfPropertyChange(() => IsLogoVorhanden);
                }
            }
        }

        /// <summary>
        /// Gibt an an welcher Seite das Logo ausgerichtet ist.
        /// </summary>
        private string _logoAusrichtung;
        /// <summary>
        /// Holds "Left", "Center" or "Right" as text; BerichtskopfOk maps only these three strings
        /// back to HorizontalAlignment.
        /// </summary>
        public string LogoAusrichtung
        {
            get
            {
                return _logoAusrichtung;
            }
            set
            {
                if (_logoAusrichtung != value)
                {
                    _logoAusrichtung = value;
                    NotifyOfPropertyChange(() => LogoAusrichtung);
                }
            }
        }

        /// <summary>
        /// Quellpfad der Bilddatei.
        /// </summary>
        private FileInfo _imageSourceFileInfo;
        /// <summary>
        /// Path of the logo copy inside the Festwortspeicher folder. It stays set after
        /// LogoLoeschen clears ImageSource, which is how BerichtskopfOk still finds the file to
        /// delete.
        /// </summary>
        public FileInfo ImageSourceFileInfo
        {
            get
            {
                return _imageSourceFileInfo;
            }
            set
            {
                if (_imageSourceFileInfo != value)
                {
                    _imageSourceFileInfo = value;
                    NotifyOfPropertyChange(() => ImageSourceFileInfo);
                }
            }
        }

        /// <summary>
        /// Gibt an ob das Logo linksbündig ist.
        /// </summary>
        private bool _isLogoLinksbuendig;
        /// <summary>
        /// Gibt an ob das Logo linksbündig ist oder nicht.
        /// </summary>
        public bool IsLogoLinksbuendig
        {
            get
            {
                return _isLogoLinksbuendig;
            }
            set
            {
                if (_isLogoLinksbuendig != value)
                {
                    _isLogoLinksbuendig = value;
                    NotifyOfPropertyChange(() => IsLogoLinksbuendig);
                }
            }
        }

        /// <summary>
        /// Header colour, loaded from and saved back to the BerichtkopfFarbe setting.
        /// </summary>
        private System.Windows.Media.Color _selectedColor;

        public System.Windows.Media.Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor != value)
                {
                    _selectedColor = value;
                    NotifyOfPropertyChange(() => SelectedColor);
                }
            }
        }

        #endregion -   Fields and Properties   -

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public BerichtskopfViewModel()
        {
            SelectedColor = Properties.Settings.Default.BerichtkopfFarbe;

            // Turns the enum name into a string, e.g. HorizontalAlignment.Center becomes "Center".
            // A stored Stretch would become "Stretch", which no case in BerichtskopfOk matches, so
            // saving would leave that setting as it is.
            LogoAusrichtung = Properties.Settings.Default.LogoAusrichtung.ToString();
            if (Properties.Settings.Default.LogoAusrichtung == HorizontalAlignment.Left)
            {
                IsLogoLinksbuendig = true;
            }

            // The logo is loaded only when a file name is stored and the file still exists;
            // otherwise ImageSource stays null and IsLogoVorhanden stays false.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LogoDateiname))
            {
                // BerichtskopfOk saves LogoDateiname as a full path. Path.Combine returns its
                // second argument unchanged when that argument is rooted, so the same full path is
                // checked here.
                if (File.Exists(Path.Combine((Global.Paths.GetFestwortspeicherFolder()), Properties.Settings.Default.LogoDateiname)))
                {
                    ImageSourceFileInfo = new FileInfo(Path.Combine((Global.Paths.GetFestwortspeicherFolder()), Properties.Settings.Default.LogoDateiname));
                    ImageSource = BitmapImageFromFile(ImageSourceFileInfo.FullName);
                    IsLogoVorhanden = true;
                }
            }
        }

        #region -   Methods   -
        /// <summary>
        /// Button Zurück wurde angeklickt.
        /// </summary>
        public void BerichtskopfAbbruch()
        {
            // Closes without touching the settings, so edits made in this dialog are dropped.
            this.TryClose();
        }

        /// <summary>
        /// Button Logo hinzufügen wurde angeklickt.
        /// </summary>
        public void LogoHinzufuegen()
        {
            // Starts in the local root folder; RestoreDirectory puts the process's current
            // directory back after the dialog closes.
            var openfileDialog = new System.Windows.Forms.OpenFileDialog { InitialDirectory = Global.Paths.LOCAL_ROOT, RestoreDirectory = true, Filter = "Alle Bilddateien|*.bmp;*.jpeg;*.jpg;*.gif;*.png;*.tif;*.tiff" };

            if (openfileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (File.Exists(openfileDialog.FileName))
                {
                    // ImageSource and IsLogoVorhanden are reset here, before the extension check,
                    // so they stay reset if the file type is refused.
                    LogoLoeschen();
                    FileInfo selectedFileInfo = new FileInfo(openfileDialog.FileName);
                    // Extension includes the dot and is lower-cased, so "Logo.PNG" matches ".png".
                    switch (selectedFileInfo.Extension.ToLower())
                    {
                        case ".png":
                        case ".gif":
                        case ".jpeg":
                        case ".jpg":
                        case ".bmp":
                        case ".tiff":
                        case ".tif":
                            ImageSourceFileInfo = new FileInfo(Path.Combine(Global.Paths.GetFestwortspeicherFolder(), selectedFileInfo.Name));
                            // Copying a file onto itself would throw, so the copy is skipped when
                            // the chosen file already sits in the Festwortspeicher folder; the
                            // comparison ignores case, as Windows paths do.
                            if (!string.Equals(selectedFileInfo.FullName, ImageSourceFileInfo.FullName, System.StringComparison.OrdinalIgnoreCase))
                            {
                                // Overwrite is allowed, so a new logo with the same file name
                                // replaces the older copy.
                                File.Copy(selectedFileInfo.FullName, ImageSourceFileInfo.FullName, true);
                            }
                            ImageSource = BitmapImageFromFile(ImageSourceFileInfo.FullName);
                            IsLogoVorhanden = true;
                            // IsLogoLinksbuendig is set only in the constructor. A new logo
                            // therefore gets Left when the stored alignment was Left, and Right in
                            // every other case, including Center.
                            if (IsLogoLinksbuendig)
                            {
                                LogoLinksbuendig();
                            }
                            else
                            {
                                LogoRechtsbuendig();
                            }
                            break;
                        default:
                            // Any other extension shows an error message and leaves no logo set.
                            Global.MeldungViewModel.Show(MELDUNG_TYP.ERROR, pelriRel.App.GetResourceString("s360"));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Bitmap anhand des Pfades zu einer Datei umwandeln.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public BitmapImage BitmapImageFromFile(string fileName)
        {
            // Null, empty or missing paths yield null, which callers treat as no logo.
            if ((fileName == null) || (fileName == "") || !File.Exists(fileName))
            {
                return null;
            }
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The file is read completely into memory, so the image keeps no handle on it. This
            // lets File.Copy overwrite the file later, or BerichtskopfOk delete it.
            bitmapImage.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Logo löschen.
        /// </summary>
        public void LogoLoeschen()
        {
            // Only the in-memory image is dropped; the file on disk is deleted by BerichtskopfOk
            // when the dialog is confirmed.
            ImageSource = null;
            IsLogoVorhanden = false;
        }

        /// <summary>
        /// Logo linksbündig ausrichten.
        /// </summary>
        public void LogoLinksbuendig()
        {
            LogoAusrichtung = "Left";
        }

        /// <summary>
        /// Logo zentrieren ausrichten.
        /// </summary>
        public void LogoZentriert()
        {
            LogoAusrichtung = "Center";
        }

        /// <summary>
        /// Logo rechtsbündig ausrichten.
        /// </summary>
        public void LogoRechtsbuendig()
        {
            LogoAusrichtung = "Right";
        }

        /// <summary>
        /// Einstellungen speichern.
        /// </summary>
        public void BerichtskopfOk()
        {
            // No image means the logo was removed: the copy in the Festwortspeicher folder is
            // deleted and the stored name is cleared.
            if (ImageSource == null)
            {
                if (ImageSourceFileInfo != null && File.Exists(ImageSourceFileInfo.FullName))
                {
                    File.Delete(ImageSourceFileInfo.FullName);
                }
                Properties.Settings.Default.LogoDateiname = "";
            }
            else
            {
                // Stores the full path of the copy, which the constructor reads back on the next
                // opening.
                Properties.Settings.Default.LogoDateiname = ImageSourceFileInfo.FullName;
            }

            Properties.Settings.Default.BerichtkopfFarbe = SelectedColor;

            // Any string other than the three known ones falls to default and keeps the previously
            // stored alignment.
            switch (LogoAusrichtung)
            {
                case "Left":
                    {
                        Properties.Settings.Default.LogoAusrichtung = HorizontalAlignment.Left;
                        break;
                    }
                case "Right":
                    {
                        Properties.Settings.Default.LogoAusrichtung = HorizontalAlignment.Right;
                        break;
                    }
                case "Center":
                    {
                        Properties.Settings.Default.LogoAusrichtung = HorizontalAlignment.Center;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // Persists colour, logo and alignment together, then closes the dialog.
            Properties.Settings.Default.Save();
            this.TryClose();
        }

        #endregion -   Methods   -
    }

    /// <summary>
    /// Pairs a bool key with a text value; both properties can also be set after the parameterless
    /// constructor.
    /// </summary>
    public class ComboBoxPairs
    {
        public bool _Key { get; set; }
        public string _Value { get; set; }

        public ComboBoxPairs(bool key, string value)
        {
            _Key = key;
            _Value = value;
        }

        public ComboBoxPairs()
        {
        }
    }
}
