/*
 * Empties a concurrent queue by dequeuing until that fails, so items enqueued meanwhile may be
 * removed too.
 */
using System.Collections.Concurrent;

namespace Utilities.Extensions
{
    public static class ConcurrentQueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            T item;
            while (queue.TryDequeue(out item)) { }
        }
    }
}
