/*
 * Button sets for a custom message box, numbered like WPF's MessageBoxButton.
 */
namespace CamEasy.Views
{
    public enum CMessageBoxButton {
            OK = 0,
            OKCancel = 1,
            YesNo = 4
        }
}
