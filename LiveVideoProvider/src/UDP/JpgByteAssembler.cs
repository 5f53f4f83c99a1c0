using System;
using System.Diagnostics;

namespace LiveVideoProvider.UDP
{
    /// <summary>
    /// Puts the JPEG frames of the camera back together from its UDP datagrams (at most 1472 bytes,
    /// the receive size of UdpReceiver). Each datagram starts with an 8-byte header, little endian:
    ///   bytes 0..3  frame number (uint)
    ///   bytes 4..5  packet number within the frame (ushort, from 0)
    ///   bytes 6..7  number of the frame's last packet (ushort)
    /// followed by the JPEG bytes; every packet but the last carries PAYLOAD_SIZE bytes, so packet n
    /// lands at n * PAYLOAD_SIZE. Frames are collected in a small ring of ReceiveBuffers (one per frame
    /// in flight); a frame is handed on through JpgAssembled once all its packets are there and it
    /// ends with the JPEG end marker (FF D9). A frame older than the last published one is dropped,
    /// and so is an incomplete frame whose buffer is needed for a newer one.
    /// </summary>
    public class JpgByteAssembler
    {
        public const int HEADER_SIZE = 8;
        public const int MAX_PACKET_SIZE = 1472;
        public const int PAYLOAD_SIZE = MAX_PACKET_SIZE - HEADER_SIZE;

        /// <summary>buffer, number of JPEG bytes in it, frame number</summary>
        public event Action<byte[], int, uint> JpgAssembled;

        public bool LogFrameDrops { get; set; }

        private readonly UdpLiveVideoSource.ReceiveBuffer[] _buffers;
        private readonly int _maxJpgSize;
        private bool _anyPublished;
        private uint _lastPublishedFrameNr;

        public JpgByteAssembler(int numberOfBuffers, int maxJpgSize)
        {
            _maxJpgSize = maxJpgSize;
            _buffers = new UdpLiveVideoSource.ReceiveBuffer[numberOfBuffers];
            for (int i = 0; i < numberOfBuffers; i++)
            {
                _buffers[i] = new UdpLiveVideoSource.ReceiveBuffer
                {
                    Buffer = new byte[maxJpgSize],
                    PaketEmpfangen = new bool[maxJpgSize / PAYLOAD_SIZE + 1],
                    Published = true
                };
            }
        }

        public void HandleChunk(byte[] bytes, int length)
        {
            if (bytes == null || length <= HEADER_SIZE)
            {
                return;
            }

            uint frameNr = BitConverter.ToUInt32(bytes, 0);
            int paketNr = BitConverter.ToUInt16(bytes, 4);
            int maxPaketNr = BitConverter.ToUInt16(bytes, 6);
            int payloadLength = length - HEADER_SIZE;

            if (paketNr > maxPaketNr || payloadLength > PAYLOAD_SIZE || maxPaketNr * PAYLOAD_SIZE >= _maxJpgSize || paketNr * PAYLOAD_SIZE + payloadLength > _maxJpgSize)
            {
                return;
            }

            if (_anyPublished && (int)(frameNr - _lastPublishedFrameNr) <= 0)
            {
                // late packet of a frame that is already out, or of an older one
                return;
            }

            var rb = GetBuffer(frameNr, maxPaketNr);

            if (rb.PaketEmpfangen[paketNr])
            {
                return;
            }

            Array.Copy(bytes, HEADER_SIZE, rb.Buffer, paketNr * PAYLOAD_SIZE, payloadLength);
            rb.PaketEmpfangen[paketNr] = true;
            rb.PaketeEmpfangen++;

            if (paketNr == maxPaketNr)
            {
                rb.GesamtJpgBytes = paketNr * PAYLOAD_SIZE + payloadLength;
                rb.ValidEnd = rb.GesamtJpgBytes >= 2 && rb.Buffer[rb.GesamtJpgBytes - 2] == 0xFF && rb.Buffer[rb.GesamtJpgBytes - 1] == 0xD9;
            }

            rb.AllePaketeEmpfangen = rb.PaketeEmpfangen == rb.MaxPaketNr + 1;

            if (rb.AllePaketeEmpfangen && !rb.Published)
            {
                rb.Published = true;

                if (rb.ValidEnd)
                {
                    _anyPublished = true;
                    _lastPublishedFrameNr = frameNr;
                    JpgAssembled?.Invoke(rb.Buffer, rb.GesamtJpgBytes, frameNr);
                }
                else if (LogFrameDrops)
                {
                    Debug.WriteLine($"JpgByteAssembler: frame {frameNr} has no JPEG end marker, dropped");
                }
            }
        }

        /// <summary>
        /// The buffer collecting frameNr; a new frame takes a free buffer or else the one with the
        /// oldest frame, whose packets are then lost.
        /// </summary>
        private UdpLiveVideoSource.ReceiveBuffer GetBuffer(uint frameNr, int maxPaketNr)
        {
            UdpLiveVideoSource.ReceiveBuffer oldest = null;
            foreach (var b in _buffers)
            {
                if (!b.Published && b.CurFrameNr == frameNr)
                {
                    return b;
                }

                if (oldest == null || (oldest.Published == b.Published && (int)(b.CurFrameNr - oldest.CurFrameNr) < 0) || (!oldest.Published && b.Published))
                {
                    oldest = b;
                }
            }

            if (!oldest.Published && LogFrameDrops)
            {
                Debug.WriteLine($"JpgByteAssembler: frame {oldest.CurFrameNr} incomplete ({oldest.PaketeEmpfangen}/{oldest.MaxPaketNr + 1} packets), dropped");
            }

            oldest.CurFrameNr = frameNr;
            oldest.MaxPaketNr = maxPaketNr;
            oldest.PaketeEmpfangen = 0;
            oldest.GesamtJpgBytes = 0;
            oldest.AllePaketeEmpfangen = false;
            oldest.ValidEnd = false;
            oldest.Published = false;
            Array.Clear(oldest.PaketEmpfangen, 0, oldest.PaketEmpfangen.Length);
            return oldest;
        }
    }
}
