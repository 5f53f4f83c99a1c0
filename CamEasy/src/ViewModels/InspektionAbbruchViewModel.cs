/*
 * Lets the user take, edit and discard one photo for an inspection abort, and reports the outcome
 * through two events. FotoAufnehmen stores the picture under the local root plus the path given to
 * the constructor and loads it for display. RohrendeOk hands the owner the photo's file, or null
 * once no image is shown, while RohrendeAbbruch signals a cancel.
 */
namespace CamEasy.ViewModels
{
  using Caliburn.Micro;
  using Action = System.Action;
  using CamEasy.AbzweigBogenUhr;
  using CamEasy.Helpers;
  using System;
  using System.IO;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;

  public class InspektionAbbruchViewModel : Screen, IDisposable
  {
    public event Action<FileInfo> InspektionAbbruchChanged;

    public event Action AbbruchInspektionAbbruch;

    private string _speicherPfad;

    public FileInfo ImageSourceName { get; set; }

    public BitmapImage ImageSource { get; internal set; }

    public InspektionAbbruchViewModel(string speicherPfad)
    {
      _speicherPfad = speicherPfad;
    }

    public void RohrendeOk()
    {
      FileInfo fileName = null;

      // ImageSourceName is kept after FotoLoeschen, so whether a photo is reported depends on the
      // shown image, not on the file name.
      if (ImageSource != null)
      {
        fileName = ImageSourceName;
      }

      InspektionAbbruchChanged?.Invoke(fileName);
    }

    public void FotoAufnehmen()
    {
      var fileFullpath = ImageHelper.CreateImage(Path.Combine(Global.Paths.LOCAL_ROOT, _speicherPfad));
      ImageSourceName = new FileInfo(fileFullpath);
      ImageSource = BitmapImageFromFile(fileFullpath);
      this.NotifyOfPropertyChange("ImageSource");
    }

    public async Task FotoBearbeitenAsync(Grid g, MouseButtonEventArgs mbea)
    {
      // Needs a prior FotoAufnehmen: without it ImageSourceName is null and reading FullName
      // throws.
      var fotoBearbeiten = new EditFotoViewModel(ImageSource, ImageSourceName.FullName, this);

      this.NotifyOfPropertyChange("fotoBearbeiten");
      await Global.Overlay.ShowGlobalOverlay(fotoBearbeiten);
    }

    public void FotoLoeschen(Grid g, MouseButtonEventArgs mbea)
    {
      ImageSource = null;
      this.NotifyOfPropertyChange("ImageSource");
    }

    public BitmapImage BitmapImageFromFile(string fileName)
    {
      if (fileName == null || fileName == "" || !File.Exists(fileName))
        return null;

      BitmapImage bmp = new BitmapImage();
      bmp.BeginInit();

      // The whole file is read into memory first, so no handle on it stays open while the bitmap
      // is shown.
      bmp.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));

      bmp.EndInit();

      return bmp;
    }

    public void RohrendeAbbruch()
    {
      AbbruchInspektionAbbruch?.Invoke();
    }

    public void Dispose()
    {
    }
  }
}
