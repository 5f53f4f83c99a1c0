/*
 * Display options for a custom message box, using the same bit values as WPF's MessageBoxOptions.
 */
namespace CamEasy.Views
{
    public enum CMessageBoxOptions
    {
        None = 0,
        ServiceNotification = 0x200000, // 0x00200000
        DefaultDesktopOnly = 0x00020000,
        RightAlign = 0x80000, // 0x00080000
        RtlReading = 0x100000, // 0x00100000
    }
}
