/*
 * Runs queued actions one at a time, in enqueue order, on a dedicated background thread that the
 * constructor starts. Enqueue wraps an action in an ActionInfo, adds it under the queue lock and
 * returns it at once so the caller can poll it. The worker checks the queue every millisecond and
 * drains it while the stop flag stays set, and IsBusy tracks whether queued work remains. Dispose,
 * called directly or when the application exits, stops the worker and drops whatever is still
 * queued.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Utilities.Annotations;

namespace Utilities.ActionQueue
{
  public class SingleThreadActionQueue : IDisposable
  {
    /// <summary>
    /// 是否正在工作中
    /// </summary>
    /// <remarks>
    /// 只適用於QueueAction要使用此用法
    /// </remarks>
    public bool IsBusy
    {
      get
      {
        return this._isBusy;
      }
    }

    private readonly Thread _thread;
    private readonly object _queueLockObject = new object();
    private readonly object _keepWorkingLockObject = new object();
    private readonly Queue<ActionInfo> _queue = new Queue<ActionInfo>();

    // 表示工作中，類似isRunning
    private bool _keepWorking = true;
    private bool _isBusy = false;

    public SingleThreadActionQueue()
    {
      // Needs a running WPF Application, because Application.Current is dereferenced here; the
      // queue then disposes itself when the application exits.
      Application.Current.Exit += Current_Exit;

      _thread = new Thread( DoWork );
      _thread.Name = nameof(SingleThreadActionQueue)+"_"+nameof( DoWork );
      _thread.Start();
    }

    /// <summary>
    /// 也是Async。但可用IsBusy確認是否用完畢
    /// </summary>
    /// <remarks>
    /// 通常用來處理等使用者做完，再依一定的次序做完某些事，很少用。
    /// </remarks>
    public ActionInfo Enqueue([NotNull] Action action)
    {
      if( action == null ) throw new ArgumentNullException( nameof(action) );

      var ai = new ActionInfo( action );
      lock ( _queueLockObject )
      {
        _queue.Enqueue( ai );
        // IsBusy turns true here, before the worker picks the item up, so a caller polling right
        // after Enqueue does not see the queue as idle too early.
        this._isBusy = true;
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
      while (keepWorking)
      {
        // read 2 values, so use locker in read and write mode
        lock ( _keepWorkingLockObject )
        {
          keepWorking = _keepWorking;
        }
        int itemCount;
        lock ( _queueLockObject )
        {
          itemCount = _queue.Count;
        }
        try
        {
          if ( itemCount > 0 && keepWorking ) this._isBusy = true;

          while (itemCount > 0 && keepWorking)
          {
            ActionInfo ai;
            lock ( _queueLockObject )
            {
              ai = _queue.Dequeue();
            }

            // An exception from the action leaves this loop for the catch below and is written to
            // debug output; the remaining items run on the next outer pass.
            ai.DoWork();

            lock ( _keepWorkingLockObject )
            {
              keepWorking = _keepWorking;
            }
            lock ( _queueLockObject )
            {
              itemCount = _queue.Count;
            }
          }
        }
        catch ( Exception ex )
        {
          System.Diagnostics.Debug.WriteLine( ex );
        }
        finally
        {
          //完全結束
          lock ( _queueLockObject )
          {
            // Cleared only when nothing is left, so an item added during the last action keeps
            // IsBusy true.
            if ( _queue.Count == 0 ) this._isBusy = false;
          }
        }
        

        Thread.Sleep( 1 );
      }
    }

    public void Dispose()
    {
      Application.Current.Exit -= Current_Exit;

      // stop thread
      lock ( _keepWorkingLockObject )
      {
        _keepWorking = false;
      }

      // wait
      _thread.Join();

      _thread.Join();

      lock ( _queueLockObject )
      {
        // Items that have not run yet are dropped, and their ActionInfo objects never become
        // completed.
        _queue.Clear();
      }
    }

    private void Current_Exit( object sender, ExitEventArgs e )
    {
      Dispose();
    }
  }
}
