using Utilities.Annotations;

namespace Utilities.TaskManager.Task
{
  /// <summary>
  /// The owner of the task for example a module or a file
  /// </summary>
  public interface ITaskOwner
  {
    [NotNull]
    string Name { get; }
  }
}
