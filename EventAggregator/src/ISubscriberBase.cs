/*
 * Common, non-generic base of every ISubscriber<T>, so that one object can be handed to
 * EventAggregator.Subscribe/Unsubscribe whatever event types it handles; the aggregator finds the
 * handled types from the object's ISubscriber<T> interfaces.
 */
namespace EventAggregator
{
    public interface ISubscriberBase
    {
    }
}
