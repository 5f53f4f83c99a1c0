/*
 * Base window of the library's own dialogs (KMessageBox, XAML root of RenvenoMessageBox.xaml).
 * The callers set Owner and the content themselves; the base adds nothing to Window.
 */
using System.Windows;

namespace Utilities
{
  public class WindowEditBase : Window
  {
  }
}
