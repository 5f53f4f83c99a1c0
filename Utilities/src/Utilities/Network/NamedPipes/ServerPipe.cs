/*
 * Server end of a named pipe in message mode that starts waiting for a client as soon as it is
 * built. When a client connects, the callback runs on a thread-pool thread, raises Connected and
 * then hands this pipe to the reader callback.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Utilities.Network.NamedPipes
{
    public class ServerPipe : BasicPipe
    {
        protected NamedPipeServerStream serverPipeStream;
        protected string PipeName { get; set; }
        public event EventHandler<EventArgs> Connected;

        /// <summary>
        /// The default of -1 allows as many server instances as the system permits.
        /// </summary>
        public ServerPipe(string pipeName, Action<BasicPipe> asyncReaderStart, int serverInstances = -1)
        {
            this.asyncReaderStart = asyncReaderStart;
            PipeName = pipeName;
            serverPipeStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, serverInstances, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
            pipeStream = serverPipeStream;
            serverPipeStream.BeginWaitForConnection(PipeConnected, null);
        }

        protected void PipeConnected(IAsyncResult ar)
        {
            try
            {
                serverPipeStream.EndWaitForConnection(ar);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is IOException || ex is OperationCanceledException)
            {
                // The pipe was closed before a client connected.
                return;
            }
            Connected?.Invoke(this, new EventArgs());
            asyncReaderStart(this);
        }
    }
}
