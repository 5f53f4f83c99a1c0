/*
 * A unit of background work run by TaskProgressManager. A task that is not yet started is
 * NOT_STARTED while it has no owner and WAITING once a manager owns it; Start runs the work on a
 * thread-pool thread (RUNNING), then the optional follow-up action, and the task ends DONE, or
 * ERROR with ErrorOccured raised when the work or follow-up throws. UpdateTaskState refreshes
 * TaskState from the running work. The work reports its progress through ReportProgress.
 */
using System;
using Utilities.TaskManager.TaskAction;

namespace Utilities.TaskManager.Task
{
  public class Task : IProgressPercentReporter
  {
    private readonly Action<Task> _work;
    private readonly ITaskAction _afterWork;
    private System.Threading.Tasks.Task _runningTask;
    private TaskState _taskState = TaskState.NOT_STARTED;

    public Task(string name, Action<Task> work, ITaskAction afterWork = null)
    {
      Name = name;
      _work = work;
      _afterWork = afterWork;
    }

    public string Name { get; private set; }

    public ITaskOwner Owner { get; set; }

    public TaskState TaskState { get { return _taskState; } }

    public Exception Exception { get; private set; }

    public double ProgressPercent { get; private set; }

    public event Action<double> ProgressPercentChanged;
    public event Action<Task, Exception> ErrorOccured;

    public void Start()
    {
      if (_runningTask != null) throw new InvalidOperationException("Task already started");

      _runningTask = System.Threading.Tasks.Task.Run(() =>
      {
        _work(this);
        _afterWork?.DoWorkSync();
      });
      _runningTask.ContinueWith(t =>
      {
        if (t.IsFaulted)
        {
          Exception = t.Exception.InnerException ?? t.Exception;
          ErrorOccured?.Invoke(this, Exception);
        }
      });
    }

    public void UpdateTaskState()
    {
      if (_runningTask == null)
        _taskState = Owner == null ? TaskState.NOT_STARTED : TaskState.WAITING;
      else if (!_runningTask.IsCompleted)
        _taskState = TaskState.RUNNING;
      else if (_runningTask.IsFaulted || _runningTask.IsCanceled)
        _taskState = TaskState.ERROR;
      else
        _taskState = TaskState.DONE;
    }

    public void ReportProgress(double percent)
    {
      ProgressPercent = percent;
      ProgressPercentChanged?.Invoke(percent);
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
