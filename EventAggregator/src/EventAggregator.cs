/*
 * Routes published messages to the objects that implement the matching ISubscriber<T> interface,
 * and runs each handler on the thread chosen by PublishThread. Subscribe and Unsubscribe find a
 * subscriber's closed ISubscriber<T> interfaces once per concrete class, cache them, and add or
 * remove the subscriber in one list per interface under a lock. Publish looks up the list for
 * ISubscriber<TEventType> and passes each handler call to InvokeSubscriberEvent. For
 * SEPARATE_EVENT_THREAD, one Worker per message type is created on first use and kept for every
 * later publish of that type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Utilities;

namespace EventAggregator
{
    public class EventAggregator
    {
        private static EventAggregator _instance;
        /// <summary>
        /// Created on first access. The private constructor makes this property the only way to get
        /// an instance.
        /// </summary>
        public static EventAggregator Instance => _instance ?? (Interlocked.CompareExchange(ref _instance, new EventAggregator(), null) ?? _instance);
        /// <summary>
        /// Keyed by closed interface type such as ISubscriber&lt;string&gt;. A subscriber that
        /// implements two ISubscriber&lt;T&gt; interfaces sits in two lists.
        /// </summary>
        private Dictionary<Type, List<ISubscriberBase>> _eventSubscribers = new Dictionary<Type, List<ISubscriberBase>>();
        private readonly ConcurrentDictionary<Type, Type[]> _cachedSubscriberTypes = new ConcurrentDictionary<Type, Type[]>();
        private readonly ConcurrentDictionary<Type, Worker<Action>> _separateThreads = new ConcurrentDictionary<Type, Worker<Action>>();
        private readonly object _subscriberDictionaryLockObject = new object();
        private List<Tuple<object, int>> _objectIds = new List<Tuple<object, int>>();

        private EventAggregator() { }

        public void Publish<TEventType>(TEventType eventToPublish, PublishThread publishThread = PublishThread.RANDOM_WORKER_THREAD)
        {            
            Type generictype = typeof(ISubscriber<>);
            // Matching is by the compile-time TEventType. Publishing a string as TEventType object
            // reaches only ISubscriber<object> subscribers, not ISubscriber<string> ones.
            Type t = generictype.MakeGenericType(typeof(TEventType));
            ISubscriberBase[] snapshot = null;
            lock (_subscriberDictionaryLockObject)
            {
                if (_eventSubscribers.TryGetValue(t, out List<ISubscriberBase> subscribers))
                {
                    snapshot = subscribers.ToArray();
                }
            }
            if (snapshot != null)
            {
                // A snapshot is used so that a CURRENT_THREAD handler can subscribe or unsubscribe
                // without changing the list being enumerated. Changing the list directly would
                // make List enumeration throw.
                foreach (var subscriber in snapshot)
                {                    
                    if (subscriber is ISubscriber<TEventType> sub)
                    {
                        InvokeSubscriberEvent(eventToPublish, sub, publishThread);
                    }
                }
            }
        }

        public void Subscribe(ISubscriberBase subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }
            
            //get subscriber interface types. None, 1 or multiple interface types can exists
            Type[] types = GetSubscriberTypes(subscriber);

            //add subscriber to all his interface types
            lock (_subscriberDictionaryLockObject)
            {
                foreach (var type in types)
                {
                    // The first subscriber for an interface creates its list. Subscribing the same
                    // object twice adds it twice, so each publish calls its handler twice.
                    if (_eventSubscribers.TryGetValue(type, out List<ISubscriberBase> subscribers) == false)
                    {
                        subscribers = new List<ISubscriberBase>();
                        _eventSubscribers.Add(type, subscribers);
                    }
                    subscribers.Add(subscriber);
                }
            }
        }

        public void Unsubscribe(ISubscriberBase subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }

            //get subscriber interface types. None, 1 or multiple interface types can exists
            Type[] types = GetSubscriberTypes(subscriber);

            //remove subscriber from all his interface types
            lock (_subscriberDictionaryLockObject)
            {
                foreach (var type in types)
                {
                    if (_eventSubscribers.TryGetValue(type, out List<ISubscriberBase> subscribers))
                    {
                        // List.Remove takes out only the first occurrence, so a doubly subscribed
                        // object needs two calls. An emptied list stays in the dictionary.
                        subscribers.Remove(subscriber);
                    }
                }
            }
        }

        /// <summary>
        /// Compares by reference. A known object gets its stored number back, and a new one gets a
        /// random non-negative int not already in the list.
        /// </summary>
        private int GetObjectId(object o)
        {
            var existing = _objectIds.FirstOrDefault(ko => ko.Item1 == o)?.Item2;
            if (existing.HasValue)
            {
                return existing.Value;
            }

            var rnd = new Random();
            int r;
            do
            {
                r = rnd.Next();
            } while (_objectIds.Select(ko => ko.Item2).Contains(r));

            _objectIds.Add(new Tuple<object, int>(o, r));

            return r;
        }

        private Type[] GetSubscriberTypes(ISubscriberBase subscriber)
        {
            Type subscriberType = subscriber.GetType();
            // A class with no ISubscriber<T> interface caches an empty array, so Subscribe and
            // Unsubscribe do nothing for it.
            return _cachedSubscriberTypes.GetOrAdd(subscriberType, (t) =>
            {
                return t.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISubscriber<>)).ToArray();
            });
        }

        /// <summary>
        /// Kept apart from InvokeSubscriberEvent so that the other thread modes run where WPF is
        /// absent (Mono): only this method needs PresentationFramework when it is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void BeginInvokeOnUiThread(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }

        private void InvokeSubscriberEvent<TEventType>(TEventType eventToPublish, ISubscriber<TEventType> subscriber, PublishThread publishThread)
        {
            switch (publishThread)
            {
                case PublishThread.RANDOM_WORKER_THREAD:
                    {
                        // If the caller runs under a context, such as the WPF dispatcher context
                        // on the UI thread, the handler is queued there. Otherwise the base
                        // SynchronizationContext posts it to the thread pool.
                        SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
                        context.Post(s => subscriber.OnEventHandler(eventToPublish), null);
                        break;
                    }
                case PublishThread.CURRENT_THREAD:
                    {
                        subscriber.OnEventHandler(eventToPublish);
                        break;
                    }
                case PublishThread.SEPARATE_EVENT_THREAD:
                    {
                        // All subscribers of one message type run one after another on the same
                        // thread, in enqueue order. Different message types run on different
                        // threads.
                        Worker<Action> worker;
                        lock (_separateThreads)
                        {
                            worker = _separateThreads.GetOrAdd(typeof(TEventType), _ =>
                            {
                                return new Worker<Action>(array =>
                                {
                                    array.ToList().ForEach(b => b.Invoke());
                                });
                            });
                        }
                        worker.Enqueue(() => subscriber.OnEventHandler(eventToPublish));
                        break;
                    }
                case PublishThread.WPF_UI_THREAD:
                    {
                        // Needs a running WPF Application, since Application.Current supplies the
                        // dispatcher. The call returns without waiting for the handler.
                        BeginInvokeOnUiThread((Action)(() => subscriber.OnEventHandler(eventToPublish)));
                        break;
                    }
                default:
                    {
                        // Reached only by a PublishThread value cast from a number with no named
                        // member.
                        throw new ArgumentOutOfRangeException(nameof(publishThread));
                    }
            }
        }

        /// <summary>
        /// Each worker owns one background thread, so the thread does not keep the process alive on
        /// exit. The thread runs doWork on each batch of items taken from the queue.
        /// </summary>
        private class Worker<T> : IDisposable where T : class
        {
            private readonly SignalingConcurrentQueue<T> _queue;
            private readonly Thread _thread;
            private readonly Action<T[]> _doWork;
            private bool _isRunning;

            public Worker(Action<T[]> doWork)
            {
                _queue = new SignalingConcurrentQueue<T>();
                _doWork = doWork ?? throw new ArgumentNullException(nameof(doWork));
                _isRunning = true;

                _thread = new Thread(DoWork);
                _thread.IsBackground = true;
                _thread.Start();
            }

            private void DoWork(object o)
            {
                while (_isRunning)
                {
                    // Blocks until items arrive. The inner loop then keeps taking batches until
                    // one comes back empty, and only then waits again.
                    var items = _queue.WaitForNextItems();

                    do
                    {
                        _doWork(items);
                        items = _queue.GetNextItems();
                    }
                    while (_isRunning && items.Length > 0);
                }
            }

            public void Enqueue(T item)
            {
                _queue.Enqueue(item);
            }

            public void Dispose()
            {
                // The order matters. The flag stops the loop, pending items are taken without
                // running, and Signal wakes the thread so it can see the flag. Join waits for the
                // thread before the queue it uses is disposed.
                _isRunning = false;

                _queue?.GetNextItems();
                _queue?.Signal();

                _thread.Join();

                _queue.Dispose();
            }
        }
    }
}
