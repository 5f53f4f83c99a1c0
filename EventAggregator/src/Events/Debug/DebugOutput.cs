/*
 * Event whose text is sent as a UTF-8 UDP datagram to port 9191 on the local machine. The static
 * constructor creates one nested sender that subscribes itself to the aggregator singleton, so
 * every published DebugOutput reaches its handler and is sent. The sender's socket is created
 * lazily on first use. A nested receiver binds the same port and runs an asynchronous receive loop
 * that decodes each datagram. A nested converter writes Vector3D values as JSON objects.
 */
using Newtonsoft.Json;
using System;
using System.Net.Sockets;
using System.Text;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace EventAggregator.Events.Debug
{
    public class DebugOutput
    {
        /// <summary>
        /// The only sender instance, kept for the life of the application domain.
        /// </summary>
        private static DebugOutputSender _sender;

        /// <summary>
        /// Runs once, before the first DebugOutput is created or any static member is used, so the
        /// sender is subscribed before any instance can be published.
        /// </summary>
        static DebugOutput()
        {
            _sender = new DebugOutputSender();
        }

        public string String { get; set; }

        public DebugOutput()
        {

        }

        public DebugOutput(string s)
        {
            String = s;
        }

        public DebugOutput(object o)
        {
            // Uses default Json.NET settings; an anonymous object new { A = 1 } becomes {"A":1},
            // and a null object becomes the text "null".
            String = JsonConvert.SerializeObject(o);
        }


        private class DebugOutputSender : ISubscriber<DebugOutput>,  IDisposable
        {
            /// <summary>
            /// UdpClient(host, port) fixes the default remote endpoint, so Send needs no address;
            /// Lazy delays opening the socket until Value is first read.
            /// </summary>
            private readonly Lazy<UdpClient> _udpClient = new Lazy<UdpClient>(() => new UdpClient("127.0.0.1", 9191));

            public DebugOutputSender()
            {
                // From here on, the aggregator holds a reference to this sender.
                EventAggregator.Instance.Subscribe(this);
            }

            public void Dispose()
            {
                EventAggregator.Instance.Unsubscribe(this);
                _udpClient?.Value?.Dispose();
            }

            /// <summary>
            /// Each call sends exactly one datagram; an empty string gives a zero-length datagram,
            /// and a null string makes GetBytes throw.
            /// </summary>
            private void Send(string s)
            {
                var buffer = Encoding.UTF8.GetBytes(s);
                _udpClient?.Value?.Send(buffer, buffer.Length);
            }

            public void OnEventHandler(DebugOutput e)
            {
                Send(e.String);
            }

        }

        /// <summary>
        /// Binds local port 9191 and keeps one asynchronous receive pending at a time.
        /// </summary>
        private class DebugOutputReceiver : IDisposable
        {
            private DateTime _lastUtcReceived;
            private readonly UdpClient _udpClient = new UdpClient(9191);

            private System.Net.IPEndPoint _ipEndPoint;
            private bool _isDisposing;

            public DebugOutputReceiver()
            {
                _udpClient.BeginReceive(ReceiveCallback, null);
            }

            /// <summary>
            /// The next receive is started before processing, so datagrams that arrive during
            /// processing are still picked up. A SocketException leaves receivedBytes null, and
            /// ProcessReceived then ignores it.
            /// </summary>
            private void ReceiveCallback(IAsyncResult ar)
            {
                if (_isDisposing)
                {
                    return;
                }

                if (_udpClient == null)
                {
                    return;
                }

                // Set on every callback, including ones whose receive then fails.
                _lastUtcReceived = DateTime.UtcNow;

                byte[] receivedBytes = null;
                try
                {
                    if (!_isDisposing)
                    {
                        receivedBytes = _udpClient.EndReceive(ar, ref _ipEndPoint);
                    }
                }
                catch (SocketException)
                {
                }
                finally
                {
                    if (!_isDisposing)
                    {
                        _udpClient.BeginReceive(ReceiveCallback, null);
                    }

                    if (!_isDisposing)
                    {
                        ProcessReceived(receivedBytes);
                    }
                }
            }

            private void ProcessReceived(byte[] b)
            {
                if (b == null) return;
                if (b.Length == 0) return;

                var s = Encoding.UTF8.GetString(b);
            }

            public void Dispose()
            {
                // The flag is set before the socket is disposed, so the callback that disposal
                // triggers returns without calling EndReceive or BeginReceive on the closed
                // socket.
                _isDisposing = true;
                _udpClient.Dispose();
            }
        }

        /// <summary>
        /// Write-only converter: because CanRead is false, Json.NET never calls ReadJson.
        /// Vector3D(1, 2, 3) is written as {"X":1.0,"Y":2.0,"Z":3.0}.
        /// </summary>
        private class Vector3DConverter : JsonConverter
        {
            public override bool CanRead => false;

            public override bool CanWrite => true;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Vector3D);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // A value that is not a Vector3D produces no output.
                if (value is Vector3D v)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("X");
                    writer.WriteValue(v.X);

                    writer.WritePropertyName("Y");
                    writer.WriteValue(v.Y);

                    writer.WritePropertyName("Z");
                    writer.WriteValue(v.Z);

                    writer.WriteEndObject();
                }
            }
        }
    }
}
