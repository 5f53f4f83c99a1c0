/*
 * Captures or receives a picture and writes it as a JPEG into a given folder, returning the full
 * path of the new file. CreateImage and CreateImageLasermessung number files Foto1.jpg, Foto2.jpg
 * and so on, while CreateImageProject names them by timestamp. All three pass the image to
 * SaveJpg, which shows a global loading overlay while it writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using CamEasy.ViewModels;
using pelriRel;

namespace CamEasy.Helpers
{
    /// <summary>
    ///     The image save path class.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// A null bitmap writes nothing and shows no overlay. The finally block closes the overlay
        /// even when encoding or writing throws, so the exception reaches the caller without
        /// leaving the overlay open.
        /// </summary>
        private static void SaveJpg(BitmapSource bitmapSource, string fileName, int qualityLevel = 75)
        {
            if (bitmapSource != null)
            {
                //Message anzeigen
                var picSaveViewModel = new LoadingAnimationViewModel {DisplayName = App.GetResourceString("s943"), ShowAlternativenText = true};
                Global.Overlay.ShowGlobalOverlay(picSaveViewModel);

                try
                {
                    using (var memory = new MemoryStream())
                    {
                        var encoder = new JpegBitmapEncoder {QualityLevel = qualityLevel};
                        encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                        encoder.Save(memory);

                        File.WriteAllBytes(fileName, memory.ToArray());
                    }
                }
                finally
                {
                    //Message schließen
                    picSaveViewModel.Close();
                }
            }
        }

        internal static string CreateImage(string pfad)
        {
            // Takes a 768 by 576 frame from the live video provider.
            var img = ((LiveVideoProviderManager.LiveVideoProviderManager) Global.State.LiveVideoProviderManager).GetBitmapFrame(768, 576);
            var filter = $"Foto*.{"jpg"}";

            // The new number is one above the highest all-digit suffix after "Foto". With
            // Foto3.jpg, Foto12.jpg and FotoA.jpg present, the result is Foto13.jpg. An empty
            // folder gives Foto1.jpg, because FirstOrDefault yields 0. Timestamped names fail the
            // digit filter and are skipped.
            var nr = Directory.GetFiles(pfad, filter)
                          .Select(pf => Path.GetFileNameWithoutExtension(pf).Substring("Foto".Length))
                          .Where(s => s.Length > 0 && s.All(char.IsNumber))
                          .Select(s => int.Parse(s))
                          .OrderByDescending(i => i)
                          .FirstOrDefault() + 1;

            var name = Path.Combine(pfad, string.Format("{0}{1}.{2}", "Foto", nr, "jpg"));


            SaveJpg(img, name, 92);
            return name;
        }

        internal static string CreateImageProject(string pfad)
        {
            var img = ((LiveVideoProviderManager.LiveVideoProviderManager)Global.State.LiveVideoProviderManager).GetBitmapFrame(1080, 1080);
            const string filter = "Foto*.jpg";

            var _ = Directory.GetFiles(pfad, filter)
                          .Select(pf => Path.GetFileNameWithoutExtension(pf).Substring("Foto".Length))
                          .Where(s => s.Length > 0 && s.All(char.IsNumber))
                          .Select(s => int.Parse(s))
                          .OrderByDescending(i => i)
                          .FirstOrDefault();

            // Hyphens stand in for the colons a Windows file name cannot hold. If a photo from the
            // same second exists, " (2)", " (3)" and so on are appended until the name is free.
            var stamp = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            var name = Path.Combine(pfad, "Foto" + stamp + ".jpg");
            for (var i = 2; File.Exists(name); i++)
                name = Path.Combine(pfad, "Foto" + stamp + " (" + i + ").jpg");

            SaveJpg(img, name, 92);
            return name;
        }

        /// <summary>
        /// Saves a photo supplied by the caller instead of a live frame, using the same numbering
        /// as CreateImage.
        /// </summary>
        internal static string CreateImageLasermessung(BitmapSource photo, string pfad)
        {
            var filter = $"Foto*.{"jpg"}";

            var nr = Directory.GetFiles(pfad, filter)
                          .Select(pf => Path.GetFileNameWithoutExtension(pf).Substring("Foto".Length))
                          .Where(s => s.Length > 0 && s.All(char.IsNumber))
                          .Select(s => int.Parse(s))
                          .OrderByDescending(i => i)
                          .FirstOrDefault() + 1;

            var name = Path.Combine(pfad, string.Format("{0}{1}.{2}", "Foto", nr, "jpg"));

            SaveJpg(photo, name, 92);
            return name;
        }
    }
}
