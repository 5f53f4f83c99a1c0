using System;

namespace Utilities.TaskManager.Task
{
  /// <summary>
  /// Let background process report its progress
  /// </summary>
  public interface IProgressPercentReporter
  {
    event Action<double> ProgressPercentChanged;
  }
}
