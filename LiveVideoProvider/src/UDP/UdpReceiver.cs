/*
 * Listens for UDP datagrams on one IPv4 port of all local addresses and forwards each to the
 * Received event. The datagram comes with the number of bytes received. A long-running task opens
 * and binds the socket and awaits one datagram. It then synchronously reads any others already
 * waiting. Every callback gets the same reused array. Stop clears the flag, closes the socket
 * through _cancel to end a pending receive, and waits for the task.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LiveVideoProvider.UDP
{
    public class UdpReceiver : IDisposable
    {
        public event Action<byte[], int> Received;

        private readonly int _port;
        private readonly int _receiveBufferSize;

        private bool _isDisposing;

        private bool _keepWorking;
        private Task _task;
        private Action _cancel;

        public UdpReceiver(int port, int receiveBufferSize) {
            _port = port;
            _receiveBufferSize = receiveBufferSize;
        }

        public void Start()
        {
            if (!_keepWorking)
            {
                _keepWorking = true;
                // StartNew with an async method returns a task of a task. Unwrap yields one task
                // that completes when DoWork ends, which is what Stop waits on.
                _task = Task.Factory.StartNew(DoWork, TaskCreationOptions.LongRunning).Unwrap();
            }
        }

        public void Stop()
        {
            if (_keepWorking)
            {
                _keepWorking = false;
                // Closing the socket completes a pending BeginReceiveFrom. Because _keepWorking is
                // already false, the end delegate returns 0 instead of calling EndReceiveFrom.
                _cancel?.Invoke();
                // Stop goes on as before when the loop ended with an error, e.g. the port was taken.
                try { _task?.Wait(); } catch (AggregateException) { }
                _task = null;
            }
        }

        /// <summary>
        /// A length of -1 means the whole array was filled.
        /// </summary>
        private void HandleReceived(byte[] bytes, int length = -1)
        {
            if (length == -1)
            {
                length = bytes.Length;
            }

            Received?.Invoke(bytes, length);
        }

        private async Task DoWork()
        {
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
                ProtocolType.Udp))
                {
                    // Set only once the socket exists. Stop closes this socket through it.
                    _cancel = () => { socket.Close(); };

                    var endpoint = new IPEndPoint(IPAddress.Any, _port);
                    socket.Bind(endpoint);
                    socket.DontFragment = true;

                    // set ReceiveBufferSize to 2MB, because windows allocates new buffers for each frame
                    // if there is no space available in the buffer
                    socket.ReceiveBufferSize = 2 * 1024 * 1024;

                    // One array for every datagram. Received handlers must consume or copy the
                    // bytes before returning, because the next datagram overwrites them.
                    var buf = new Byte[_receiveBufferSize];
                    EndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

                    while (_keepWorking)
                    {
                        var receivedBytes = await Task<int>.Factory.FromAsync((callback, state) => socket.BeginReceiveFrom(buf, 0, buf.Length, SocketFlags.None, ref remoteEndPoint, callback, state), ar => _keepWorking ? socket.EndReceiveFrom(ar, ref remoteEndPoint) : 0, null);

                        if (_keepWorking && receivedBytes > 0)
                        {
                            HandleReceived(buf, receivedBytes);

                            // Datagrams that are already buffered are read without another async
                            // round trip.
                            while (_keepWorking && socket.Available > 0)
                            {
                                var moreReceivedBytes = socket.ReceiveFrom(buf, buf.Length, SocketFlags.None, ref remoteEndPoint);

                                if (_keepWorking)
                                {
                                    HandleReceived(buf, moreReceivedBytes);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Cleared when the loop ends, even on error, so a later Stop finds no close action
                // from a finished run.
                _cancel = null;
            }
        }

        public void Dispose()
        {
            if (_isDisposing)
            {
                return;
            }

            _isDisposing = true;
            Stop();
        }
    }
}
