/*
 * Client end of a named pipe opened for asynchronous two-way traffic. Connect blocks until the
 * server accepts, then hands this pipe to the reader callback supplied at construction.
 */
using System;
using System.IO.Pipes;

namespace Utilities.Network.NamedPipes
{
    public class ClientPipe : BasicPipe
    {
        protected NamedPipeClientStream clientPipeStream;

        public ClientPipe(string serverName, string pipeName, Action<BasicPipe> asyncReaderStart)
        {
            this.asyncReaderStart = asyncReaderStart;
            clientPipeStream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            pipeStream = clientPipeStream;
        }

        public void Connect()
        {
            clientPipeStream.Connect();
            asyncReaderStart(this);
        }
    }
}
