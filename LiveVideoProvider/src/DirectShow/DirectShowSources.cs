/*
 * DirectShow capture devices (analog PAL grabbers, USB/Surface cameras) and the DirectShow video
 * source. The capture graphs behind them need DirectShowLib and Windows, which this build does not
 * have, so the providers list no devices and their sources deliver no frames; LiveVideoProvider's
 * selection then only ever finds the UDP camera.
 */
using System;

namespace LiveVideoProvider.DirectShow
{
    /// <summary>
    /// What the DirectShow device source and the DirectShow video source have in common.
    /// </summary>
    public abstract class DirectShowSourceBase : ILiveVideoSource
    {
        protected DirectShowSourceBase(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public virtual bool IsSurfaceCamera => false;
        public bool IsRunning { get; private set; }
        public bool Publish { get; set; } = true;
        public DateTime LastReceived { get; private set; } = DateTime.MinValue;

        public event Action<ReceivedImage> ImageReceived;

        public void Run(bool useSurfaceCamera)
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        public void Dispose()
        {
            Stop();
        }
    }

    public class DirectShowLiveVideoSource : DirectShowSourceBase
    {
        public DirectShowLiveVideoSource(string name, int forceInputPinIndex)
            : base(name)
        {
            ForceInputPinIndex = forceInputPinIndex;
        }

        public int ForceInputPinIndex { get; }

        public override bool IsSurfaceCamera => Name.ToLower().StartsWith("microsoft camera") || Name.ToLower().StartsWith("surface camera");
        public bool HasSignal => LiveVideoProvider.IsReallyRunning(this);
    }

    public class DirectShowVideoSource : DirectShowSourceBase
    {
        public DirectShowVideoSource(string name)
            : base(name)
        {
        }

        public int VideoWidth { get; private set; }
        public int VideoHeight { get; private set; }
    }

    public class DirectShowLiveVideoSourceProvider : LiveVideoSourceProviderBase<DirectShowLiveVideoSource>
    {
        public override string[] LiveVideoSources => new string[0];

        protected override DirectShowLiveVideoSource CreateLiveVideoSource(string sourceName, int forceInputPinIndex = -1)
        {
            return new DirectShowLiveVideoSource(sourceName, forceInputPinIndex);
        }
    }

    public class DirectShowVideoSourceProvider : LiveVideoSourceProviderBase<DirectShowVideoSource>
    {
        public override string[] LiveVideoSources => new string[0];

        protected override DirectShowVideoSource CreateLiveVideoSource(string sourceName, int forceInputPinIndex = -1)
        {
            return new DirectShowVideoSource(sourceName);
        }
    }

    public static class DirectShowVideoInputDeviceSettings
    {
        /// <summary>
        /// Whether preferred capture settings were stored for the device; with no DirectShow devices
        /// there are none.
        /// </summary>
        public static bool PreferredSettingsExistForDevice(string deviceName)
        {
            return false;
        }
    }
}
