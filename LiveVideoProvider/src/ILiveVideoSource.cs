using System;

namespace LiveVideoProvider
{
    /// <summary>
    /// One video input (UDP camera stream or DirectShow device). Run starts delivering frames through
    /// ImageReceived while Publish is true; LastReceived is the UTC time of the last frame, which the
    /// AUTO selection of LiveVideoProvider uses to tell sources with input from those without.
    /// </summary>
    public interface ILiveVideoSource : IDisposable
    {
        string Name { get; }
        bool IsSurfaceCamera { get; }
        bool IsRunning { get; }
        bool Publish { get; set; }
        DateTime LastReceived { get; }

        event Action<ReceivedImage> ImageReceived;

        void Run(bool useSurfaceCamera);
        void Stop();
    }

    /// <summary>
    /// Names the sources of one kind and hands out one source object per name.
    /// </summary>
    public interface ILiveVideoSourceProvider<T> : IDisposable
        where T : ILiveVideoSource
    {
        string[] LiveVideoSources { get; }
        T GetLiveVideoSource(string sourceName, int forceInputPinIndex = -1);
    }

    public delegate void InputSourcesChanged(string[] sourcesWithInput, string[] sourcesWithoutInput);
}
