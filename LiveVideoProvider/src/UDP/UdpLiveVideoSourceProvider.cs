namespace LiveVideoProvider.UDP
{
    /// <summary>
    /// The UDP camera stream: one source, listening on LocalDestinationPort of every local address.
    /// </summary>
    public class UdpLiveVideoSourceProvider : LiveVideoSourceProviderBase<UdpLiveVideoSource>
    {
        public const string SOURCE_NAME = "UDP Kamera";

        /// <summary>
        /// Local port the camera sends its JPEG packets to. The code names no port; set this before
        /// the first source is created.
        /// </summary>
        public static int LocalDestinationPort { get; set; } = 50000;

        public override string[] LiveVideoSources => new[] { SOURCE_NAME };

        protected override UdpLiveVideoSource CreateLiveVideoSource(string sourceName, int forceInputPinIndex = -1)
        {
            return new UdpLiveVideoSource(LocalDestinationPort, sourceName);
        }
    }
}
