/*
 * Lets callers ask the main window for its topmost modal window.
 */
using System.Windows;

namespace Utilities
{
  public interface IMainWindow
  {
    Window GetTopMostModalWindow();
  }
}
