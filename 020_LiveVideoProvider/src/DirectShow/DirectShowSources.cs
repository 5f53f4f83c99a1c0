/*
 * DirectShow capture devices (analog PAL grabbers, USB/Surface cameras) and the DirectShow video
 * source. The capture graphs behind them need DirectShowLib and Windows, which this build does not
 * have, so the providers list no devices and their sources deliver no frames; LiveVideoProvider's
 * selection then only ever finds the UDP camera.
 */
using System;

namespace LiveVideoProvider.DirectShow
{
    public class DirectShowLiveVideoSource : ILiveVideoSource
    {
        public DirectShowLiveVideoSource(string name, int forceInputPinIndex)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            ForceInputPinIndex = forceInputPinIndex;
        }

        public string Name { get; }
        public int ForceInputPinIndex { get; }

        public bool IsSurfaceCamera => Name.ToLower().StartsWith("microsoft camera") || Name.ToLower().StartsWith("surface camera");
        public bool HasSignal => LiveVideoProvider.IsReallyRunning(this);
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

    public class DirectShowVideoSource : ILiveVideoSource
    {
        public DirectShowVideoSource(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }
        public int VideoWidth { get; private set; }
        public int VideoHeight { get; private set; }

        public bool IsSurfaceCamera => false;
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
