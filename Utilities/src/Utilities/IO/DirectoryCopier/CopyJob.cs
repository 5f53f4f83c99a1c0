/*
 * One file to copy for a directory copier: the source file, the full target path and whether an
 * existing target may be overwritten.
 */
using System.IO;

namespace Utilities.IO.DirectoryCopier
{
  public class CopyJob
  {
    public CopyJob(FileInfo source, string target, bool overWrite)
    {
      Source = source;
      Target = target;
      OverWrite = overWrite;
    }

    public FileInfo Source { get; private set; }
    public string Target { get; private set; }
    public bool OverWrite { get; private set; }

    public override string ToString()
    {
      return Source.FullName + " -> " + Target;
    }
  }
}
