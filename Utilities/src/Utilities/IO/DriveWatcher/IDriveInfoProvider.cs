/*
 * Supplies a list of DriveInfo, with a readiness-check flag defaulting to false.
 */
using System.Collections.Generic;
using System.IO;

namespace Utilities.IO.DriveWatcher
{
  public interface IDriveInfoProvider
  {
    IList<DriveInfo> GetDrives(bool checkIsDriveReady = false );
  }
}
