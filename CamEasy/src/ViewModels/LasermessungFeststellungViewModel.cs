/*
 * Records a laser measurement. The constructor saves the measurement view's bitmap as an image
 * file and loads it for display, and Ok reports the measured values plus that file to the owner
 * through OkChanged. The photo can be edited or discarded before confirming, and Abbruch raises
 * AbbruchLasermessung instead.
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
  using System.Windows.Media.Imaging;

  public class LasermessungFeststellungViewModel : Screen, IDisposable
  {
    public event Action<double?, double?, FileInfo, double?, double?> OkChanged;

    public event Action AbbruchLasermessung;

    private string _speicherPfad;

    private IHDLasermessung _hdLasermessungVM;

    public FileInfo ImageSourceName { get; set; }

    public WinkelUhrVM WinkelUhrVM { get; set; }

    public BitmapImage ImageSource { get; set; }

    public LasermessungFeststellungViewModel(string speicherPfad, IHDLasermessung hdLasermessungVM)
    {
      // The parameter is replaced by the path ImageHelper returns, so _speicherPfad holds the
      // written image file, not the folder it was put in.
      speicherPfad = ImageHelper.CreateImageLasermessung(hdLasermessungVM.BitmapSource, Path.Combine(Global.Paths.LOCAL_ROOT, speicherPfad));
      _speicherPfad = speicherPfad;
      _hdLasermessungVM = hdLasermessungVM;
      ImageSourceName = new FileInfo(_speicherPfad);
      ImageSource = BitmapImageFromFile(_speicherPfad);
    }

    public void Ok()
    {
      FileInfo fileName = null;

      // After FotoLoeschen ImageSource is null, so the file is left out even though it still
      // exists on disk.
      if (ImageSource != null)
      {
        fileName = ImageSourceName;
      }

      // For a round pipe the two diameter values are passed and width and height are null;
      // otherwise it is the reverse, so a handler sees either the first two or the last two
      // numeric arguments set.
      if (_hdLasermessungVM.IsRund)
      {
          OkChanged?.Invoke(_hdLasermessungVM.RohrInnenDurchmesserMm, _hdLasermessungVM.RohrInnenDurchmesserMmSelected, fileName, null, null);
          return;
      }
      
      OkChanged?.Invoke(null, null, fileName, _hdLasermessungVM.MessungBreite, _hdLasermessungVM.MessungHöhe);
    }

    public async Task FotoBearbeitenAsync(Grid g, MouseButtonEventArgs mbea)
    {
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

      bmp.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));

      bmp.EndInit();

      return bmp;
    }

    public void Abbruch()
    {
      AbbruchLasermessung?.Invoke();
    }

    public void Dispose()
    {
      WinkelUhrVM = null;
    }
  }
}
