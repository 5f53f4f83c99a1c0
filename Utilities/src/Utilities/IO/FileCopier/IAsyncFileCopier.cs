/*
 * Contract for copying one file asynchronously, exposing total and transferred byte counts along
 * with progress, completion and cancellation events.
 */
using System;

namespace Utilities.IO.FileCopier
{
  public interface IAsyncFileCopier
  {
    event Action<long> CopiedBytesChanged;
    event Action Completed;
    event Action Canceled;
    long TotalBytes { get; }
    long TransferedBytes { get; }
    void CopyFile( string source, string target, bool overWrite, bool noBuffering );
    void Cancel();
  }
}
