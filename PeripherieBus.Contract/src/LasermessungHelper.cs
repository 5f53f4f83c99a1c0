/*
 * Finds two laser spots in a camera frame and turns their pixel distance into a pipe inner
 * diameter, retrying with an adjusted brightness threshold until a good enough frame arrives.
 * Frames reach OnEventHandler through the event aggregator. There the nested LaserMessung class
 * thresholds one colour byte, groups bright pixels into 4-connected blobs, keeps the two with the
 * largest brightness sums and takes each blob's convex-hull centroid as a laser point. Each
 * processed frame is stored in Messungen, and SelectBestMessung publishes the highest-quality
 * successful one through BestMessung. Messen runs on the thread pool, reads and clears Messungen
 * under a lock, raises or lowers the shared threshold in _config, and toggles laser mode between
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EventAggregator;
using EventAggregator.Events.Hardware;
using Utilities;
using Brushes = System.Windows.Media.Brushes;
using EmguPoint = System.Drawing.Point;
using Image = System.Windows.Controls.Image;
using Pen = System.Drawing.Pen;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Drawing.Point;

namespace PeripherieBus.Contract
{
    public class LasermessungHelper: IDisposable, ISubscriber<HDKameraLasermessungBildReceived>
    {
        /// <summary>
        /// Image analysis with no state of its own; each method takes its input and a Configuration
        /// as arguments.
        /// </summary>
        public static class LaserMessung
        {
            /// <summary>
            /// A bright pixel with its brightness and image coordinates; it is copied by value into
            /// lists and dictionaries.
            /// </summary>
            [DebuggerDisplay("X: {PosX} Y: {PosY} Value: {Value}")]
            private struct Pixel
            {
                public byte Value;
                public int PosX;
                public int PosY;

                public Pixel(byte value, int posX, int posY)
                {
                    Value = value;
                    PosX = posX;
                    PosY = posY;
                }
            }

            public class Configuration
            {
                /// <summary>
                /// Component values at or above this count as laser light; Messen moves it in steps
                /// of 16, clamped between 5 and 250.
                /// </summary>
                public byte MinBrightness = 191;
                /// <summary>
                /// The flood fill stops once this many blobs are kept, and a result with this many
                /// or more is reported as too many laser points; -1 lifts the limit inside the
                /// flood fill.
                /// </summary>
                public int MaxObjects = 20;
                /// <summary>
                /// Blobs with fewer pixels than this are dropped.
                /// </summary>
                public int ObjectMinPixelCount = 5;
                /// <summary>
                /// When set, only pixels inside this area count; Rectangle.Contains includes the
                /// left and top edges but not the right and bottom ones.
                /// </summary>
                public Rectangle? BereichLaserpunkt = null;
            }

            public class MessErgebnis
            {
                /// <summary>
                /// Holds the two spot centres on success and an empty array otherwise.
                /// </summary>
                public System.Drawing.PointF[] LaserPoints { get; set; }
                public State Zustand { get; set; }
                public double QualitätProzent { get; set; }

                /// <summary>
                /// NONE is only the starting value; every result returned by
                /// GetLaserPointsFromComponentBuffer carries one of the other three states.
                /// </summary>
                public enum State
                {
                    NONE,
                    SUCCESSFUL,
                    ERROR_TOO_MANY_LASERPOINTS,
                    ERROR_NOT_ENOUGH_LASERPOINTS
                }
            }

            /// <summary>
            /// Decodes an encoded image into packed 24-bit pixels and analyses byte 2 of each
            /// pixel, which is red in the blue-green-red byte order of Format24bppRgb.
            /// </summary>
            public static MessErgebnis GetLaserPointsFromImageBytes(byte[] imgBytes, Configuration config)
            {
                if (imgBytes == null)
                {
                    throw new ArgumentNullException(nameof(imgBytes));
                }

                int width, height;
                byte[] pixels;

                using (MemoryStream stream = new MemoryStream(imgBytes))
                {
                    using (Bitmap img = new Bitmap(stream))
                    {
                        width = img.Width;
                        height = img.Height;

                        BitmapData data = null;
                        try
                        {
                            // LockBits converts the source into 24-bit pixels whatever its stored
                            // format, so the three-byte layout assumed below holds for any input.
                            var frmt = PixelFormat.Format24bppRgb;
                            data = img.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, frmt);

                            int rowBytes = width * 3;
                            int bytes = rowBytes * height;
                            pixels = new byte[bytes];

                            // Rows are copied one at a time because Stride can include padding
                            // beyond width * 3: for a width of 10, rowBytes is 30 while Stride is
                            // 32. The packed copy lets index i map to row i / width.
                            for (int row = 0; row < height; row++)
                            {
                                Marshal.Copy(IntPtr.Add(data.Scan0, row * data.Stride), pixels, row * rowBytes, rowBytes);
                            }
                        }
                        finally
                        {
                            // data stays null if LockBits throws, so only a successful lock is
                            // released.
                            if (data != null)
                            {
                                img.UnlockBits(data);
                            }
                        }
                    }
                }

                return GetLaserPointsFromComponentBuffer(GetComponentFromBuffer(pixels, 3, 2), width, height, config);
            }

            /// <summary>
            /// Analyses an uncompressed interleaved buffer: numberOfComponents is the number of
            /// bytes per pixel and componentIndex selects the byte that is thresholded.
            /// </summary>
            public static MessErgebnis GetLaserPointsFromBufferBytes(byte[] bufferBytes
                , int imgWidth, int imgHeight, int numberOfComponents, int componentIndex, Configuration config)
            {
                if (bufferBytes == null)
                {
                    throw new ArgumentNullException(nameof(bufferBytes));
                }

                return GetLaserPointsFromComponentBuffer(GetComponentFromBuffer(bufferBytes, numberOfComponents, componentIndex), imgWidth, imgHeight, config);
            }


            /// <summary>
            /// Core analysis over a buffer of one byte per pixel, laid out row by row with imgWidth
            /// entries per row.
            /// </summary>
            public static MessErgebnis GetLaserPointsFromComponentBuffer(byte[] componentBufferBytes
                , int imgWidth, int imgHeight, Configuration config)
            {
                if (componentBufferBytes == null)
                {
                    throw new ArgumentNullException(nameof(componentBufferBytes));
                }

                if (config == null)
                {
                    throw new ArgumentNullException(nameof(config));
                }
                        

                var result = MessErgebnis.State.NONE;
                var points = new System.Drawing.PointF[0];
                double qualitätProzent = 0;
                    
                var pixels = new List<Pixel>();
                for (int i = 0; i < componentBufferBytes.Length; i++)
                {
                    var py = componentBufferBytes[i];
                    if (py >= config.MinBrightness)
                    {
                        // Index to coordinates: with imgWidth 1000, i = 1234 gives y = 1 and x =
                        // 234.
                        var y = i / imgWidth;
                        var x = i - (y * imgWidth);
                      

                        if (config.BereichLaserpunkt != null)
                        {
                            if (config.BereichLaserpunkt.Value.Contains(x, y))
                            {
                                pixels.Add(new Pixel(py, x, y));
                            }
                        }
                        else
                        {
                            pixels.Add(new Pixel(py, x, y));
                        }
                    }
                }

                var objects = GetObjectsFloodFill(pixels.ToArray(), config);

                // Reaching MaxObjects means the flood fill may have stopped early, so the frame is
                // rejected; fewer than two blobs give no distance.
                if (objects.Length >= config.MaxObjects)
                {
                   result = MessErgebnis.State.ERROR_TOO_MANY_LASERPOINTS;
                }
                else if (objects.Length < 2)
                {
                    result = MessErgebnis.State.ERROR_NOT_ENOUGH_LASERPOINTS;
                }
                else
                {
                    // Blobs are ranked by brightness sum, with ties broken by average brightness,
                    // and the first two are taken as the laser spots.
                    var arr = objects.Select(o => new
                    {
                        Pixels = o,
                        Count = o.Length,
                        Sum = o.Sum(p => p.Value),
                        Avg = o.Average(p => p.Value)
                    }).OrderByDescending(e1 => e1.Sum).ThenByDescending(e1 => e1.Avg).ToArray();

                    
                    var p1 = GetCenterOfPixels(arr[0].Pixels);
                    var p2 = GetCenterOfPixels(arr[1].Pixels);

                    points = new System.Drawing.PointF[] {p1, p2};
                    result = MessErgebnis.State.SUCCESSFUL;

                    // The reference averages cover only the two chosen blobs, but the scores below
                    // are computed for every blob, so extra blobs that differ from the pair pull
                    // the mean scores down.
                    var avgCount = arr.Take(2).Average(o => o.Count);
                    var avgSum = arr.Take(2).Average(o => o.Sum);
                    var avgAvg = arr.Take(2).Average(o => o.Avg);

                    // Each score is 1 minus the relative deviation from the pair's average. A blob
                    // of 30 pixels against an average of 40 scores 0.75, and the score becomes
                    // negative beyond twice the average.
                    var qs1 = arr.Select(o => 1 - Math.Abs(avgCount - o.Count) / avgCount).ToArray();
                    var qs2 = arr.Select(o => 1 - Math.Abs(avgSum - o.Sum) / avgSum).ToArray();
                    var qs3 = arr.Select(o => 1 - Math.Abs(avgAvg - o.Avg) / avgAvg).ToArray();

                    var qs1G = qs1.Average();
                    var qs2G = qs2.Average();
                    var qs3G = qs3.Average();

                    // The product of the three mean scores is scaled by 2 / blob count. With
                    // exactly two identical blobs every score is 1 and the result is 100; the same
                    // pair plus two identical extra blobs gives 2 / 4 * 100 = 50.
                    qualitätProzent = 2d / arr.Length * qs1G * qs2G * qs3G*100;
                }

                return new MessErgebnis
                {
                    LaserPoints = points,
                    Zustand = result,
                    QualitätProzent = qualitätProzent
                };
                
            }

            /// <summary>
            /// The spot centre is the area centroid of the convex hull of the blob's pixel
            /// positions, not the mean of its pixels.
            /// </summary>
            private static System.Drawing.PointF GetCenterOfPixels(Pixel[] pixels)
            {
                return ConvexHull.GetCentroid(ConvexHull.GetConvexHull(pixels.Select(p => new System.Drawing.Point(p.PosX, p.PosY)).ToList()));
            }

            /// <summary>
            /// Takes any remaining pixel as a seed and grows a blob breadth-first: the list is
            /// extended while it is being iterated. Each pixel is removed from pixelsByCoord when
            /// it is added, so no pixel can join two blobs. Blobs below ObjectMinPixelCount are
            /// discarded, but their pixels are still used up.
            /// </summary>
            private static Pixel[][] GetObjectsFloodFill(Pixel[] pixels, Configuration config)
            {
                var objects = new List<List<Pixel>>();

                if (pixels.Length > 0)
                {
                    var pixelsByCoord = pixels
                        .ToDictionary(
                            p => GenerateCoordKey(p.PosX, p.PosY),
                            p => p
                        );

                    // Ends when every bright pixel has been assigned or when MaxObjects blobs have
                    // been kept.
                    while (pixelsByCoord.Count > 0 && (config.MaxObjects == -1 || objects.Count < config.MaxObjects))
                    {
                        var pixel = new List<Pixel>();
                        var px = pixelsByCoord.Values.FirstOrDefault();
                        pixel.Add(px);
                        pixelsByCoord.Remove(GenerateCoordKey(px.PosX, px.PosY));

                        for (var i = 0; i < pixel.Count; i++)
                        {
                            var p = pixel[i];
                            var nbCoords = GetNeighborCoords(p.PosX, p.PosY);
                            for (var j = 0; j < nbCoords.Length; j++)
                            {
                                if (pixelsByCoord.TryGetValue(nbCoords[j], out Pixel npx))
                                {
                                    pixel.Add(npx);
                                    pixelsByCoord.Remove(GenerateCoordKey(npx.PosX, npx.PosY));
                                }
                            }
                        }
                        
                        if (pixel.Count >= config.ObjectMinPixelCount)
                        {
                            objects.Add(pixel);
                        }
                    }
                }

                return objects.Select(pl => pl.ToArray()).ToArray();
            }

            /// <summary>
            /// Only the four edge neighbours count, so pixels that touch only diagonally end up in
            /// separate blobs.
            /// </summary>
            private static uint[] GetNeighborCoords(int x, int y)
            {
                return new[]
                {
                    GenerateCoordKey(x + 1, y),
                    GenerateCoordKey(x - 1, y),
                    GenerateCoordKey(x, y + 1),
                    GenerateCoordKey(x, y - 1)
                };
            }

            /// <summary>
            /// Packs both coordinates into one key, with x scaled by 65536: (3, 5) becomes 3 *
            /// 65536 + 5 = 196613.
            /// </summary>
            private static uint GenerateCoordKey(int x, int y)
            {
                return (uint) (x * 65536 + y);
            }

            /// <summary>
            /// Extracts one interleaved component. With 4 components and index 2, bytes 2, 6, 10
            /// and so on are copied into consecutive slots; the result has buffer.Length /
            /// numberOfComponents entries.
            /// </summary>
            private static byte[] GetComponentFromBuffer(byte[] buffer, int numberOfComponents, int componentIndex)
            {
                var newBuffer = new byte[buffer.Length / numberOfComponents];

                int idx = 0;
                int postion = 0;

                // postion cycles from 0 to numberOfComponents - 1 alongside i, matching i %
                // numberOfComponents.
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (postion == componentIndex)
                    {
                        newBuffer[idx++] = buffer[i];
                    }

                    postion++;
                    if (postion >= numberOfComponents)
                    {
                        postion = 0;
                    }
                }

                return newBuffer;
            }
        }

        /// <summary>
        /// Camera interface used to start and stop laser mode and to convert pixel distances to
        /// millimetres.
        /// </summary>
        private readonly IKameraHDLasermessung _kameraHDLasermessung;
        /// <summary>
        /// Set by Dispose; the measuring loop and both stages of frame handling check it.
        /// </summary>
        private bool _isDisposing;

        /// <summary>
        /// Shared between Messen, which changes MinBrightness, and the thread-pool analysis started
        /// by OnEventHandler, which reads it.
        /// </summary>
        private LaserMessung.Configuration _config = new LaserMessung.Configuration();

        /// <summary>
        /// Signalled by OnEventHandler after a laser frame and after a frame without laser, so
        /// Messen can wait for one of each per pass.
        /// </summary>
        private AutoResetEvent _areLaserImageReceived = new AutoResetEvent(false);
        private AutoResetEvent _areNonLaserImageReceived = new AutoResetEvent(false);

        private LasermessungBild _bestMessung;
        /// <summary>
        /// Raises BestMessungChanged only when the reference changes, including when Messen resets
        /// it to null.
        /// </summary>
        public LasermessungBild BestMessung
        {
            get => _bestMessung;
            set
            {
                if (value == _bestMessung)
                {
                    return;
                }

                _bestMessung = value;
                BestMessungChanged?.Invoke(_bestMessung);
            }
        }

        private bool _laserMessungAktiv;

        /// <summary>
        /// Frames collected since Messen last cleared the list; every read and write locks on the
        /// list itself.
        /// </summary>
        public List<LasermessungBild> Messungen { get; } = new List<LasermessungBild>();
        public bool MitNeuemZentrierWagen { get; set; }
        public bool MitZentrierWagen { get; set; }


        /// <summary>
        /// One processed frame. For unsuccessful frames AbstandPixel and RohrInnenDurchmesserMm are
        /// -1 and QualitätProzent is 0.
        /// </summary>
        public class LasermessungBild
        {
            public ImageSource ImageSource { get; }
            public double AbstandPixel { get; }
            public double RohrInnenDurchmesserMm { get; }
            public double QualitätProzent { get; }

            public LaserMessung.MessErgebnis.State Ergebnis { get; }

            public LasermessungBild(ImageSource imageSource, double abstandPixel, double rohrInnenDurchmesserMm, double qualitätProzent, LaserMessung.MessErgebnis.State ergebnis)
            {
                ImageSource = imageSource ?? throw new ArgumentNullException(nameof(imageSource));
                AbstandPixel = abstandPixel;
                RohrInnenDurchmesserMm = rohrInnenDurchmesserMm;
                QualitätProzent = qualitätProzent;
                Ergebnis = ergebnis;
            }
        }

        /// <summary>
        /// With eventsVerarbeiten false the aggregator delivers no frames, so Messungen fills only
        /// if OnEventHandler is called some other way.
        /// </summary>
        public LasermessungHelper(IKameraHDLasermessung kameraHDLasermessung, bool eventsVerarbeiten)
        {
            _kameraHDLasermessung = kameraHDLasermessung ?? throw new ArgumentNullException(nameof(kameraHDLasermessung));
            if (eventsVerarbeiten)
            {
                EventAggregator.EventAggregator.Instance.Subscribe(this);
            }
        }

        /// <summary>
        /// Loops until disposal, until the timeout or until the best frame reaches
        /// minQualityPercent. Each pass adjusts the threshold from the previous pass's frames,
        /// clears them and restarts laser mode. The timeout is checked only between passes, and a
        /// pass can take five seconds; the result is null if no successful frame was selected.
        /// </summary>
        public Task<LasermessungBild> Messen(int timeOutMs, double minQualityPercent, bool leaveLaserModeAfter)
        {
            return Task.Run(() =>
            {
                LasermessungBild result = null;
                var sw = Stopwatch.StartNew();
                // Resetting first keeps a best frame from an earlier call from ending the loop at
                // once.
                BestMessung = null;
    
                try
                {
                    while (!_isDisposing && sw.ElapsedMilliseconds < timeOutMs && (BestMessung == null || BestMessung.QualitätProzent < minQualityPercent))
                    {
                        LasermessungBild[] messungen;
                        lock (Messungen)
                        {
                            messungen = Messungen.ToArray();
                        }

                        if (messungen.Length > 0)
                        {
                            // Takes the most frequent state among the last pass's frames. GroupBy
                            // keeps first-seen order and OrderByDescending is stable, so a tie
                            // goes to the state seen first.
                            var ret = messungen.GroupBy(m => m.Ergebnis).OrderByDescending(g => g.Count()).Select(g => g.Key)
                                .FirstOrDefault();

                            int newMinBrightness = _config.MinBrightness;

                            // Too many blobs raises the threshold by 16, up to 250; too few lowers
                            // it by 16, down to 5. From 191 this gives 207 or 175, and a
                            // successful majority leaves it unchanged.
                            switch (ret)
                            {
                                case LaserMessung.MessErgebnis.State.ERROR_TOO_MANY_LASERPOINTS:

                                    newMinBrightness = Math.Min(newMinBrightness + 16, 250);

                                    break;
                                case LaserMessung.MessErgebnis.State.ERROR_NOT_ENOUGH_LASERPOINTS:

                                    newMinBrightness = Math.Max(newMinBrightness - 16, 5);

                                    break;
                            }

                            _config.MinBrightness = (byte) (newMinBrightness);
                        }

                        // Clearing here means the next pass evaluates only frames stored after
                        // this point.
                        lock (Messungen)
                        {
                            Messungen.Clear();
                        }

                        _kameraHDLasermessung.StopLaserMode();

                        Thread.Sleep(1000);

                        _kameraHDLasermessung.StartLaserMode();

                        // Each wait returns after at most two seconds, even if no matching frame
                        // arrives.
                        _areLaserImageReceived.WaitOne(2000);
                        _areNonLaserImageReceived.WaitOne(2000);
                    }

                    result = BestMessung;
                }
                finally
                {
                    // Runs even if the loop throws, so laser mode is left off whenever the caller
                    // asked for it.
                    if (leaveLaserModeAfter)
                    {
                        _kameraHDLasermessung.StopLaserMode();
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Analysis runs in a thread-pool task, while storing the frame, choosing the best frame
        /// and signalling Messen happen in the continuation passed to ContinueWithDispatcher.
        /// Frames without laser give a null result and only trigger a new selection.
        /// </summary>
        public void OnEventHandler(HDKameraLasermessungBildReceived e)
        {
            if (_isDisposing)
            {
                return;
            }

            Task.Run(() =>
            {
                if (!e.LaserMessungAktiv || _isDisposing)
                {
                    return null;
                }

                // Thresholds byte 2 of each four-byte pixel using the current shared
                // configuration.
                return LaserMessung.GetLaserPointsFromBufferBytes(e.RgbaBuffer, e.ImageWidth, e.ImageHeight, 4, 2, _config);
            }).ContinueWithDispatcher(t =>
            {
                if (!_isDisposing)
                {
                    if (e.LaserMessungAktiv)
                    {

                        var result = t.Result;

                        if (result != null)
                        {
                            // These defaults are kept for frames without two spots;
                            // SelectBestMessung ignores such frames because their distance is not
                            // positive.
                            var abstand = -1d;
                            var abstandMm = -1d;
                            var qualität = 0d;

                            if (result?.Zustand == LaserMessung.MessErgebnis.State.SUCCESSFUL)
                            {
                                var p1 = result.LaserPoints[0];
                                var p2 = result.LaserPoints[1];
                                // The distance is the Euclidean length between the spot centres:
                                // spots at (100, 50) and (400, 450) are 500 pixels apart.
                                var vect = new System.Windows.Point(p1.X, p1.Y) - new System.Windows.Point(p2.X, p2.Y);
                                abstand = vect.Length;
                                abstandMm = _kameraHDLasermessung.CalculateRohrdurchmesser(vect.Length, MitZentrierWagen, MitNeuemZentrierWagen);
                                qualität = result.QualitätProzent;
                            }

                            // Draws the two spots as a 6-pixel line onto the frame. For
                            // unsuccessful results LaserPoints is empty, so no line is drawn.
                            var lsBild = new LasermessungBild(
                                RgbaBufferToImageSource(e.RgbaBuffer, e.ImageWidth, e.ImageHeight, result.LaserPoints, 6),
                                abstand,
                                abstandMm,
                                qualität,
                                result.Zustand);

                            lock (Messungen)
                            {
                                Messungen.Add(lsBild);
                            }
                        }
                        SelectBestMessung();
                    }
                    else
                    {
                        SelectBestMessung();
                    }
                }

                _laserMessungAktiv = e.LaserMessungAktiv;

                // These signals are set even after disposal, which releases a Messen pass that is
                // waiting.
                if (e.LaserMessungAktiv)
                {
                    _areLaserImageReceived.Set();
                }
                else
                {
                    _areNonLaserImageReceived.Set();
                }
            });
        }


        /// <summary>
        /// Picks the successful frame with the highest quality. OrderByDescending is stable, so
        /// among equal qualities the earliest frame wins. BestMessung stays unchanged when there is
        /// no successful frame.
        /// </summary>
        private void SelectBestMessung()
        {
            LasermessungBild[] messungen;
            lock (Messungen)
            {
                messungen = Messungen.Where(m => m.AbstandPixel > 0).ToArray();
            }
            if (messungen.Length > 0)
            {
                var avgDistPx = messungen.Average(m => m.AbstandPixel);

                var sortierteMessungen = messungen.OrderByDescending(m => m.QualitätProzent);

                var bestMessung = sortierteMessungen.FirstOrDefault();

                BestMessung = bestMessung;
            }
        }

        /// <summary>
        /// Wraps the buffer in a Bitmap without copying it, so the line is drawn into the caller's
        /// array, then encodes the result as PNG for WPF.
        /// </summary>
        private ImageSource RgbaBufferToImageSource(byte[] rgbaBuffer, int imageWidth, int imageHeight, PointF[] linePoints, float lineThicknessPixel)
        {
            GCHandle? bmpHandle = null;

            try
            {
                // Pinning keeps the array from moving while GDI+ reads and writes through its
                // address.
                bmpHandle = GCHandle.Alloc(rgbaBuffer, GCHandleType.Pinned);

                // A stride of width * 4 in a 32-bit format matches four bytes per pixel in the
                // buffer.
                using (Bitmap bmp = new Bitmap(imageWidth, imageHeight, imageWidth * 4, PixelFormat.Format32bppArgb, bmpHandle.Value.AddrOfPinnedObject()))
                {

                    if (linePoints != null && linePoints.Length > 1)
                    {
                        using (var pen = new Pen(System.Drawing.Color.BlueViolet, lineThicknessPixel))
                        using (var g = Graphics.FromImage(bmp))
                        {

                            g.DrawLines(pen, linePoints);
                        }
                    }

                    // The PNG copy frees the ImageSource from the pinned buffer, which is released
                    // in finally. The stream stays open because the BitmapImage reads from it.
                    var stream = new MemoryStream();
                    bmp.Save(stream, ImageFormat.Png);
                    stream.Position = 0;

                    var result = new BitmapImage();
                    result.BeginInit();
                    result.StreamSource = stream;
                    result.EndInit();

                    return result;
                }
            }
            finally
            {
                bmpHandle?.Free();
            }
        }


        /// <summary>
        /// Linear correction model: corrected pixels = measured * (1 + Multiplikator) + Offset.
        /// </summary>
        public class MultiOffset
        {
            public double Multiplikator { get; set; }
            public double Offset { get; set; }
        }

        /// <summary>
        /// Fits Multiplikator and Offset so that two measured pixel distances map onto the pixel
        /// values of two known diameters. For each trial multiplier, the offset is set to fit the
        /// first point exactly, and secant steps drive the remaining error at the second point
        /// towards zero.
        /// </summary>
        public MultiOffset CalculateMultiOffset(double actual1Mm, double actual2Mm, double gemessen1Px, double gemessen2Px)
        {
            MultiOffset result=null;

            var actual1Px = _kameraHDLasermessung.GetVorgabePixelFromMm(actual1Mm);
            var actual2Px = _kameraHDLasermessung.GetVorgabePixelFromMm(actual2Mm);


            double CalcDiff1(double offset, double multi)
            {
                return actual1Px - (gemessen1Px * multi + offset + gemessen1Px);
            }
            double CalcDiff2(double offset, double multi)
            {
                return actual2Px - (gemessen2Px * multi + offset + gemessen2Px);
            }
            double CalcAbsDiff(double offset, double multi)
            {
                return Math.Abs(CalcDiff1(offset, multi)) + Math.Abs(CalcDiff2(offset, multi));
            }

            double[] multis = {0.5, 1};
            // Creates an empty list typed by the anonymous entry shape, so later entries with the
            // same shape can be added.
            var ds = new[] { new { multi = 0d, offset = 0d, diff2 = 0d } }.Take(0).ToList();
            for (int i = 0; i < multis.Length; i++)
            {
                var multi = multis[i];
                var offset = actual1Px - (gemessen1Px * multi + gemessen1Px * 1d);
                ds.Add(new {multi, offset, diff2 = CalcDiff2(offset, multi)});
            }
            var toleranz = 0.1;
            // Worked example: targets 100 and 200 px, measured 50 and 150 px. Multiplier 0.5 gives
            // offset 25 and diff2 -50, and multiplier 1 gives offset 0 and diff2 -100. The secant
            // step yields multiplier 0, offset 50 and diff2 0, since 50 + 50 = 100 and 150 + 50 =
            // 200. Because diff2 is linear in the multiplier, one step normally lands within the
            // 0.1 tolerance.
            while (ds.Min(a => Math.Abs(a.diff2)) > toleranz)
            {
                var nearest = ds.OrderBy(a => Math.Abs(a.diff2)).Take(2).ToArray();
                var b1 = nearest[0];
                var b2 = nearest[1];
                // The slope of multiplier against error; subtracting slope times the closer
                // entry's error moves to where the line through both entries reaches zero error.
                var b1b2Diff = (b2.multi - b1.multi) / (b2.diff2 - b1.diff2);
                var korrektur = b1b2Diff * b1.diff2;
                var multi = b1.multi - korrektur;
                var offset = actual1Px - (gemessen1Px * multi + gemessen1Px * 1d);
                ds.Add(new {multi, offset, diff2=CalcDiff2(offset, multi)});
            }

            // The last entry added is used; if the starting entries already meet the tolerance,
            // that is the multiplier 1 entry.
            var d = ds[ds.Count-1];
            var absDiff = CalcAbsDiff(d.offset, d.multi);

            if (d!=null)
            {
                result = new MultiOffset
                {
                    Multiplikator = d.multi,
                    Offset = d.offset
                };
            }

            return result;
        }


        /// <summary>
        /// Keeps the pixel distance and recomputes only the millimetre value with the current
        /// carriage flags; unsuccessful frames pass their -1 distance to the conversion too.
        /// </summary>
        public LasermessungBild Recalculate(LasermessungBild lmb)
        {
            return new LasermessungBild(lmb.ImageSource, lmb.AbstandPixel, _kameraHDLasermessung.CalculateRohrdurchmesser(lmb.AbstandPixel, MitZentrierWagen, MitNeuemZentrierWagen), lmb.QualitätProzent, lmb.Ergebnis);
        }

        /// <summary>
        /// Repeated calls return early. The flag also makes OnEventHandler skip new frames and ends
        /// the Messen loop.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposing)
            {
                return;
            }

            _isDisposing = true;

            EventAggregator.EventAggregator.Instance.Unsubscribe(this);
            _kameraHDLasermessung.StopLaserMode();
        }

        /// <summary>
        /// Raised from the BestMessung setter on the thread that sets it, with null when Messen
        /// resets the selection.
        /// </summary>
        public event Action<LasermessungBild> BestMessungChanged;

        private static class ConvexHull
        {
            /// <summary>
            /// Twice the signed area of triangle O, A, B: positive for a counterclockwise turn and
            /// zero for collinear points.
            /// </summary>
            public static double cross(EmguPoint O, EmguPoint A, EmguPoint B)
            {
                return (A.X - O.X) * (B.Y - O.Y) - (A.Y - O.Y) * (B.X - O.X);
            }
            /// <summary>
            /// Monotone chain: sorts the input list in place by X, then Y, and builds the lower and
            /// upper hulls. It returns the hull counterclockwise without repeating the first point;
            /// points lying on edges are dropped because turns of zero are popped.
            /// </summary>
            public static List<EmguPoint> GetConvexHull(List<EmguPoint> points)
            {
                if (points == null)
                    return null;

                if (points.Count() <= 1)
                    return points;

                int n = points.Count(), k = 0;
                // 2n slots are enough, because each point is pushed at most once per half of the
                // hull.
                List<EmguPoint> H = new List<Point>(new Point[2 * n]);

                points.Sort((a, b) =>
                    a.X == b.X ? a.Y.CompareTo(b.Y) : a.X.CompareTo(b.X));

                // Build lower hull
                for (int i = 0; i < n; ++i)
                {
                    while (k >= 2 && cross(H[k - 2], H[k - 1], points[i]) <= 0)
                        k--;
                    H[k++] = points[i];
                }

                // Build upper hull
                for (int i = n - 2, t = k + 1; i >= 0; i--)
                {
                    while (k >= t && cross(H[k - 2], H[k - 1], points[i]) <= 0)
                        k--;
                    H[k++] = points[i];
                }

                // The upper hull ends on the first point again, so the last entry is cut off.
                return H.Take(k - 1).ToList();
            }


            public static PointF GetCentroid(List<EmguPoint> poly)
            {
                return GetCentroid(poly.Select(p => new PointF(p.X, p.Y)).ToList());
            }

            /// <summary>
            /// Area centroid from shoelace sums; one point is returned as is and two points give
            /// their midpoint. For the square (0,0), (2,0), (2,2), (0,2), centerX and centerY are
            /// both -24, as is three times the area sum, so the result is (1, 1).
            /// </summary>
            public static PointF GetCentroid(List<PointF> poly)
            {
                if (poly.Count == 1)
                {
                    return poly[0];
                }

                if (poly.Count == 2)
                {
                    return new PointF((poly[0].X+poly[1].X)/2f, (poly[0].Y + poly[1].Y) / 2f);
                }

                float accumulatedArea = 0.0f;
                float centerX = 0.0f;
                float centerY = 0.0f;

                for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                {
                    float temp = poly[i].X * poly[j].Y - poly[j].X * poly[i].Y;
                    accumulatedArea += temp;
                    centerX += (poly[i].X + poly[j].X) * temp;
                    centerY += (poly[i].Y + poly[j].Y) * temp;
                }

                // A near-zero area sum means the polygon has no area; (0, 0) is returned instead
                // of dividing.
                if (Math.Abs(accumulatedArea) < 1E-7f)
                {
                    return PointF.Empty;  //Avoid division by zero
                }

                accumulatedArea *= 3f;
                return new PointF(centerX / accumulatedArea, centerY / accumulatedArea);
            }
        }
    }
}
