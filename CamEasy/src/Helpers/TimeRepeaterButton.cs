/*
 * Declares the handler signature for a time-selection-changed event, taking the sender and
 * TimeSelectedChangedRoutedEventArgs.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CamEasy.Helpers
{
    public delegate void TimeSelectedChangedEventHandler(
            object sender, TimeSelectedChangedRoutedEventArgs e);
}
