/*
 * Copies directory trees on the calling thread with progress. CopyDirectory only queues: it
 * walks the source tree and records one CopyJob per file (names in FileNamesToIgnore are left
 * out) and the folders to create. Start raises TotalBytesToCopyChanged with the sum of all queued
 * file sizes, copies the files in blocks, raising BytesCopiedChanged with the bytes copied so far,
 * and ends with Completed, or with Canceled when Cancel was called meanwhile. A file that cannot be
 * copied (also an existing target without overWrite) is skipped, remembered in
 * LastCopyJobException and returned by Start together with the files a cancel left uncopied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities.IO.DirectoryCopier;

namespace Utilities.IO
{
  public class DirectoryCopierSync : ISyncDirectoryCopier
  {
    private const int BUFFER_SIZE = 1024 * 1024;

    private readonly List<CopyJob> _jobs = new List<CopyJob>();
    private readonly List<string> _directories = new List<string>();
    private volatile bool _cancel;
    private Tuple<Exception, CopyJob> _lastCopyJobException;

    public event Action<long> TotalBytesToCopyChanged;
    public event Action<long> BytesCopiedChanged;
    public event Action Completed;
    public event Action Canceled;

    public string[] FileNamesToIgnore { get; set; } = new string[0];

    public Tuple<Exception, CopyJob> LastCopyJobException { get { return _lastCopyJobException; } }

    public void Reset()
    {
      _jobs.Clear();
      _directories.Clear();
      _cancel = false;
      _lastCopyJobException = null;
    }

    public void CopyDirectory(string source, string target, bool overWrite)
    {
      var sourceDir = new DirectoryInfo(source);
      if (!sourceDir.Exists)
        throw new DirectoryNotFoundException(source);

      _directories.Add(target);
      foreach (var file in sourceDir.GetFiles())
      {
        if (IsIgnored(file.Name))
          continue;
        _jobs.Add(new CopyJob(file, Path.Combine(target, file.Name), overWrite));
      }

      foreach (var dir in sourceDir.GetDirectories())
      {
        CopyDirectory(dir.FullName, Path.Combine(target, dir.Name), overWrite);
      }
    }

    public FileInfo[] Start()
    {
      var notCopied = new List<FileInfo>();
      long total = _jobs.Sum(j => j.Source.Length);
      long copied = 0;

      TotalBytesToCopyChanged?.Invoke(total);

      foreach (var dir in _directories)
      {
        Directory.CreateDirectory(dir);
      }

      foreach (var job in _jobs)
      {
        if (_cancel)
        {
          notCopied.Add(job.Source);
          continue;
        }

        var copiedBefore = copied;
        try
        {
          CopyFile(job, ref copied);
        }
        catch (Exception ex)
        {
          // A half-written target is left as it is; progress continues from the bytes before it.
          copied = copiedBefore + job.Source.Length;
          _lastCopyJobException = new Tuple<Exception, CopyJob>(ex, job);
          notCopied.Add(job.Source);
          BytesCopiedChanged?.Invoke(copied);
        }
      }

      _jobs.Clear();
      _directories.Clear();

      if (_cancel)
        Canceled?.Invoke();
      else
        Completed?.Invoke();

      return notCopied.ToArray();
    }

    public void Cancel()
    {
      _cancel = true;
    }

    private void CopyFile(CopyJob job, ref long copied)
    {
      if (!job.OverWrite && File.Exists(job.Target))
        throw new IOException("Target exists: " + job.Target);

      var buffer = new byte[BUFFER_SIZE];
      using (var input = new FileStream(job.Source.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (var output = new FileStream(job.Target, FileMode.Create, FileAccess.Write, FileShare.None))
      {
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
        {
          output.Write(buffer, 0, read);
          copied += read;
          BytesCopiedChanged?.Invoke(copied);
          if (_cancel)
            break;
        }
      }

      if (_cancel)
      {
        File.Delete(job.Target);
        throw new OperationCanceledException();
      }

      File.SetLastWriteTimeUtc(job.Target, job.Source.LastWriteTimeUtc);
    }

    private bool IsIgnored(string fileName)
    {
      return FileNamesToIgnore != null && FileNamesToIgnore.Any(n => string.Equals(n, fileName, StringComparison.OrdinalIgnoreCase));
    }
  }
}
