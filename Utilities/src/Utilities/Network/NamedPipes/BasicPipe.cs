/*
 * Shared part of the named-pipe ends (ClientPipe, ServerPipe). The derived end opens pipeStream
 * and calls asyncReaderStart once connected; the callback starts one of the readers here.
 * StartByteReaderAsync raises DataReceived with each block read, StartStringReaderAsync with each
 * block decoded as UTF-8 text; a read of 0 bytes or an error raises PipeClosed and ends reading.
 */
using System;
using System.IO.Pipes;
using System.Text;

namespace Utilities.Network.NamedPipes
{
    public abstract class BasicPipe
    {
        private const int BUFFER_SIZE = 4096;

        public event EventHandler<PipeEventArgs> DataReceived;
        public event EventHandler<EventArgs> PipeClosed;

        protected PipeStream pipeStream;
        protected Action<BasicPipe> asyncReaderStart;

        /// <summary>
        /// Becomes false after Close, because Close sets pipeStream to null.
        /// </summary>
        public bool IsConnected { get { return pipeStream != null && pipeStream.IsConnected; } }

        public void StartByteReaderAsync()
        {
            // Handlers run on the thread that completes the read, not on the caller's thread.
            StartByteReaderAsync(b => DataReceived?.Invoke(this, new PipeEventArgs(b, b.Length)));
        }

        public void StartStringReaderAsync()
        {
            StartByteReaderAsync(b =>
            {
                // Each block is decoded on its own, so text longer than 4096 bytes arrives in
                // several events, and trailing NUL characters are cut off.
                var str = Encoding.UTF8.GetString(b).TrimEnd('\0');
                DataReceived?.Invoke(this, new PipeEventArgs(str, b, b.Length));
            });
        }

        /// <summary>
        /// The callback starts the next read itself, so only one read is outstanding at a time, and
        /// each read gets a fresh buffer. The chain ends only on a 0-byte read or an error.
        /// </summary>
        protected void StartByteReaderAsync(Action<byte[]> packetReceived)
        {
            var buffer = new byte[BUFFER_SIZE];
            try
            {
                pipeStream.BeginRead(buffer, 0, buffer.Length, ar =>
                {
                    int len;
                    try
                    {
                        len = pipeStream.EndRead(ar);
                    }
                    catch (Exception)
                    {
                        // An EndRead error is handled like end of stream: PipeClosed is raised and
                        // no further read starts.
                        len = 0;
                    }

                    if (len == 0)
                    {
                        PipeClosed?.Invoke(this, EventArgs.Empty);
                        return;
                    }

                    // Trims the block to the bytes actually read; a 10-byte message gives a
                    // 10-byte array, not 4096 bytes.
                    var data = new byte[len];
                    Buffer.BlockCopy(buffer, 0, data, 0, len);
                    packetReceived(data);
                    // The next read starts only after the handler returns, so a slow handler
                    // delays reading.
                    StartByteReaderAsync(packetReceived);
                }, null);
            }
            catch (Exception)
            {
                // Also reached when BeginRead cannot start, for example after Close has set
                // pipeStream to null.
                PipeClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void WriteString(string str)
        {
            WriteBytes(Encoding.UTF8.GetBytes(str));
        }

        public void WriteBytes(byte[] bytes)
        {
            pipeStream.Write(bytes, 0, bytes.Length);
            pipeStream.Flush();
        }

        public void Flush()
        {
            pipeStream.Flush();
        }

        public void Close()
        {
            // Blocks until the other end has read everything written. Close can run only once,
            // because a second call finds pipeStream null.
            pipeStream.WaitForPipeDrain();
            pipeStream.Close();
            pipeStream.Dispose();
            pipeStream = null;
        }
    }
}
