/*
 * Works out the OSD layout for one video size: the left text margin, the column where value texts
 * begin, and X/Y scale factors measured against a 768x576 PAL frame. Both constructors end in
 * UpdateScale, which sets all of these results together. The file-based constructor first reads
 * the width and height from the video file with MpegInfo.
 */
using System;
using System.Windows;

namespace VideoContract
{
    public class OsdInfo
    {
        private const double PAL_VIDEO_WIDTH = 768.0;
        private const double PAL_VIDEO_HEIGHT = 576.0;

        private double _scaleX_OSD = 1.0;
        private double _scaleY_OSD = 1.0;

        private int _videoHeight;
        private int _videoWidth;
        private float _leftStart_OSD;
        private float _leftStartWertText_OSD;

        public double ScaleX_OSD { get { return _scaleX_OSD; } private set { _scaleX_OSD = value; } }
        public double ScaleY_OSD { get { return _scaleY_OSD; } private set { _scaleY_OSD = value; } }

        public int VideoHeight { get { return _videoHeight; } private set { _videoHeight = value; } }
        public int VideoWidth { get { return _videoWidth; } private set { _videoWidth = value; } }
        public float LeftStart_OSD { get { return _leftStart_OSD; } private set { _leftStart_OSD = value; } }
        public float LeftStartWertText_OSD { get { return _leftStartWertText_OSD; } private set { _leftStartWertText_OSD = value; } }

        public OsdInfo(string fileName)
        {
            try
            {
                MpegInfo videoInfoReader = new MpegInfo(fileName);
                videoInfoReader.Parse();

                int width = videoInfoReader.VideoInfo.Width;
                int height = videoInfoReader.VideoInfo.Height;
                UpdateScale(width, height);

            }
            catch (Exception ex)
            {
                // If reading or parsing fails, a message box is shown and the object keeps a scale
                // of 1.0 with zero width, height and margins.
                MessageBox.Show(ex.Message);
            }
        }

        public OsdInfo(double videoWidth, double videoHeight)
        {
            UpdateScale(videoWidth, videoHeight);
        }

        private void UpdateScale(double videoWidth, double videoHeight)
        {
            VideoWidth = (int)videoWidth;
            VideoHeight = (int)videoHeight;

            // A 720x576 frame gets a fixed 25 px margin. The centring formula below would give
            // only 10 px for it.
            if (VideoWidth == 720 && VideoHeight == PAL_VIDEO_HEIGHT)
            {
                LeftStart_OSD = 25f;
            }
            else
            {
                // Example: a width of 768 gives (768 - 700) / 2 = 34 px. The value text then
                // starts at 289 px.
                LeftStart_OSD = (VideoWidth - 700) / 2f;     // von der Kamera wird nur ein 700px breites Video geliefert und dann in der Mitte gecroped auf 768
            }
            // Value texts always begin 255 px to the right of the label margin, whichever margin
            // was chosen.
            LeftStartWertText_OSD = LeftStart_OSD + 255f;

            //Scaling (PAL is the standard 100%)
            if (videoWidth == 720 && videoHeight == PAL_VIDEO_HEIGHT)
            {
                ScaleX_OSD = 1.0;
                ScaleY_OSD = 1.0;
            }
            else
            {
                // Example: 1920x1080 gives ScaleX 2.5 and ScaleY 1.875. A 720x576 frame takes the
                // branch above and stays at 1.0 instead of 0.9375.
                ScaleX_OSD = (1 / PAL_VIDEO_WIDTH) * videoWidth;
                ScaleY_OSD = (1 / PAL_VIDEO_HEIGHT) * videoHeight;
            }
        }
    }
}
