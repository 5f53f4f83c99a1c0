/*
 * Finds the Windows Forms screen that shows a WPF window, looked up through the window's native
 * handle.
 */
using System.Windows;

namespace Utilities.Extensions
{
    public static class ExtensionsForWpf
    {
        public static System.Windows.Forms.Screen GetScreen(this Window window)
        {
            return System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(window).Handle);
        }
    }
}
