/*
 * Picks the focus position that gives the most image detail in a fixed 160×160 window. Each frame
 * passed to AddFrame with a nonzero focus position is cropped to that window and JPEG-encoded at
 * quality 99 into memory, and the encoded size is stored for that focus position. The first such
 * frame starts a 1300 ms timer. Evaluation runs when the timer fires or once 25 frames have been
 * counted. It raises AutoFokusHDChanged with the position whose JPEG was largest, or -1. The size
 * table is shared between the caller's thread and the timer thread under _dictionaryLock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Timers;

namespace LiveVideoProviderManager
{
    public class HDAutoFokus : IDisposable
    {
        readonly int _startPosX;
        readonly int _startPosY;
        /// <summary>
        /// Encoded JPEG byte count per focus position; for a repeated position only the first
        /// frame's size is kept.
        /// </summary>
        Dictionary<int, long> _dictionaryImageSize;
        readonly object _dictionaryLock = new object();
        const int ANZAHL_FRAMES_GESAMT = 25;
        const int AUSSCHNITT_PIXEL_GESAMT = 160;

        ImageCodecInfo _jpgCodecInfo;
        Encoder _customEncoder;
        EncoderParameters _customEncParameters;

        int _counter = 0;
        Bitmap _croppedImage;

        System.Timers.Timer _timerCheckFrames;

        string _savePath;

        /// <summary>
        /// Centers the crop window on (posX, posY) and clamps it inside the video output. Example
        /// with width 1920: posX 50 gives 50-80 = -30, clamped to 0; posX 1900 gives 1820, and
        /// since 1820+160 ≥ 1920 it is moved to 1760.
        /// </summary>
        public HDAutoFokus(int posX, int posY, int videoOutputWidth, int videoOutputHeight)
        {

            _startPosX = posX - AUSSCHNITT_PIXEL_GESAMT / 2;
            if (_startPosX < 0)
            {
                _startPosX = 0;
            }
            if (_startPosX + AUSSCHNITT_PIXEL_GESAMT >= videoOutputWidth)
            {
                _startPosX = videoOutputWidth - AUSSCHNITT_PIXEL_GESAMT;
            }
            _startPosY = posY - AUSSCHNITT_PIXEL_GESAMT / 2;
            if (_startPosY < 0)
            {
                _startPosY = 0;
            }
            if (_startPosY + AUSSCHNITT_PIXEL_GESAMT >= videoOutputHeight)
            {
                _startPosY = videoOutputHeight - AUSSCHNITT_PIXEL_GESAMT;
            }
            _dictionaryImageSize = new Dictionary<int, long>();

            InitJpgEncoder(ImageFormat.Jpeg);
            _customEncoder = Encoder.Quality;
            _customEncParameters = new EncoderParameters(1);
        }

        /// <summary>
        /// Any earlier timer is stopped and unhooked first, so only one deadline is pending and a
        /// stale timer cannot trigger a second evaluation.
        /// </summary>
        void InitFrameCheckTimer()
        {
            DisposeFrameCheckTimer();
            _timerCheckFrames = new Timer() { Interval = 1300 };
            _timerCheckFrames.Elapsed += _timerCheckFrames_Elapsed;
            _timerCheckFrames.Start();
        }

        void DisposeFrameCheckTimer()
        {
            if (_timerCheckFrames != null)
            {
                _timerCheckFrames.Stop();
                _timerCheckFrames.Elapsed -= _timerCheckFrames_Elapsed;
                _timerCheckFrames = null;
            }
        }

        /// <summary>
        /// With no synchronizing object set, this runs on a thread-pool thread; stopping first
        /// makes the timer fire only once per start.
        /// </summary>
        private void _timerCheckFrames_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timerCheckFrames.Stop();
            Auswerten();
        }

        void InitJpgEncoder(ImageFormat imageFormat)
        {
            // Takes the first codec whose FormatID equals the format's Guid; if none matches,
            // _jpgCodecInfo stays null.
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo currentCodecInfo in encoders)
            {

                if (currentCodecInfo.FormatID == imageFormat.Guid)
                {
                    _jpgCodecInfo = currentCodecInfo;
                    break;
                }
            }
        }

        public event Action<int> AutoFokusHDChanged;

        /// <summary>
        /// Clears and releases the collected sizes and stops the timer so it raises no further
        /// evaluation.
        /// </summary>
        public void Dispose()
        {
            _dictionaryImageSize.Clear();
            _dictionaryImageSize = null;
            DisposeFrameCheckTimer();
        }

        internal void AddFrame(Bitmap bitmap, int focusAbsolute)
        {
            // Frames at focus position 0 are ignored completely: they neither start the timer nor
            // count toward the 25.
            if (focusAbsolute != 0)
            {
                if (_timerCheckFrames == null)
                {
                    InitFrameCheckTimer();
                }

                // The previous crop is disposed before it is replaced, so only one cropped bitmap
                // is held at a time.
                _croppedImage?.Dispose();
                _croppedImage = bitmap.Clone(new Rectangle(_startPosX, _startPosY, AUSSCHNITT_PIXEL_GESAMT, AUSSCHNITT_PIXEL_GESAMT), bitmap.PixelFormat);
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    long jpegQuality = 99;
                    SetCodecJPEGQuality(jpegQuality);
                    // A sharper crop carries more fine detail, which makes its JPEG larger, so the
                    // byte count serves as the sharpness score.
                    _croppedImage.Save(ms, _jpgCodecInfo, _customEncParameters);
                    lock (_dictionaryLock)
                    {
                        if (!_dictionaryImageSize.ContainsKey(focusAbsolute))
                        {
                            _dictionaryImageSize.Add(focusAbsolute, ms.Length);
                        }
                    }
                    _counter++;
                }
                if (_counter >= ANZAHL_FRAMES_GESAMT)
                {
                    Auswerten();
                }
            }
        }

        private void SetCodecJPEGQuality(long jpegQuality)
        {
            System.Drawing.Imaging.EncoderParameter vQualityParameter = new System.Drawing.Imaging.EncoderParameter(_customEncoder, jpegQuality);
            _customEncParameters.Param[0] = vQualityParameter;
        }
         
        /// <summary>
        /// Ties on the largest size go to the first matching entry. An empty or disposed table, or
        /// a winning key of zero or below, yields -1. The field is read into a local first, so the
        /// null that Dispose stores is caught by the check.
        /// </summary>
        void Auswerten()
        {
            int retVal = -1;
            var dictionaryImageSize = _dictionaryImageSize;
            lock (_dictionaryLock)
            {
                if (dictionaryImageSize != null && dictionaryImageSize.Count > 0)
                {
                    long maxImageSize = dictionaryImageSize.Max(m => m.Value);
                    System.Collections.Generic.KeyValuePair<int, long> longestImageElement = dictionaryImageSize.FirstOrDefault(x => x.Value == maxImageSize);
                    if (longestImageElement.Key > 0)
                    {
                        retVal = longestImageElement.Key;
                    }
                }
            }
            AutoFokusHDChanged?.Invoke(retVal);
        }
    }
}
