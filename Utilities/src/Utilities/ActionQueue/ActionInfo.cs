/*
 * Wraps one action that a queue's worker runs once, and records whether it is running, has
 * finished, and finished without an exception.
 */
using System;
using Utilities.Annotations;

namespace Utilities.ActionQueue
{
  public class ActionInfo
  {
    private readonly Action _action;
    private bool _isCompleted;
    private bool _successful;
    private bool _isRunning;

    /// <summary>
    ///   true if DoWork is completed
    /// </summary>
    public bool IsCompleted
    {
      get
      {
        return _isCompleted;
      }
    }

    public bool Successful
    {
      get
      {
        return _successful;
      }
    }

    public bool IsRunning
    {
      get
      {
        return _isRunning;
      }
    }

    public ActionInfo( [NotNull] Action action )
    {
      if (action == null ) throw new ArgumentNullException( nameof( action ) );

      _action = action;
    }

    internal void DoWork()
    {
      _isRunning = true;
      // 事實上，如果Action作完畢，下面的Code無論如何都會被執行的。只是為了知道Action作不作的完而已
      bool tempSuccessful = false;
      try
      {
        _action();

        tempSuccessful = true;
      }
      finally
      {
        // Runs even when the action throws: the item is then completed but not successful, and the
        // exception still propagates to whoever called DoWork.
        _successful =  tempSuccessful;
        _isRunning = false;
        _isCompleted = true;
      }
    }
  }
}
