/*
 * Disposable contract for watching drives between start and stop calls, raising batches of added
 * or removed DriveInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Utilities.IO.DriveWatcher
{
  public interface IDriveWatcher : IDisposable
  {
    void StartWatching();
    void StopWatching();
    event Action<IEnumerable<DriveInfo>> Added;
    event Action<IEnumerable<DriveInfo>> Removed;
  }
}
