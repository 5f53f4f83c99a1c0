// Stand-in for WPF's colour value type (run time under Mono only): 007's user settings
// (CamEasy.Properties.Settings) hold two colours, and the settings class can only be set up when
// the types of all its properties load. Holds the four channels; nothing converts or draws.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }
}
