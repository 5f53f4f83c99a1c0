/*
 * Runs queued actions in order on one background worker thread, and lets callers either wait for
 * each action with DoSync or get its ActionInfo back at once with DoAsync. Both paths share one
 * lock-guarded queue, and the worker checks it every millisecond. Any exception from an action is
 * logged to debug output so later actions still run. On Dispose, or when the application exits,
 * the worker is stopped and whatever is left in the queue runs on the disposing thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Utilities.Annotations;

namespace Utilities.ActionQueue
{
  /// <summary>
  ///   線程是同步的(Synchronous)， 要等待程序做完才回傳，效能較差，但可以保證後面的程序是否有成功
  /// </summary>
  public class SyncThreadActionQueue : IDisposable
  {
    private readonly Thread _thread;
    private readonly object _queueLockObject = new object();
    private readonly object _keepWorkingLockObject = new object();
    private readonly Queue<ActionInfo> _queue = new Queue<ActionInfo>();
    private bool _keepWorking = true;

    public SyncThreadActionQueue()
    {
      // Needs a running WPF Application, because Application.Current is dereferenced; exiting the
      // application disposes the queue.
      Application.Current.Exit += Current_Exit;

      _thread = new Thread(DoWork);
      _thread.Name = nameof(SyncThreadActionQueue)+"_"+nameof( DoWork );
      _thread.Start();
    }

    public ActionInfo DoSync( [NotNull] Action action )
    {
      if (action == null ) throw new ArgumentNullException( nameof( action ) );

      var ai = new ActionInfo( action );
      lock (_queueLockObject)
      {
        _queue.Enqueue( ai );
      }

      // block untill finish
      while (!ai.IsCompleted)
      {
        Thread.Sleep( 1 );
      }

      return ai;
    }

    public ActionInfo DoAsync( [NotNull] Action action )
    {
      if( action == null ) throw new ArgumentNullException( nameof(action) );

      var ai = new ActionInfo( action );
      lock ( _queueLockObject )
      {
        _queue.Enqueue( ai );
      }

      return ai;
    }

    private void DoWork()
    {
      bool keepWorking;
      lock ( _keepWorkingLockObject )
      {
        keepWorking = _keepWorking;
      }
      while ( keepWorking )
      {
        lock ( _keepWorkingLockObject )
        {
          keepWorking = _keepWorking;
        }
        int itemCount;
        lock ( _queueLockObject )
        {
          itemCount = _queue.Count;
        }
        while ( itemCount > 0 && keepWorking )
        {
          ActionInfo ai;
          lock ( _queueLockObject )
          {
            ai = _queue.Dequeue();
          }
          try
          {
            // ActionInfo.DoWork rethrows the action's exception after marking it completed and
            // unsuccessful, so each failure is caught here item by item.
            ai.DoWork();
          }
          catch ( Exception ex )
          {
            System.Diagnostics.Debug.WriteLine( ex );
          }

          lock ( _keepWorkingLockObject )
          {
            keepWorking = _keepWorking;
          }
          lock ( _queueLockObject )
          {
            itemCount = _queue.Count;
          }
        }

        Thread.Sleep( 1 );
      }
    }

    public void Dispose()
    {
      Application.Current.Exit -= Current_Exit;

      lock (_keepWorkingLockObject)
      {
        _keepWorking = false;
      }

      // wait
      _thread.Join();

      _thread.Join();

      // The worker has already stopped, so only this thread dequeues; each leftover action still
      // runs, in order, before Dispose returns.
      while (true)
      {
        ActionInfo ai;
        lock (_queueLockObject)
        {
          if (_queue.Count == 0) break;
          ai = _queue.Dequeue();
        }
        try
        {
          ai.DoWork();
        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine(ex);
        }
      }

      lock (_queueLockObject)
      {
        _queue.Clear();
      }
    }

    private void Current_Exit( object sender, ExitEventArgs e )
    {
      Dispose();
    }
  }
}
