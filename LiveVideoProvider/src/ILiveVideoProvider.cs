/*
 * Frames leave the provider through ImageReceived as an RGBA buffer with a nullable parsed JPEG
 * header. Changes of format, input and source list each have their own event, while the properties
 * steer output size, sharpening, zoom and the choice of source.
 */
using System;
using System.Drawing;
using LiveVideoProvider.UDP;

namespace LiveVideoProvider
{
    /// <summary>
    /// What LiveVideoProviderManager uses of LiveVideoProvider.
    /// </summary>
    public interface ILiveVideoProvider : IDisposable
    {
        event Action<RgbaBuffer, JpgHelper.HeaderInfo?> ImageReceived;
        event Action<OutputFormat> OutputFormatChanged;
        event Action<SourceType, Size> InputChanged;
        event Action<bool> DoubleCameraDetected;
        /// <summary>
        /// Reports the source names split into those with input and those without.
        /// </summary>
        event InputSourcesChanged InputSourcesChanged;

        OutputFormat OutputFormat { get; set; }
        int OutputWidth { get; }
        int OutputHeight { get; }
        int FramesPerSecond { get; }
        float SharpenStrength { get; set; }
        float Zoom { get; set; }
        float OffsetX { get; set; }
        float OffsetY { get; set; }
        float ZoomMultiplikator { set; }
        bool ZoomBildOben { set; }
        bool UseSurfaceCamera { get; set; }
        bool IsSurfaceCamera { get; }
        bool CalculateImageDiff { get; set; }
        string SelectedInterpolationMode { get; set; }
        ILiveVideoSource SelectedSource { get; }

        void Publish(bool publish);
        void Restart();
    }
}
