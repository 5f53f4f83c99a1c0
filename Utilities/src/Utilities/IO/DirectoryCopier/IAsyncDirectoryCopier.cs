/*
 * Contract for copying a directory in the background, reporting copied bytes, completion and
 * cancellation through events.
 */
using System;

namespace Utilities.IO.DirectoryCopier
{
  public interface IAsyncDirectoryCopier
  {
    void CopyDirectory( string source, string target, bool overWrite, bool integrate = false );
    void Cancel();
    event Action<long> CopiedBytesChanged;
    event Action Completed;
    event Action Canceled;
  }
}
