namespace Utilities.TaskManager.Task
{
  /// <summary>
  /// The current state of the task
  /// </summary>
  public enum TaskState
  {
    NOT_STARTED,
    RUNNING,
    DONE,
    ERROR,
    WAITING
  }
}
