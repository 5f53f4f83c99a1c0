/*
 * Queue between producer threads and one consumer thread that takes the items in batches.
 * Enqueue adds an item and wakes the consumer; WaitForNextItems blocks until items are queued or
 * Signal is called and then returns everything queued so far (an empty array after a bare Signal);
 * GetNextItems returns the queued items at once without waiting (an empty array if none).
 * A Signal given while nobody waits is kept, so the next WaitForNextItems returns at once.
 * After Dispose, WaitForNextItems no longer blocks.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Utilities
{
  public class SignalingConcurrentQueue<T> : IDisposable
  {
    public enum SignalingStrategy
    {
      MONITOR
    }

    private readonly object _lock = new object();
    private readonly List<T> _items;
    private readonly SignalingStrategy _strategy;
    private bool _signaled;
    private bool _disposed;

    public SignalingConcurrentQueue()
      : this(0, SignalingStrategy.MONITOR)
    {
    }

    public SignalingConcurrentQueue(SignalingStrategy strategy)
      : this(0, strategy)
    {
    }

    /// <param name="capacity">initial room of the queue; it grows beyond it as needed.</param>
    public SignalingConcurrentQueue(int capacity, SignalingStrategy strategy = SignalingStrategy.MONITOR)
    {
      _items = new List<T>(Math.Max(0, capacity));
      _strategy = strategy;
    }

    public SignalingStrategy Strategy { get { return _strategy; } }

    public int Count
    {
      get
      {
        lock (_lock)
          return _items.Count;
      }
    }

    public void Enqueue(T item)
    {
      lock (_lock)
      {
        _items.Add(item);
        _signaled = true;
        Monitor.PulseAll(_lock);
      }
    }

    public T[] WaitForNextItems()
    {
      lock (_lock)
      {
        while (!_signaled && !_disposed)
          Monitor.Wait(_lock);

        _signaled = false;
        return TakeAll();
      }
    }

    public T[] GetNextItems()
    {
      lock (_lock)
      {
        return TakeAll();
      }
    }

    public void Signal()
    {
      lock (_lock)
      {
        _signaled = true;
        Monitor.PulseAll(_lock);
      }
    }

    public void Dispose()
    {
      lock (_lock)
      {
        _disposed = true;
        _items.Clear();
        Monitor.PulseAll(_lock);
      }
    }

    private T[] TakeAll()
    {
      var result = _items.ToArray();
      _items.Clear();
      return result;
    }
  }
}
