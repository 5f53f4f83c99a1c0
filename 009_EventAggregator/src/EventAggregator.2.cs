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

        WPF_UI_THREAD
    }
}
