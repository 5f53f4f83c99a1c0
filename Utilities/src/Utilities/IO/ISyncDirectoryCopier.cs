/*
 * Contract for a directory copier that reports total and copied bytes, completion and cancellation
 * through events, takes file names to ignore, and exposes the last failed copy job paired with its
 * exception.
 */
using System;
using System.IO;
using Utilities.IO.DirectoryCopier;

namespace Utilities.IO
{
  public interface ISyncDirectoryCopier
  {
    event Action<long> TotalBytesToCopyChanged;
    event Action<long> BytesCopiedChanged;
    event Action Completed;
    event Action Canceled;
    void Reset();
    FileInfo[] Start();
    void CopyDirectory( string source, string target, bool overWrite );
    void Cancel();
    string[] FileNamesToIgnore { get; set; }
    Tuple<Exception, CopyJob> LastCopyJobException { get; }
  }
}
