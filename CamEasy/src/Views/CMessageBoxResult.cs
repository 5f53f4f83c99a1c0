/*
 * Possible answers from a custom message box, numbered like WPF's MessageBoxResult.
 */
namespace CamEasy.Views
{
    public enum CMessageBoxResult
    {
        None = 0 ,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}
