/*
 * Event data holding a raw RGBA byte buffer with its width and height, plus a flag.
 */
namespace EventAggregator.Events.Hardware
{
    public class HDKameraLasermessungBildReceived
    {
        public byte[] RgbaBuffer { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public bool LaserMessungAktiv { get; set; }
    }
}
