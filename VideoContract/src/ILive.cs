/*
 * Defines the contract for the live camera view used in the real-time areas. It exposes the image
 * size, brightness and contrast with optional limits, the live OSD, frame capture and measurement
 * results sent through events. A caller first runs one of the InitLive overloads and then switches
 * the view with StartLive and PauseLive. FrameChanged fires whenever a new frame reaches the
 * sample grabber.
 */
using PeripherieBus.Contract;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace VideoContract
{
    /// <summary>
    /// Allgemeine Schnittstelle für den Realtime-Bereich
    /// LadeKanal, Optikkalibrierung, Stativkalibrierung, Untersuchung
    /// </summary>
    public interface ILive
    {
        #region OSD Eigenschaften

        IOsd OsdLive { get; }
        bool ShowVideoSettings { get; }

        /// <summary>
        /// The limits are nullable, so callers must handle a missing range before they clamp values
        /// for VideoBrightness or VideoContrast.
        /// </summary>
        int? MaxVideoContrast { get; }
        int? MinVideoContrast { get; }
        int? MaxVideoBrightness { get; }
        int? MinVideoBrightness { get; }

        int VideoBrightness { get; set; }
        int VideoContrast { get; set; }
        int VideoWidthLive { get; }
        int VideoHeightLive { get; }

        /// <summary>
        /// Image can be read and written, while ImageLive can only be written. Both take WPF Image
        /// controls; the alias above keeps them apart from System.Drawing.Image.
        /// </summary>
        Image Image { get; set; }
        Image ImageLive { set; }

        bool DeformationsMessung { get; set; }

        #endregion

        #region Methoden

        /// <summary>
        /// Gives two capture paths: a GDI+ Bitmap for System.Drawing code and a WPF CroppedBitmap
        /// for the UI side.
        /// </summary>
        Bitmap GetBitmap();
        CroppedBitmap GetBitmapFrame();
        void StartLive();
        void PauseLive();

        /// <summary>
        /// These laser-point switches can only be written, so callers must keep track of the state
        /// they set themselves.
        /// </summary>
        bool FindeLaserpunkte { set; }
        bool FindeLaserpunkteAbstandPixel { set; }
        bool TestFindeLaserpunkte { set; }

        bool IsLive { get; }

        #endregion

        #region Events
        /// <summary>
        /// The Brush parameters of InitLive below resolve to System.Drawing.Brush, because
        /// System.Drawing is the only imported namespace that defines Brush.
        /// </summary>
        event EventLaserpunktBerechnet LaserpunktBerechnet;
        event Action<List<DeformationsMessungEintrag>> DeformationsMessungEintragBerechnet;
        event Action<FindLaserpunkteResult> LaserpunkteAbstandPixel;

        #endregion

        #region Init
        /// <summary>
        /// Initialisiert die Kamera
        /// </summary>
        void InitLive();
        /// <summary>
        /// Initialisiert die Kamera
        /// </summary>
        /// <param name="isZalvoDorProfi">Is 3D Profi supported</param>
        /// <param name="useDeinterlacer"></param>
        /// <param name="receiverConnection"></param>
        /// <param name="senderConnection"></param>
        void InitLive(
            bool isZalvoDorProfi, 
            bool isZalvoDorRack, 
            bool useDeinterlacer, 
            NetworkConnection receiverConnection, 
            NetworkConnection senderConnection, 
            Brush backgroundBrush, 
            Brush foregroundBrush, 
            int forceInputPinIndex,
            int customBrightness,
            int customContrast);

        /// <summary>
        /// Tritt immer dann auf wenn ein neues Bild am Sample-Grabber anliegt
        /// </summary>
        event EventHandler FrameChanged;

        /// <summary>
        /// Setzt den aktuellen Deinterlacer auf die neue Einstellung
        /// Wird das im Kamerascript (im Live- oder Record-Modus) umgestellt,
        /// wird diese Methode auf dem VideoClient ausgeführt
        /// </summary>
        bool UseDeinterlacer { set; }

        /// <summary>
        /// Erzwingt ein Redraw des OSD
        /// </summary>
        void ForceUpdateOSD(bool force);

        /// <summary>
        /// Reports the live state as a method, next to the IsLive property above.
        /// </summary>
        bool GetLiveState();

        /// <summary>
        /// Sets the Video settings (Brightness, Contrast, Whitepoint) to the default values
        /// </summary>
        void SetVideoSettingsDefaultValues();

        #endregion
    }
}
