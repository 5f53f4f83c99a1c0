using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PeripherieBus.Contract;

namespace LiveVideoProviderManager
{
    /// <summary>
    /// Sends the live picture to remote (WLAN) clients in the form the UDP camera uses, so a client
    /// shows it through LiveVideoProvider's UdpLiveVideoSource: each frame as a JPEG with the camera's
    /// COM header (version 3: output size and frame rate), cut into datagrams of an 8-byte header
    /// (frame number, packet number, last packet number; little endian) and at most 1464 JPEG bytes.
    ///
    /// A client asks for the picture by sending "LIVEVIDEO" and the UDP port it receives on (ushort,
    /// little endian) to ControlPort, and repeats that at least every ClientTimeout. Only a client
    /// whose address is AllowedIpAddress gets frames; for any other the manager is asked to show the
    /// access question (ZalvoDorClientZugriffFrageIpAddress), and ZalvoDorClientZugriffGewähren
    /// grants it.
    /// </summary>
    public class LiveVideoSender : IDisposable
    {
        public const string REQUEST = "LIVEVIDEO";
        private const int HEADER_SIZE = 8;
        private const int PAYLOAD_SIZE = 1472 - HEADER_SIZE;

        /// <summary>Local port the clients send their requests to.</summary>
        public static int ControlPort { get; set; } = 50001;

        public static TimeSpan ClientTimeout { get; set; } = TimeSpan.FromSeconds(5);

        private readonly LiveVideoProviderManager _manager;
        private readonly UdpClient _udpClient;
        private readonly List<LiveVideoReceiver> _receivers = new List<LiveVideoReceiver>();
        private readonly object _lock = new object();
        private readonly ImageCodecInfo _jpegEncoder = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
        private uint _frameNr;
        private bool _disposed;

        public IPeripherie Peripherie { get; set; }

        public IPAddress AllowedIpAddress { get; set; }

        public LiveVideoSender(LiveVideoProviderManager manager)
        {
            _manager = manager;
            _udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, ControlPort));
            Task.Factory.StartNew(ReceiveRequests, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Clients that asked within ClientTimeout and may see the picture.
        /// </summary>
        public bool HasClients
        {
            get { return GetAllowedReceivers().Length > 0; }
        }

        private LiveVideoReceiver[] GetAllowedReceivers()
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                _receivers.RemoveAll(r => now - r.LastReceive > ClientTimeout);
                return _receivers.Where(r => AllowedIpAddress != null && r.IpEndPoint.Address.Equals(AllowedIpAddress)).ToArray();
            }
        }

        private void ReceiveRequests()
        {
            while (!_disposed)
            {
                try
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var bytes = _udpClient.Receive(ref remote);
                    if (bytes.Length != REQUEST.Length + 2 || Encoding.ASCII.GetString(bytes, 0, REQUEST.Length) != REQUEST)
                    {
                        continue;
                    }

                    var receiver = new LiveVideoReceiver(new IPEndPoint(remote.Address, BitConverter.ToUInt16(bytes, REQUEST.Length)), DateTime.UtcNow);
                    lock (_lock)
                    {
                        _receivers.RemoveAll(r => r.IpEndPoint.Equals(receiver.IpEndPoint));
                        _receivers.Add(receiver);
                    }

                    if (!remote.Address.Equals(AllowedIpAddress) && _manager != null)
                    {
                        AskForAccess(remote.Address);
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the access question for the address in the manager.
        /// </summary>
        private void AskForAccess(IPAddress address)
        {
            _manager.ZalvoDorClientZugriffFrageIpAddress = address;
            _manager.ShowZalvoDorClientZugriffFrage = true;
        }

        private int GetFramesPerSecond()
        {
            return _manager.FramesPerSecond;
        }

        /// <summary>
        /// Sends one BGRA frame (width * 4 bytes per line) to every allowed client.
        /// </summary>
        public void SetData(IntPtr bgra, uint size, int width, int height)
        {
            var receivers = GetAllowedReceivers();
            if (receivers.Length == 0 || bgra == IntPtr.Zero || size < width * height * 4)
            {
                return;
            }

            byte[] jpg;
            using (var bitmap = new Bitmap(width, height, width * 4, PixelFormat.Format32bppArgb, bgra))
            using (var ms = new MemoryStream())
            {
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);
                bitmap.Save(ms, _jpegEncoder, parameters);
                jpg = InsertHeader(ms.ToArray(), width, height, _manager != null ? GetFramesPerSecond() : 20);
            }

            var frameNr = ++_frameNr;
            int lastPacket = (jpg.Length - 1) / PAYLOAD_SIZE;
            var datagram = new byte[HEADER_SIZE + PAYLOAD_SIZE];
            for (int n = 0; n <= lastPacket; n++)
            {
                int length = Math.Min(PAYLOAD_SIZE, jpg.Length - n * PAYLOAD_SIZE);
                BitConverter.GetBytes(frameNr).CopyTo(datagram, 0);
                BitConverter.GetBytes((ushort)n).CopyTo(datagram, 4);
                BitConverter.GetBytes((ushort)lastPacket).CopyTo(datagram, 6);
                Array.Copy(jpg, n * PAYLOAD_SIZE, datagram, HEADER_SIZE, length);

                foreach (var receiver in receivers)
                {
                    _udpClient.Send(datagram, HEADER_SIZE + length, receiver.IpEndPoint);
                }
            }
        }

        /// <summary>
        /// Puts a COM segment (header version 3, no rotation, angles or laser flags) behind SOI.
        /// </summary>
        private static byte[] InsertHeader(byte[] jpg, int width, int height, int framesPerSecond)
        {
            var com = new byte[38];
            com[0] = 3;
            com[3] = (byte)(width >> 8);
            com[4] = (byte)width;
            com[5] = (byte)(height >> 8);
            com[6] = (byte)height;
            com[7] = (byte)framesPerSecond;

            var result = new byte[jpg.Length + 4 + com.Length];
            result[0] = jpg[0];
            result[1] = jpg[1];
            result[2] = 0xFF;
            result[3] = 0xFE;
            result[4] = (byte)((com.Length + 2) >> 8);
            result[5] = (byte)(com.Length + 2);
            Array.Copy(com, 0, result, 6, com.Length);
            Array.Copy(jpg, 2, result, 6 + com.Length, jpg.Length - 2);
            return result;
        }

        public void Dispose()
        {
            _disposed = true;
            _udpClient.Close();
        }
    }
}
