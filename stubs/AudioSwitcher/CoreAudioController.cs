// Stand-in for AudioSwitcher.AudioApi.CoreAudio (not served by any registry), with only the members
// CamEasy calls (VideoTutorialViewModel): the default playback device and its volume. There is
// no Core Audio here, so the device is this process's own volume setting, 0 to 100.
using System;
using System.Threading.Tasks;

namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioController
    {
        private static readonly CoreAudioDevice _defaultPlaybackDevice = new CoreAudioDevice();

        public CoreAudioDevice DefaultPlaybackDevice
        {
            get { return _defaultPlaybackDevice; }
        }
    }

    public class CoreAudioDevice
    {
        private double _volume = 100;

        /// <summary>
        /// Volume in percent, 0 to 100.
        /// </summary>
        public double Volume
        {
            get { return _volume; }
        }

        /// <summary>
        /// Sets the volume, limited to 0..100, and returns the volume now set.
        /// </summary>
        public Task<double> SetVolumeAsync(double volume)
        {
            _volume = Math.Max(0, Math.Min(100, volume));
            return Task.FromResult(_volume);
        }
    }
}
