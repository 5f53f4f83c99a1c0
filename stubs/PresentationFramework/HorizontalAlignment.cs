// Stand-in for WPF's horizontal-alignment enum (run time under Mono only): 007's user settings
// (CamEasy.Properties.Settings, LogoAusrichtung) hold one, and the settings class can only be set
// up when the types of all its properties load.
namespace System.Windows
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }
}
