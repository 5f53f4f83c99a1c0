/*
 * Copies a file in 1 MB chunks with two alternating buffers, so reading the next chunk overlaps
 * the asynchronous write of the previous one, and reports progress through a callback.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Utilities.Extensions
{
    public static class FileInfoExtensions
    {
        public static void CopyTo(this FileInfo file, FileInfo destination, Action<long> progressCallback)
        {
            var buffer = new byte[1024 * 1024]; // 1MB buffer
            var asyncBuffer = new byte[1024 * 1024]; // 1MB buffer
            bool swap = false;
            int bytesRead = 0;
            long fileLength = file.Length;
            Task currentTask = null;

            using (var source = file.OpenRead())
            using (var dest = destination.OpenWrite())
            {
                // OpenWrite does not truncate, so setting the length up front also trims a longer
                // existing destination file.
                dest.SetLength(source.Length);
                for (long sum = 0; sum < fileLength;)
                {
                    // Called with the bytes done so far before each chunk: 0 first, then 1048576,
                    // and so on. No call follows the last chunk.
                    progressCallback(sum);
                    // Read file data into buffer
                    bytesRead = source.Read(swap ? buffer : asyncBuffer, 0, 1024 * 1024);
                    // Make sure previous asynchronous writing is finished
                    currentTask?.Wait();
                    // Write data asynchronously
                    currentTask = dest.WriteAsync(swap ? buffer : asyncBuffer, 0, bytesRead);
                    // Swap the buffers
                    swap = !swap;
                    sum += bytesRead;
                }
                currentTask?.Wait();
            }
        }
    }
}
