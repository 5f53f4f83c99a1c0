/*
 * Runs laser-point measurements on each video frame and reports them through events. Update checks
 * the mode flags in a fixed priority: first the pixel-distance search, then distance measurement,
 * then K70Plus detection, then laser adjustment, and finally a single measurement that samples 15
 * frames and reports the largest diameter. Distance measurement is requested once, always, or
 * triggered automatically in the HD modes by the camera angles in the frame header. Detection
 * takes one of two paths: a point-cloud search over a managed copy of the RGBA buffer, or
 * VideoBildAnalyzer methods that work on the raw pointer and draw into the frame's Graphics.
 * SetParameter selects the analyzer configuration and the HD flags, which change the valid ranges
 * and how a distance is looked up.
 */
using PeripherieBus.Contract;
using System;

using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LiveVideoProviderManager
{
    public class Lasermessung
    {
        /// <summary>
        /// One-shot request for a distance measurement; Update clears it on the frame it runs
        /// unless _findeLaserpunkteImmer is set.
        /// </summary>
        bool _findeLaserpunkte;
        bool _findeLaserpunkteImmer;
        bool _findeLaserpunkteAbstandPixel;

        bool _findeLaserpunkteEinzelmessung;
        bool _findeLaserpunkteEinzelmessungFertig;
        bool _findeLaserpunkteEinzelmessungLaserEinstellen;

        /// <summary>
        /// Number of samples a single measurement collects before the largest diameter is reported.
        /// </summary>
        const int MESSUNGEN_LASER_K60 = 15;
        int _aktMessung_Laser_K60;

        VideoBildAnalyzer _videoBildAnalyzer;

        bool _findeLaserpunkteK70Plus;

        IPeripherie _peripherie;

        /// <summary>
        /// Frame count within a single measurement, used to sample every fifth frame; reset to 1
        /// when a result is reported.
        /// </summary>
        int _frameCounter = 1;

        bool _usePunktewolke;
        bool _isK70HD;
        bool _isFWHD;

        /// <summary>
        /// Search area handed to the point-cloud configuration; null is passed through as null.
        /// </summary>
        public Rectangle? RectangleLaserpunkteSuchen;

        Pen _penPunktewolke = new Pen(Brushes.Blue, 3);

        Font _fontDurchmesser = new Font("Arial", 14);

        public bool FindeLaserpunkteImmer { get => _findeLaserpunkteImmer; set => _findeLaserpunkteImmer = value; }
        public IPeripherie Peripherie
        {
            get => _peripherie;
            // Forwards the peripheral to the analyzer as well, so both use the same one.
            set
            {
                _peripherie = value;

                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.Peripherie = value;
                }
            }
        }

        public VideoBildAnalyzer VideoBildAnalyzer { get => _videoBildAnalyzer; }

        public bool UsePunktewolke { get => _usePunktewolke; set => _usePunktewolke = value; }
        public bool FindeLaserpunkte { get => _findeLaserpunkte; set => _findeLaserpunkte = value; }
        public bool IsCompactPlus { get => _videoBildAnalyzer.IsCompactPlus; set => _videoBildAnalyzer.IsCompactPlus = value; }
        public bool FindeLaserpunkteEinzelmessung { get => _findeLaserpunkteEinzelmessung; set => _findeLaserpunkteEinzelmessung = value; }
        public bool FindeLaserpunkteEinzelmessungLaserEinstellen { get => _findeLaserpunkteEinzelmessungLaserEinstellen; set => _findeLaserpunkteEinzelmessungLaserEinstellen = value; }
        public bool FindeLaserpunkteEinzelmessungFertig { get => _findeLaserpunkteEinzelmessungFertig; set => _findeLaserpunkteEinzelmessungFertig = value; }

        public bool FindeLaserpunkteAbstandPixel
        {
            get => _findeLaserpunkteAbstandPixel;
            // Any assignment, true or false, reapplies the analyzer's K70 parameters. It therefore
            // replaces whatever configuration SetParameter chose, while leaving the HD flags as
            // they were.
            set
            {
                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.SetK70Parameter();
                }
                _findeLaserpunkteAbstandPixel = value;
            }
        }

        /// <summary>
        /// Modes of SetParameter by name; PixelENtfernung is mode 5 (K70 HD with its pixel-distance table).
        /// </summary>
        public enum LaserParameter
        {
            PixelENtfernung = 5
        }

        /// <summary>
        /// Forwards the enum value as its integer mode.
        /// </summary>
        public void SetParameter(LaserParameter parameter, List<PixelEntfernung> pixelEntfernungs = null)
        {
            SetParameter((int)parameter, pixelEntfernungs);
        }

        public void SetParameter(int mode, List<PixelEntfernung> pixelEntfernungs = null)
        {
            // Both HD flags are cleared first, so only modes 5 and 7 leave one set. Any other
            // number, including an unknown mode, turns off HD behaviour in Update without touching
            // the analyzer.
            _isK70HD = false;
            _isFWHD = false;
            if (mode == 1)
            {
                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.SetK70Parameter();
                }
            }
            else if (mode == 2)
            {
                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.SetK70PlusParameter();
                }
            }
            else if (mode == 3)
            {
                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.SetK60HDParameter();
                }
            }
            else if (mode == 4)
            {
                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.SetK70Parameter(true);
                }
            }
            else if (mode == 5)
            {
                // Sets the K70 HD flag, which enables automatic triggering by angle, the 900-pixel
                // range and table-based distance lookup in Update.
                _isK70HD = true;
                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.SetK70HDParameter(pixelEntfernungs);
                }
            }
            else if (mode == 6)
            {
                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.SetK70Plus2022Parameter();
                }
            }
            else if (mode == 7)
            {
                // Sets the FWHD flag, which enables automatic triggering by the absolute tilt,
                // skips the range check in the measuring branch and uses the pixel-distance table.
                _isFWHD = true;
                if (_videoBildAnalyzer != null)
                {
                    _videoBildAnalyzer.SetFWHDParameter(pixelEntfernungs);
                }
            }
        }

        public bool FindeLaserpunkteK70Plus
        {
            get => _findeLaserpunkteK70Plus;
            set
            {
                _findeLaserpunkteK70Plus = value;
            }
        }
        /// <summary>
        /// Unrounded pixel distance of the last two-point detection in the measuring branch; other
        /// branches leave it unchanged.
        /// </summary>
        public double LastPixelAbstand { get; private set; }

        public Lasermessung()
        {
            _videoBildAnalyzer = new VideoBildAnalyzer();
        }

        /// <summary>
        /// When true, Update scans each frame for its brightest value into MaxRgbValue.
        /// </summary>
        public bool DetectMaxRgbValue { get; set; }
        public byte MaxRgbValue { get; set; }
        byte _goodRgbValue = 220;
        public byte GoodRgbValue
        {
            get => _goodRgbValue;
        }

        /// <summary>
        /// Rotation, in tenths of a degree, at which the last automatic HD measurement was
        /// triggered; starts at 0 and is shared by the K70 HD and FWHD checks.
        /// </summary>
        short _lasermessungLastIstDrehWinkelZehntelGrad;

        internal void Update(LiveVideoProvider.RgbaBuffer rgbaBuffer, Graphics grfx, LiveVideoProvider.UDP.JpgHelper.HeaderInfo? headerInfo)
        {
            if (DetectMaxRgbValue)
            {
                var copyBuffer = new byte[rgbaBuffer.BufferSize];
                System.Runtime.InteropServices.Marshal.Copy(rgbaBuffer.BufferPtr, copyBuffer, 0, rgbaBuffer.BufferSize);

                byte maxValue = 0;
                // Starting at index 1 with step 4 reads only the second byte of each four-byte
                // pixel.
                for (int i = 1; i < copyBuffer.Length; i += 4)
                {
                    if (copyBuffer[i] > maxValue)
                    {
                        maxValue = copyBuffer[i];
                    }
                }
                MaxRgbValue = maxValue;
            }

            var isK70HDInMessbereich = false;
            var isFWHDInMessbereich = false;
            if (_isK70HD && headerInfo != null)
            {
                if (headerInfo.Value.IstDrehWinkelZehntelGrad != null)
                {
                    if (headerInfo.Value.IstKippWinkelZehntelGrad != null)
                    {
                        // Triggers when the tilt lies strictly between 89.0° and 91.0° and the
                        // rotation has moved at least 2.5° since the last trigger. Example: last 0
                        // and current 30 triggers and stores 30; a following 50 differs by 20 and
                        // does not trigger.
                        if (headerInfo.Value.IstKippWinkelZehntelGrad > 890 && headerInfo.Value.IstKippWinkelZehntelGrad < 910)
                        {
                            if (Math.Abs(_lasermessungLastIstDrehWinkelZehntelGrad - headerInfo.Value.IstDrehWinkelZehntelGrad.Value) >= 25)
                            {
                                _lasermessungLastIstDrehWinkelZehntelGrad = headerInfo.Value.IstDrehWinkelZehntelGrad.Value;
                                isK70HDInMessbereich = true;
                            }
                        }
                    }
                }
            }

            if (_isFWHD && headerInfo != null)
            {
                if (headerInfo.Value.IstDrehWinkelZehntelGrad != null)
                {
                    if (headerInfo.Value.IstKippWinkelZehntelGrad != null)
                    {
                        // Unlike the K70 HD check, the absolute tilt is used, so a tilt of -900
                        // also qualifies.
                        if (Math.Abs(headerInfo.Value.IstKippWinkelZehntelGrad.Value) > 890 &&
                            Math.Abs(headerInfo.Value.IstKippWinkelZehntelGrad.Value) < 910)
                        {
                            if (Math.Abs(_lasermessungLastIstDrehWinkelZehntelGrad - headerInfo.Value.IstDrehWinkelZehntelGrad.Value) >= 25)
                            {
                                _lasermessungLastIstDrehWinkelZehntelGrad = headerInfo.Value.IstDrehWinkelZehntelGrad.Value;
                                isFWHDInMessbereich = true;
                            }
                        }
                    }
                }
            }

            // Pixel-distance mode has priority; while it is on, no other mode in Update runs.
            if (_findeLaserpunkteAbstandPixel)
            {
                if (UsePunktewolke)
                {
                    // The point-cloud helper takes managed bytes, so the frame is copied out of
                    // unmanaged memory first.
                    var copyBuffer = new byte[rgbaBuffer.BufferSize];
                    System.Runtime.InteropServices.Marshal.Copy(rgbaBuffer.BufferPtr, copyBuffer, 0, rgbaBuffer.BufferSize);
                    PeripherieBus.Contract.LasermessungHelper.LaserMessung.Configuration config = new PeripherieBus.Contract.LasermessungHelper.LaserMessung.Configuration();
                    config.BereichLaserpunkt = RectangleLaserpunkteSuchen;
                    if (_isK70HD)
                    {
                        config.ObjectMinPixelCount = 2;
                    }
                    else if (_isFWHD)
                    {
                        config.ObjectMinPixelCount = 2;
                    }
                    var points = PeripherieBus.Contract.LasermessungHelper.LaserMessung.GetLaserPointsFromBufferBytes(copyBuffer, rgbaBuffer.Width, rgbaBuffer.Height, 4, 2, config);
                    if (points.LaserPoints.Length == 2)
                    {
                        var dx = points.LaserPoints[0].X - points.LaserPoints[1].X;
                        var dy = points.LaserPoints[0].Y - points.LaserPoints[1].Y;
                        // The distance is truncated to whole pixels. Example: dx 300 and dy 40
                        // give √91600 ≈ 302.65, so 302. Outside 40 to 630 (900 for HD), a null
                        // result is raised.
                        var dist = (int)Math.Sqrt(dx * dx + dy * dy);

                        var maxDist = 630;
                        if (_isK70HD || _isFWHD)
                        {
                            maxDist = 900;
                        }

                        if (dist > maxDist || dist < 40)
                        {
                            LaserpunkteAbstandPixel?.Invoke(null);
                        }
                        else
                        {
                            if (_isK70HD)
                            {
                                var result = new VideoContract.FindLaserpunkteResult(dist, points.LaserPoints[0].X, points.LaserPoints[1].X);
                                LaserpunkteAbstandPixel?.Invoke(result);
                            }
                            else if (_isFWHD)
                            {
                                var result = new VideoContract.FindLaserpunkteResult(dist, points.LaserPoints[0].X, points.LaserPoints[1].X);
                                LaserpunkteAbstandPixel?.Invoke(result);
                            }
                            else
                            {
                                // Outside HD the truncated pixel distance indexes QmKalListe
                                // directly, so that list needs an entry for every distance up to
                                // 630.
                                var result = new VideoContract.FindLaserpunkteResult(_videoBildAnalyzer.QmKalListe[dist], points.LaserPoints[0].X, points.LaserPoints[1].X);
                                LaserpunkteAbstandPixel?.Invoke(result);
                            }
                        }
                    }
                    else
                    {
                        LaserpunkteAbstandPixel?.Invoke(null);
                    }
                }
                else
                {
                    var result = _videoBildAnalyzer.FindeLaserpunkteAbstandPixel(rgbaBuffer.BufferPtr, rgbaBuffer.Width);
                    LaserpunkteAbstandPixel?.Invoke(result);
                }
            }
            else if (_findeLaserpunkte || isK70HDInMessbereich || isFWHDInMessbereich )
            {
                // The one-shot request is consumed before detection, so a frame that finds no
                // points still uses it up.
                if (!_findeLaserpunkteImmer)
                {
                    _findeLaserpunkte = false;
                }

                if (UsePunktewolke)
                {
                    var copyBuffer = new byte[rgbaBuffer.BufferSize];
                    System.Runtime.InteropServices.Marshal.Copy(rgbaBuffer.BufferPtr, copyBuffer, 0, rgbaBuffer.BufferSize);
                    PeripherieBus.Contract.LasermessungHelper.LaserMessung.Configuration config = new PeripherieBus.Contract.LasermessungHelper.LaserMessung.Configuration();
                    config.BereichLaserpunkt = RectangleLaserpunkteSuchen;
                    if (_isK70HD)
                    { 
                        config.ObjectMinPixelCount = 2;
                    }
                    else if (_isFWHD)
                    {
                        // FWHD lowers the brightness threshold and accepts single-pixel objects.
                        config.MinBrightness = 100;
                        config.ObjectMinPixelCount = 1;
                    }
                    var points = PeripherieBus.Contract.LasermessungHelper.LaserMessung.GetLaserPointsFromBufferBytes(copyBuffer, rgbaBuffer.Width, rgbaBuffer.Height, 4, 2, config);
                    if (points.LaserPoints.Length == 2)
                    {
                        var dx = points.LaserPoints[0].X - points.LaserPoints[1].X;
                        var dy = points.LaserPoints[0].Y - points.LaserPoints[1].Y;
                        var distF = Math.Sqrt(dx * dx + dy * dy);
                        var dist = (int)distF;

                        LastPixelAbstand = distF;

                        var maxDist = 630;
                        if (_isK70HD || _isFWHD)
                        {
                            maxDist = 900;
                        }
                        // FWHD skips the range check entirely; K70 HD accepts 40 to 900 and all
                        // other modes 40 to 630. An out-of-range result is reported as (0, 0,
                        // null).
                        var outOfRange = !_isFWHD && (dist > maxDist || dist < 40);

                        if (outOfRange)
                        {
                            LaserpunktBerechnet?.Invoke(0, 0, null);
                        }
                        else if (_isK70HD && _videoBildAnalyzer.PixelEntfernungs != null && _videoBildAnalyzer.PixelEntfernungs.Count > 0)
                        {
                            double skalierung = 1;
                            if (headerInfo != null)
                            {
                                // Rescales the distance from buffer pixels to the header's output
                                // width. Example: a 960-wide buffer with output width 1920 gives
                                // 0.5, so a distance of 250.4 becomes 500.8. Without a header, the
                                // scale is 1 and the angle stays null.
                                skalierung = rgbaBuffer.Width / (double)headerInfo.Value.OutputWidth;
                            }

                            double? aktDrehWinkel = null;
                            if (headerInfo != null)
                            {
                                aktDrehWinkel = headerInfo.Value.IstDrehWinkelZehntelGrad / 10.0;
                            }

                            var distWith1920 = distF / skalierung;
                            var distWith1920Int = dist / skalierung;

                            var entfernung = _videoBildAnalyzer.GetEntfernung(distWith1920);
                            // The event receives the distance from the analyzer's table, the
                            // rescaled truncated pixel distance, and the rotation in degrees.
                            LaserpunktBerechnet?.Invoke((float)entfernung, (int)distWith1920Int, aktDrehWinkel);
                        }
                        else 
                        {
                            if (_isFWHD && _videoBildAnalyzer.PixelEntfernungs != null && _videoBildAnalyzer.PixelEntfernungs.Count > 0)
                            {
                                double skalierung = 1;
                                if (headerInfo != null)
                                {
                                    skalierung = rgbaBuffer.Width / (double)headerInfo.Value.OutputWidth;
                                }

                                double? aktDrehWinkel = null;
                                if (headerInfo != null)
                                {
                                    aktDrehWinkel = headerInfo.Value.IstDrehWinkelZehntelGrad / 10.0;
                                }

                                var distWith1920 = distF / skalierung;
                                var distWith1920Int = dist / skalierung;

                                var entfernung = _videoBildAnalyzer.GetEntfernung(distWith1920);
                                LaserpunktBerechnet?.Invoke((float)entfernung, (int)distWith1920Int, aktDrehWinkel);
                            }
                            else
                            {
                                // Non-HD fallback: QmKalListe is indexed by the truncated pixel
                                // distance.
                                var result = _videoBildAnalyzer.QmKalListe[dist];
                                LaserpunktBerechnet?.Invoke(result, dist, null);
                            }
                        }
                    }
                    else
                    {
                        // Any detection other than exactly two points is reported as (0, 0, null).
                        LaserpunktBerechnet?.Invoke(0, 0, null);
                    }
                }
                else
                {
                    // The analyzer path draws into the frame itself and reports no pixel distance,
                    // hence 0.
                    var result = _videoBildAnalyzer.FindeLaserpunkte(rgbaBuffer.BufferPtr, rgbaBuffer.Width, grfx);
                    LaserpunktBerechnet?.Invoke(result, 0, null);
                }
            }
            else if (_findeLaserpunkteK70Plus)
            {
                // K70Plus detection raises no event from here; its effect is whatever the analyzer
                // does with the frame.
                _videoBildAnalyzer.FindeLaserpunkteK70Plus(rgbaBuffer.BufferPtr, rgbaBuffer.Width, grfx);
            }
            else if (_findeLaserpunkteEinzelmessungLaserEinstellen)
            {
                // While the laser is being adjusted, detection runs on every frame for its drawing
                // and diameter list, but nothing is reported.
                _videoBildAnalyzer.FindeLaserpunkte(rgbaBuffer.BufferPtr, rgbaBuffer.Width, grfx);
            }
            else if (_findeLaserpunkteEinzelmessung)
            {
                // Samples on the first frame of a run and then every fifth frame: counters 1, 5,
                // 10, … 70 give the 15 samples. After the reset, the next frame samples
                // immediately because the sample count is 0 again.
                if (_frameCounter % 5 == 0 || _aktMessung_Laser_K60 == 0)
                {
                    _videoBildAnalyzer.FindeLaserpunkte(rgbaBuffer.BufferPtr, rgbaBuffer.Width, grfx);
                    _aktMessung_Laser_K60++;

                    // Reporting happens early if FindeLaserpunkteEinzelmessungFertig has been set.
                    // That flag is not cleared here, so while it stays set every sampled frame
                    // reports.
                    if (_findeLaserpunkteEinzelmessungFertig || _aktMessung_Laser_K60 >= MESSUNGEN_LASER_K60)
                    {
                        float biggest = 0;
                        foreach (var kvp in _videoBildAnalyzer.AlleDurchmesserBerechnet)
                        {
                            if (kvp.Item2 > biggest)
                            {
                                biggest = kvp.Item2;
                            }
                        }
                        // Only a positive largest diameter is reported, taken from Item2 of every
                        // entry in the analyzer's diameter list.
                        if (biggest > 0)
                        {
                            LaserpunktEinzelmessungBerechnet?.Invoke(biggest);
                        }

                        _frameCounter = 1;
                        _aktMessung_Laser_K60 = 0;
                    }
                }
                _frameCounter++;
            }

            if (_findeLaserpunkteEinzelmessungLaserEinstellen || _findeLaserpunkteEinzelmessung)
            {
                if (_videoBildAnalyzer.AlleDurchmesserBerechnet.Count > 0)
                {
                    // Shows the latest entry's Item1 rounded to whole millimetres; Math.Round with
                    // 0 digits rounds halves to even.
                    var text = Math.Round(_videoBildAnalyzer.AlleDurchmesserBerechnet.Last().Item1, 0).ToString() + " mm";
                    grfx.DrawString(text, _fontDurchmesser, Brushes.Yellow, 100, 100);
                }
            }
        }

        /// <summary>
        /// Distance value, pixel distance and rotation in degrees (or null); (0, 0, null) marks a
        /// failed or out-of-range detection.
        /// </summary>
        public event Action<float, int, double?> LaserpunktBerechnet;
        public event Action<float> LaserpunktEinzelmessungBerechnet;
        /// <summary>
        /// Carries a pixel-distance result, or null when no valid pair of points was found.
        /// </summary>
        public event Action<VideoContract.FindLaserpunkteResult> LaserpunkteAbstandPixel;
    }
}
