/*
 * Predicate contract deciding whether a given DriveInfo passes the filter.
 */
using System.IO;
using System.Windows.Threading;

namespace Utilities.IO.DriveWatcher.DriveFilter
{
  public interface IDriveFilter
  {
    bool Filter(DriveInfo driveInfo);
  }
}
