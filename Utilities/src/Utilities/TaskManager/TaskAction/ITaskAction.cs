namespace Utilities.TaskManager.TaskAction
{
  /// <summary>
  ///   Additional step when you want to perform another action after the work is complete.
  /// </summary>
  public interface ITaskAction
  {
    void DoWorkSync();
  }
}
