/*
 * Holds the application's process-wide static services. State starts the shared live video
 * provider on a background task, fills the local root drive and owns a daily log file writer. The
 * other classes cover on-screen display setup, image and string helpers, lazily created peripherie
 * bus and joystick singletons, folder paths and file name constants. The static initialisers
 * chain: first use of PeripherieManagement creates the bus and hands it to State's video provider,
 * and JoystickManagement is built on that bus. Overlay forwards to a view model that must be
 * assigned before any call.
 */
using CamEasy.UserControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Joystick.Contract;
using Joystick.USB;
using PeripherieBus.Contract;
using Joystick.Manager;
using PeripherieBus;
using CamEasy.ViewModels;
using System.Threading.Tasks;
using Caliburn.Micro;
using LiveVideoProviderManager;
using IPushBodyManager;
using VideoContract;

namespace CamEasy
{
  public static class Global
  {
    public static class State
    {
      /// <summary>
      /// State's static field initialisers, which create the video provider and the Logger, run
      /// before this body. Init is queued on a thread-pool task and not awaited, so callers of
      /// State continue while the provider initialises.
      /// </summary>
      static State()
      {
        Task.Run(() => LiveVideoProviderManager.Init());
      }

      /// <summary>
      /// Releases the shared provider that the OSD members also reach through State.
      /// </summary>
      public static void Close()
      {
        LiveVideoProviderManager.Dispose();
      }

      public static void EnsureInitialized()
      {
        // Projekte liegen unter <erstes Festplattenlaufwerk>\Easy (das Laufwerk, dessen freien Speicher MainViewModel anzeigt)
        Paths.LOCAL_ROOT = Paths.LOCAL_ROOT ?? DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Fixed && d.IsReady)?.RootDirectory.FullName;
      }

      // erst beim ersten Gebrauch angelegt, damit State (Bus, Kamera, Logger) auch ohne WPF (Mono, Tests) entsteht
      private static WindowManager _windowManager;
      /// <summary>
      /// Created on first read and then cached in the field.
      /// </summary>
      public static WindowManager WindowManager => _windowManager ?? (_windowManager = new WindowManager());

      /// <summary>
      /// One provider for the whole process; OSD and PeripherieManagement both reach it through
      /// this property.
      /// </summary>
      public static LiveVideoProviderManagerCamEasy LiveVideoProviderManager { get; } = new LiveVideoProviderManagerCamEasy(true);

      /// <summary>
      /// Created during State's type initialisation, so the log folder and the current day's file
      /// exist as soon as State is first touched.
      /// </summary>
      public static Logger Logger { get; } = new Logger();
    }

    public static MeldungViewModel MeldungViewModel { get; } = new MeldungViewModel();

    /// <summary>
    /// Appends timestamped lines to one file per day in a fixed folder under CommonApplicationData.
    /// The file name is fixed at construction, so an instance that runs past midnight keeps writing
    /// to the earlier day's file.
    /// </summary>
    public class Logger
    {
      private string _filePath;
      private readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Renveno GmbH", "Easy", "Log");
      private string _dateFormat = "yyyyMMdd";

      public Logger()
      {
        // The name is the construction day as eight yyyyMMdd digits followed by .txt, which is the
        // shape Dispose parses back.
        _filePath = Path.Combine(_path, DateTime.Now.ToString(_dateFormat) + ".txt");

        if (!Directory.Exists(_path)) Directory.CreateDirectory(_path);
        // File.Create returns an open stream; disposing it at once releases the handle so Add can
        // open the file for appending.
        if (!File.Exists(_filePath)) File.Create(_filePath).Dispose();
      }

      public void Add(string value)
      {
        // The file is opened and closed on every call, so no handle stays open between entries.
        // Each line starts with HH:mm:ss and a space.
        using (StreamWriter sw = File.AppendText(_filePath))
        {
          sw.WriteLine(string.Concat(DateTime.Now.ToString("HH:mm:ss"), " ", value));
        }
      }

      /// <summary>
      /// Deletes files whose name, minus its last four characters, parses as a yyyyMMdd date at
      /// least 30 days before now; any other file is left alone. The parsed date is midnight while
      /// now includes the time of day, so a file named for the day exactly 30 days back already
      /// qualifies.
      /// </summary>
      public void Dispose()
      {
        string[] files = Directory.GetFiles(_path);

        if (files == null) return;

        foreach (var file in files)
        {
          FileInfo fileInfo = new FileInfo(file);

          if (fileInfo.Exists && DateTime.TryParseExact(fileInfo.Name.Substring(0, fileInfo.Name.Length - 4), _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
          {
            var diffTotalDays = (DateTime.Now - d).TotalDays;
            if (diffTotalDays >= 30)
            {
              try
              {
                // A failed delete is swallowed for that file only, so the loop goes on with the
                // remaining files.
                File.Delete(file);
              }
              catch (Exception)
              {
                /** Wird der Ordner verwendet, kann nchts getan werden, bzw. ist der Eintrag daher 
                 * vermutlich für den aktuellen Tag */
              }
            }
          }
        }
      }

    }

    /// <summary>
    /// Configures the on-screen display of the shared video provider.
    /// </summary>
    public static class OSD
    {
      private static LiveVideoProviderManagerCamEasy LiveVideoProviderManager
      {
        get
        {
          return Global.State.LiveVideoProviderManager;
        }
      }


      /// <summary>
      /// Picks a vector symbol style by the last reported camera article number, sizes it from its
      /// geometry, fills it black and renders it through ConvertVisualToImage at 96 dpi without
      /// padding. Returns null when there is no peripherie instance or when the chosen style sets
      /// no Data.
      /// </summary>
      public static System.Drawing.Image GetKameraImage()
      {
        int scale = 1;

        Viewbox kameraViewbox = new Viewbox();

        System.Windows.Shapes.Path kameraSymbol = new System.Windows.Shapes.Path();

        var peripherie = PeripherieManagement.GetPeripherieInstance();

        if (peripherie != null)
        {

          // Unknown article numbers get a placeholder style; every branch uses scale 3.
          switch (peripherie.LastKameraArtNr)
          {


            case CCanBus.RenvenoKameras.K50Sonde:
            case CCanBus.RenvenoKameras.K50SondeHD:

              kameraSymbol.Style = (Style)System.Windows.Application.Current.Resources["ic_Kamera_K50_HD"];
              scale = 3;

              break;

            case CCanBus.RenvenoKameras.K28Kamera:
            case CCanBus.RenvenoKameras.K28KameraGs:

              kameraSymbol.Style = (Style)System.Windows.Application.Current.Resources["ic_Kamera_K28"];
              scale = 3;

              break;

            default:
              kameraSymbol.Style = (Style)System.Windows.Application.Current.Resources["ic_Fragezeichen"];
              scale = 3;
              break;

          }


        }

        // Data is only filled by an applied style, so no style means no image.
        if (kameraSymbol.Data != null)
        {
          
          Rect box = kameraSymbol.Data.Bounds;

          // The symbol is scaled from its geometry bounds; for example, a 20×10 path becomes
          // 60×30. The viewbox gets the same size, so Uniform stretch keeps the aspect ratio.
          kameraSymbol.Height = box.Height * scale;
          kameraSymbol.Width = box.Width * scale;

          kameraSymbol.Fill = System.Windows.Media.Brushes.Black;
          kameraViewbox.Height = kameraSymbol.Height;
          kameraViewbox.Width = kameraSymbol.Width;
          kameraViewbox.Stretch = Stretch.Uniform;

          kameraViewbox.Child = kameraSymbol;

          return Hilfsklasse.ConvertWpfImageToImage(Hilfsklasse.ConvertVisualToImage(kameraViewbox, false,false,96));
        }

        return null;
      }

      /// <summary>
      /// Registers date, time, distance, line name, record time and finding text at fixed pixel
      /// positions at 20 frames per second, then clears the line name and frame counter. With
      /// isNachträglichEinschreiben set, the line name, the finding text and the overview use
      /// visibility LiveUntertage instead of Live; everything else is the same.
      /// </summary>
      internal static void AddOSD(bool isNachträglichEinschreiben = false, List<System.Collections.DictionaryEntry> übersichtListe = null, string pbNummer = null)
      {

        var brush = new SolidBrush(System.Drawing.Color.FromArgb(255, 145, 113, 176));

        LiveVideoProviderManager.Osd.SetColors(brush, System.Drawing.Brushes.White);

        if (isNachträglichEinschreiben)
        {
          LiveVideoProviderManager.Osd.AddDateNow(new OsdItem(20, 20, OsdSichtbarkeit.Live, "")); //Aufnahme
          LiveVideoProviderManager.Osd.AddTimeNow(new OsdItem(150, 20, OsdSichtbarkeit.Live, "")); //Aufnahme
          LiveVideoProviderManager.Osd.AddStationierung(new OsdItem(20, 650, OsdSichtbarkeit.Live, ""), "#0.00m"); //nur Aufnahme
          LiveVideoProviderManager.Osd.AddLeitungsbezeichnung(new OsdItem(20, 600, OsdSichtbarkeit.LiveUntertage, "")); // Live UT
          LiveVideoProviderManager.Osd.SetFramesPerSecond(20);
          LiveVideoProviderManager.Osd.AddRecordTime(new OsdItem(20, 40, OsdSichtbarkeit.Live, "")); //Aufnahme
          LiveVideoProviderManager.Osd.AddFeststellungText(new OsdItem(20, 400, OsdSichtbarkeit.LiveUntertage, ""), 0);         // Schadensmeldung
        }
        else
        {
          LiveVideoProviderManager.Osd.AddDateNow(new OsdItem(20, 20, OsdSichtbarkeit.Live, "")); //Aufnahme
          LiveVideoProviderManager.Osd.AddTimeNow(new OsdItem(150, 20, OsdSichtbarkeit.Live, "")); //Aufnahme
          LiveVideoProviderManager.Osd.AddStationierung(new OsdItem(20, 650, OsdSichtbarkeit.Live, ""), "#0.00m"); //nur Aufnahme
          LiveVideoProviderManager.Osd.AddLeitungsbezeichnung(new OsdItem(20, 600, OsdSichtbarkeit.Live, "")); //nur Aufnahme
          LiveVideoProviderManager.Osd.SetFramesPerSecond(20);
          LiveVideoProviderManager.Osd.AddRecordTime(new OsdItem(20, 40, OsdSichtbarkeit.Live, "")); //Aufnahme
          LiveVideoProviderManager.Osd.AddFeststellungText(new OsdItem(20, 400, OsdSichtbarkeit.Live, ""), 0);         // Schadensmeldung
        }

        OsdSichtbarkeit sichtbarkeit = OsdSichtbarkeit.Live;
        if (isNachträglichEinschreiben)
          sichtbarkeit = OsdSichtbarkeit.LiveUntertage;

        // OsdInfo derives the overview's height and left offsets from the provider's current
        // output size.
        OsdInfo osdInfo = new OsdInfo(LiveVideoProviderManager.VideoOutputWidth, LiveVideoProviderManager.VideoOutputHeight);

        // The overview is added only when a list is passed and the language setting is not HE;
        // pbNummer is passed along with the list.
        if (übersichtListe != null && !Properties.Settings.Default.Sprache.Equals("HE"))
        {
          LiveVideoProviderManager.Osd.AddÜbersicht(new OsdItem(0, 0, sichtbarkeit, "s783"),
              (float)osdInfo.VideoHeight, osdInfo.LeftStart_OSD, osdInfo.LeftStartWertText_OSD);
          LiveVideoProviderManager.Osd.SetÜbersicht(übersichtListe, pbNummer);
        }

        // Runs after all items are registered, so the display starts with an empty line name and
        // frame 0.
        SetLeitungsBezeichnung("");

        LiveVideoProviderManager.SetFrameNr(0);

        // The live-empty-5-seconds flag is on for every language setting except HE.
        if(!Properties.Settings.Default.Sprache.Equals("HE"))
        {
          LiveVideoProviderManager.Osd.SetLiveEmpty5Seconds(true);
        }
        else
        {
          LiveVideoProviderManager.Osd.SetLiveEmpty5Seconds(false);
        }

      }

      /// <summary>
      /// These setters do nothing when the provider or its OSD is null.
      /// </summary>
      internal static void SetStationierung(decimal obj)
      {
        LiveVideoProviderManager?.Osd?.SetStationierung(obj);
      }

      internal static void SetLeitungsBezeichnung(string bez)
      {
        LiveVideoProviderManager?.Osd?.SetLeitungsbezeichnung(bez);
      }

      internal static void AddFeststellung(string text)
      {
        // The finding text is set with the value 5, whereas the AddOSD registration passed 0 for
        // the same parameter.
        LiveVideoProviderManager?.Osd?.SetFeststellungText(text, 5);
      }

      internal static void SetKameraLogo(System.Drawing.Image img)
      {
        LiveVideoProviderManager?.Osd?.SetKameraLogo(img);
      }
    }

    public static class Hilfsklasse
    {
        /// <summary>
        /// Maps a clock position to one of four localized direction strings in 3-hour sectors:
        /// 11–1, 2–4, 5–7 and 8–10. Any other value, including 0 or 13, returns an empty string.
        /// </summary>
        public static string GetRichtungAusUhrzeit(int uhrzeit)
        {
            string richtung = "";
            switch (uhrzeit)
            {
                case 1:
                case 11:
                case 12:
                    richtung = pelriRel.App.GetResourceString("s1426");
                    break;
                 case 2:
                case 3:
                case 4:
                    richtung = pelriRel.App.GetResourceString("s1427");
                    break;
                case 5:
                case 6:
                case 7:
                    richtung = pelriRel.App.GetResourceString("s1428");
                    break;
                case 8:
                case 9:
                case 10:
                    richtung = pelriRel.App.GetResourceString("s1429");
                    break;
            }
            return richtung;
        }
      /// <summary>
      /// Wandelt ein Visual-Element in ein Microsoft.Windows.Controls.Image Objekt um
      /// </summary>
      /// <param name="fe">Das Visual Objekt, was umgewandelt werden soll</param>
      /// <returns>Das umgewandelte Bild als WPF-Image Objekt</returns>
      public static System.Windows.Controls.Image ConvertVisualToImage(FrameworkElement fe, bool useOffset = true, bool useSteigungsOffset = false, double dpi = 96d)
        {
        // Padding around the element is 10 by default and 0 when useOffset is false. It becomes 20
        // whenever useSteigungsOffset is set, even if useOffset is false.
        double offset = 10d;
        if (!useOffset)
          offset = 0;

        if (useSteigungsOffset)
          offset = 20d;

        // Layout is run here so the element can be rendered without being shown in a window.
        // Without an explicit Width and Height, the current actual size plus padding is used;
        // otherwise the set size plus padding.
        if (double.IsNaN(fe.Width) || double.IsNaN(fe.Height))
            {
                fe.Measure(new System.Windows.Size(fe.ActualWidth + offset, fe.ActualHeight + offset));
                fe.Arrange(new Rect(0, 0, fe.ActualWidth + offset, fe.ActualHeight + offset));
            }
            else
            {
                fe.Measure(new System.Windows.Size(fe.Width + offset, fe.Height + offset));
                fe.Arrange(new Rect(0, 0, fe.Width + offset, fe.Height + offset));
            }

            // The pixel size scales with dpi relative to 96. For example, ActualWidth 200 with
            // padding 10 at dpi 192 gives (200 + 10) / 96 × 192 = 420 pixels.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)((fe.ActualWidth + offset) / 96d * dpi), (int)((fe.ActualHeight + offset) / 96d * dpi), dpi, dpi, PixelFormats.Pbgra32);
            bmp.Render(fe);
            // No Save call follows, so the Source set below is the BitmapFrame wrapping the
            // rendered bitmap itself.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));

            System.Windows.Controls.Image img = new System.Windows.Controls.Image();

            img.BeginInit();
            img.Source = encoder.Frames[0];
            // The image is sized to the element without padding, while its source includes the
            // padding.
            img.Width = fe.ActualWidth;
            img.Height = fe.ActualHeight;
            img.EndInit();

            // Laid out immediately, so the returned image has its size before it is placed in any
            // visual tree.
            img.Measure(new System.Windows.Size(fe.ActualWidth, fe.ActualHeight));
            img.Arrange(new Rect(new System.Windows.Point(0, 0), new System.Windows.Point(fe.ActualWidth, fe.ActualHeight)));
            img.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            img.IsHitTestVisible = false;
            return img;
        }


      /// <summary>
      /// Bildet ein Microsoft.Windows.Controls.Image-Objekt in ein System.Drawing.Image-Objekt ab.
      /// </summary>
      /// <param name="image">Ein Microsoft.Windows.Controls.Image Objekt.</param>
      /// <returns>Ein System.Drawing.Image-Objekt.</returns>
      public static System.Drawing.Image ConvertWpfImageToImage(System.Windows.Controls.Image image)
      {
        if (image == null)
          throw new ArgumentNullException("image", "Image darf nicht null sein.");

        var encoder = new JpegBitmapEncoder();
        MemoryStream memoryStream = new MemoryStream();
        encoder.Frames.Add(BitmapFrame.Create((BitmapSource)image.Source));
        encoder.Save(memoryStream);
        memoryStream.Position = 0;

        System.Drawing.Image drawingImage = null;
        using (var bmp = new System.Drawing.Bitmap(memoryStream))  // this Bitmap object has an unknown pixelformat
        {
          using (var gr = System.Drawing.Graphics.FromImage(bmp))
          {
            gr.Clear(System.Drawing.Color.White);
            drawingImage = System.Drawing.Image.FromStream(memoryStream);

            gr.DrawImageUnscaled(drawingImage, 0, 0);
          }
          // GDI+ requires the stream behind an image loaded from a stream to stay open for that
          // image's lifetime. Copying into a new Bitmap before the stream is closed removes that
          // tie, so the returned image is independent.
          var kopie = new System.Drawing.Bitmap(drawingImage);
          drawingImage.Dispose();
          drawingImage = kopie;
          memoryStream.Close();
        }

        return drawingImage;
      }

      /// <summary>
      /// Characters stripped by EntferneIllegaleZeichen. The whole list can be replaced through
      /// IllegaleZeichen.
      /// </summary>
      private static List<char> _illegaleZeichen = new List<char>() {
        '!', '"', '§', '$', '%', '/', '(', ')', '=', '?', '\'', '`', '#', '\'', '+', '*', '~', '|', '°', '^', '&', ':', '<', '>', '{', '}', '*', '\\'
      };

      public static List<char> IllegaleZeichen
      {
        get { return _illegaleZeichen; }
        set { _illegaleZeichen = value; }
      }

      /// <summary>
      /// Keeps the remaining characters in order and drops every character found in the list; for
      /// example, "A/B:1" becomes "AB1". A null text throws when enumerated.
      /// </summary>
      internal static string EntferneIllegaleZeichen(string text)
      {
        string ausgabe = "";

        foreach (var buchstabe in text)
        {
          if (!IllegaleZeichen.Contains(buchstabe))
          {
            ausgabe += buchstabe.ToString();
          }
        }

        return ausgabe;
      }

      /// <summary>
      /// Diese Klasse hält und verwaltet gefrorene Wpf.Media.SolidColorBrushes
      /// </summary>
      public static class SolidColorBrushFactory
      {
        /// <summary>
        /// Keyed by the four channel bytes packed into one int, so each ARGB value maps to exactly
        /// one cached brush.
        /// </summary>
        static readonly Dictionary<int, SolidColorBrush> _brushes = new Dictionary<int, SolidColorBrush>();

        public static SolidColorBrush GetBrush(System.Windows.Media.Color color)
        {
          return GetBrush(color.A, color.R, color.G, color.B);
        }

        public static SolidColorBrush GetBrush(byte r, byte g, byte b)
        {
          return GetBrush(255, r, g, b);
        }

        public static SolidColorBrush GetBrush(byte a, byte r, byte g, byte b)
        {
          // The byte order follows BitConverter's platform endianness; only the key's uniqueness
          // matters here.
          var mix = BitConverter.ToInt32(new[] { a, r, g, b }, 0);

          if (!_brushes.TryGetValue(mix, out SolidColorBrush brush))
          {
            brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(a, r, g, b));
            // A frozen brush is read-only and can be used from any thread, which lets one cached
            // instance be shared.
            brush.Freeze();
            _brushes.Add(mix, brush);
          }

          return brush;
        }
      }

    }

    public static class PeripherieManagement
    {
      private static readonly IPeripherie _peripherieCamEasy;

      /// <summary>
      /// Runs on first use of this class. Handing the bus to the video provider also triggers
      /// State's initialisation if it has not happened yet.
      /// </summary>
      static PeripherieManagement()
      {
        _peripherieCamEasy = new PeripherieBus.PeripherieBus(false);
        Global.State.LiveVideoProviderManager.Peripherie = _peripherieCamEasy;
      }

      public static PeripherieBus.PeripherieBus GetPeripherieInstance()
      {
        // The field is typed as the interface but is only ever assigned a PeripherieBus in the
        // static constructor, so this cast cannot fail.
        return ((PeripherieBus.PeripherieBus)_peripherieCamEasy);
      }
    }

    public static class JoystickManagement
    {
      private static readonly JoystickManager _joystickManager;

      static JoystickManagement()
      {
        // Calling GetPeripherieInstance runs PeripherieManagement's initialiser first, so the
        // joystick manager always gets the same bus instance as the rest of the program.
        _joystickManager = new JoystickManager(PeripherieManagement.GetPeripherieInstance());
      }

      public static JoystickManager GetManagerInstance()
      {
        return _joystickManager;
      }
    }

    public static class Paths
    {
        public static string LOCAL_ROOT
        { get; set; }

        /// <summary>
        /// Wenn gesetzt, steht dieser Ordner für den USB-Stick (wie PROGRAMDATA_ROOT für ProgramData).
        /// </summary>
        public static string USB_ROOT_ORDNER
        { get; set; }

        /// <summary>
        /// Wenn gesetzt, steht dieser Ordner für C:\Hausumringe\ (Hauskoordinaten-Daten, HauskoordinatenUpdateViewModel).
        /// </summary>
        public static string HAUSKOORDINATEN_ORDNER
        { get; set; }

        /// <summary>
        /// An assigned USB_ROOT_ORDNER wins. Otherwise the root of the first ready removable drive
        /// is returned, for example E:\, or null when there is none. The lookup runs on every read,
        /// so the result follows drives being plugged in or removed.
        /// </summary>
        public static string USB_ROOT
        {
            get
            {
                if (USB_ROOT_ORDNER != null)
                    return USB_ROOT_ORDNER;

                DriveInfo driveInfo = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable && d.IsReady).FirstOrDefault();

                
                if (driveInfo != null)
                {
                    DirectoryInfo root = new DirectoryInfo((driveInfo.Name));
                    return root.Root.Name;
                }

                return null;
            }
        }

        public static string GetTutorialFolder()
        {
            return Path.Combine(GetProgramDataFolder(), Constants.RENVENO_GMBH_FOLDER, Constants.EASY_BASE_FOLDER, Constants.EASY_TUTORIAL_FOLDER);
        }

        public static string GetFestwortspeicherFolder()
        {
            return Path.Combine(GetProgramDataFolder(), Constants.RENVENO_GMBH_FOLDER, Constants.EASY_BASE_FOLDER);
        }
      public static string GetHaspelFolder()
      {
        return Path.Combine(GetProgramDataFolder(), Constants.RENVENO_GMBH_FOLDER, Constants.EASY_HASPEL_FOLDER);
      }

      public static string EASY_SCHADENSKATALOG_PFAD
      {
        get
        {
          // Creates the folder on every read if it is missing, so the returned file path always
          // has an existing folder; the file itself may still not exist.
          string directoryPath = Path.Combine(GetProgramDataFolder(), "Renveno GmbH", "Schadenskatalog Editor", "Storage");

          if (!Directory.Exists(directoryPath))
            Directory.CreateDirectory(directoryPath);

          return Path.Combine(directoryPath, Constants.EASY_SCHADENSKATALOG_FILE);
        }
      }

        /// <summary>
        /// Wenn gesetzt, steht dieser Ordner für ProgramData (Festwortspeicher, Schadenskatalog, Logo ...).
        /// </summary>
        public static string PROGRAMDATA_ROOT
        { get; set; }

      public static string GetProgramDataFolder()
        {
            // When PROGRAMDATA_ROOT is set, it replaces CommonApplicationData for every path built
            // on this method.
            return PROGRAMDATA_ROOT ?? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Returns LOCAL_ROOT\Easy and creates the folder if it is missing.
        /// </summary>
        public static string GetBaseFolder()
        {
            var path = "";
            if(!String.IsNullOrEmpty(LOCAL_ROOT))
            {
                path = Path.Combine(LOCAL_ROOT, "Easy");
            }

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// Returns null without a removable drive, otherwise the Easy folder on it, created if
        /// missing. USB_ROOT is read twice, so the drive lookup runs twice.
        /// </summary>
        public static string GetBaseFolderUSB()
        {
            var path = "";
            if (!String.IsNullOrEmpty(USB_ROOT))
            {
                path = Path.Combine(USB_ROOT, "Easy");
            }
            else
                return null;

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }


        /// <summary>
        /// Returns an empty string, not null, when no drive is found; whether the setup file exists
        /// is not checked.
        /// </summary>
        public static string GetUpdatePfad()
        {
            var path = "";
            if (!String.IsNullOrEmpty(USB_ROOT))
            {
                path = Path.Combine(USB_ROOT, "EasySetup.msi");
            }
          
            return path;
        }
    }

    public static class Overlay
    {
      public static ScreenWithOverlay ViewModel { get; set; }

      /// <summary>
      /// The two flags pick one of four overlay calls on the assigned view model, whose task is
      /// returned unchanged. ViewModel must be set before any call.
      /// </summary>
      public static Task<T> ShowGlobalOverlay<T>(T viewModel, bool useBorder = true, bool allowOverwrite = true) where T : Screen
      {
        if (useBorder)
        {
          if (allowOverwrite)
          {
            return ViewModel.ShowOverlay(viewModel);
          }
          else
          {
            return ViewModel.ShowOverlayNotOverwrite(viewModel);
          }
        }
        else
        {
          if (allowOverwrite)
          {
            return ViewModel.ShowOverlayWithoutBorder(viewModel);
          }
          else
          {
            return ViewModel.ShowOverlayWithoutBorderNotOverwrite(viewModel);
          }
        }
      }

      public static IDisposable ShowLoading()
      {
        return ViewModel.ShowLoading();
      }
    }

    public static class Constants
    {
      public const string EASY_BASE_FOLDER_DEBUG = @"c:\temp\Easy";
      public const string EASY_BASE_FOLDER = "Easy";
      public const string RENVENO_GMBH_FOLDER = "Renveno GmbH";
      public const string EASY_HASPEL_FOLDER = "Haspeln";
      public const string EASY_TUTORIAL_FOLDER = "Easy Tutorial";

      public const string EASY_VIDEO_FILE_EXTENSION = "mp4";
      public const string EASY_FOTO_FILE_EXTENSION = "jpg";
      public const string EASY_UNTERSUCHUNGINFO_DATEI_EXTENSION = ".uid";
      public const string EASY_PROJEKTINFO_DATEI_EXTENSION = ".pid";
      public const string EASY_KANTEINFO_DATEI_EXTENSION = ".kid";

      /// <summary>
      /// Compile-time joins: the video file is Video.mp4 and the info files are Projekt.pid,
      /// Kante.kid and Untersuchung.uid.
      /// </summary>
      public const string EASY_VIDEO_FILE_NAME = "Video." + EASY_VIDEO_FILE_EXTENSION;

      public const string EASY_PROJEKTINFO_DATEI = "Projekt" + EASY_PROJEKTINFO_DATEI_EXTENSION;
      public const string EASY_KANTEINFO_DATEI = "Kante" + EASY_KANTEINFO_DATEI_EXTENSION;
      public const string EASY_UNTERSUCHUNGINFO_DATEI = "Untersuchung" + EASY_UNTERSUCHUNGINFO_DATEI_EXTENSION;

      public const string EASY_KANTEN_ORDNER = "K";
      public const string EASY_FOTO_PREFIX = "Foto";

      public const string EASY_NAMENSVORSCHLAG_PROJEKT = "Projekt";
      public const string EASY_NAMENSVORSCHLAG_KANTE = "Leitung";

      public const string EASY_SCHADENSKATALOG_FILE = "TextStorage.cpp.xml";
      public const string EASY_FESTWORTSPEICHER_FILE = "Festwortspeicher.xml";
      public const string EASY_TUTORIAL_LIST_FILE = "TutorialList.txt";
      public const string EASY_SETUP_FILE_NAME = "EasySetup.msi";
      public const int ANZAHL_NACHKOMMASTELLEN = 1;
      public const double BERICHT_BREITE = 793.7;
      public const double BERICHT_HÖHE = 1122.52;
      public const int FIRMENKOPF_HÖHE = 265;
    }
  }
}
