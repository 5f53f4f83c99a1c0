/*
 * Enums for a message box's result, extra options, buttons and icon, each member given an explicit
 * numeric value.
 */
namespace Utilities
{
  public enum KMessageBoxResult
  {
    None = 0,
    OK = 1,
    Cancel = 2,
    Yes = 6,
    No = 7
  }

  public enum KMessageBoxOptions
  {
    None = 0,
    // Flags Below Come from Windows 7 SDK
    // ReSharper disable InconsistentNaming
    // Options
    ServiceNotification = 0x00200000,
    DefaultDesktopOnly = 0x00020000,
    RightAlign = 0x00080000,
    RtlReading = 0x00100000,
    // ReSharper restore InconsistentNaming
  }

  public enum KMessageBoxButton
  {
    OK = 0,
    OKCancel = 1,
    YesNo = 4
  }

  public enum KMessageBoxImage
  {
    None = 0,
    /// <summary>
    /// Every image value is distinct, so Error, Hand and Stop are separate members rather than
    /// aliases of one another.
    /// </summary>
    Error = 16,
    Hand = 256,
    Stop = 512,

    Question=32,

    Exclamation = 48,
    Warning = 1024,

    Asterisk = 64,
    Information = 2048,

    Success=128
  }
}
