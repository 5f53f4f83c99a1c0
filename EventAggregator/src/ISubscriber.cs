using System.Collections.Concurrent;
using System.Windows;

namespace EventAggregator
{
    public interface ISubscriber<TEventType> : ISubscriberBase
    {
        void OnEventHandler(TEventType e);
    }

    public enum PublishThread
    {
        RANDOM_WORKER_THREAD,

        CURRENT_THREAD,

        SEPARATE_EVENT_THREAD,

        WPF_UI_THREAD,

        // Names used by the callers for the modes above.
        UIThread = WPF_UI_THREAD,

        Background = RANDOM_WORKER_THREAD,

        // Hardware events of one type are handled in order on their own thread.
        HardwareAbstraction = SEPARATE_EVENT_THREAD
    }
}
