/*
 * Event data for a routed change of selected time; the raiser sets the old and new TimeSpan values
 * after construction.
 */
using System;
using System.Windows;

namespace CamEasy.Helpers
{
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        public TimeSpan NewTime { get; set; }

        public TimeSpan OldTime { get; set; }
    }
}
