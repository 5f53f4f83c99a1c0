/*
 * Receives a live JPEG video stream over UDP and turns it into decoded NV12 images plus hardware
 * status events. UdpReceiver hands each datagram to JpgByteAssembler. When a whole JPEG is
 * assembled, its handler copies it into a 2 MiB unmanaged buffer from _bufferPoolAssembled and
 * queues it. DecodeJpgThread takes only the newest queued JPEG and parses its header. It decodes
 * the frame through DecoderNET into a buffer from _bufferPoolDecoded and queues the result.
 * PublishThread raises ImageReceived for the newest decoded image. Each stage returns every buffer
 * it dequeues to its pool, including skipped ones. Run starts the pipeline and Stop drains the
 * queues, wakes both threads and joins them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using EventAggregator;
using EventAggregator.Events.Hardware;
using LiveVideoProvider.UDP;
using System.Diagnostics;
using DecoderNET;
using MemoryTools;
using Utilities;

namespace LiveVideoProvider.UDP
{
    public class UdpLiveVideoSource : ILiveVideoSource, IDisposable
    {
        private readonly int _localDestinationPort;
        /// <summary>
        /// Every assembled-JPEG buffer is rented and returned at this size, 2 * 1024 * 1024 =
        /// 2,097,152 bytes, whatever the real JPEG length is.
        /// </summary>
        private const int MAX_JPG_SIZE = 2 * 1024 * 1024;

        /// <summary>
        /// Created fresh on each Run and disposed and set to null in Stop, so a source can be
        /// started again after stopping.
        /// </summary>
        private UdpReceiver _udpReceiver;

        /// <summary>
        /// When false, both threads still empty their queues and return the buffers. No frame is
        /// decoded, ImageReceived is not raised and no header event is published.
        /// </summary>
        public bool Publish { get; set; } = true;

        /// <summary>
        /// The setter forwards the value to the assembler, so it takes effect on frames assembled
        /// afterwards.
        /// </summary>
        public bool LogFrameDrops
        {
            get => _logFrameDrops;
            set
            {
                _logFrameDrops = value;
                if (_jpgByteAssembler != null)
                {
                    _jpgByteAssembler.LogFrameDrops = value;
                }
            }
        }

        /// <summary>
        /// Two separate pools. Assembled JPEG buffers always use MAX_JPG_SIZE, and decoded buffers
        /// use the size the decoder reports for each image.
        /// </summary>
        private readonly UnmanagedBufferPool _bufferPoolAssembled = new UnmanagedBufferPool(new DefaultMemoryAllocator());
        private readonly UnmanagedBufferPool _bufferPoolDecoded = new UnmanagedBufferPool(AlignedMemoryAllocator.ZeroCopyMemoryAllocator());

        private Thread _decodeJpgThread;
        private Thread _publishThread;

        /// <summary>
        /// WaitForNextItems hands over everything queued so far as one batch. Each consumer keeps
        /// only the last item and returns the buffers of the rest, so a slow stage drops frames
        /// instead of falling behind.
        /// </summary>
        private readonly SignalingConcurrentQueue<byte[]> _receivedPackets = new SignalingConcurrentQueue<byte[]>(SignalingConcurrentQueue<byte[]>.SignalingStrategy.MONITOR);
        private readonly SignalingConcurrentQueue<BufferWithFrameNr> _receivedJpgs = new SignalingConcurrentQueue<BufferWithFrameNr>(SignalingConcurrentQueue<BufferWithFrameNr>.SignalingStrategy.MONITOR);
        private readonly SignalingConcurrentQueue<ReceivedUdpImage> _decodedJpgs = new SignalingConcurrentQueue<ReceivedUdpImage>(SignalingConcurrentQueue<ReceivedUdpImage>.SignalingStrategy.MONITOR);

        /// <summary>
        /// These start at 0, so the first frame with a valid header always creates a decoder.
        /// </summary>
        private int _lastPixelWidth;
        private int _lastPixelHeight;

        public event Action<byte[]> JpgBytesReceived;
        public event Action<ReceivedImage> ImageReceived;

        /// <summary>
        /// Key is FocusPosition, Value is ImageSize of that focus
        /// </summary>
        private ConcurrentDictionary<int, long> _dictionaryImageSizeFocus = new ConcurrentDictionary<int, long>();

        private DecoderNET.Decoder _decoder;
        /// <summary>
        /// Set to false whenever a decoder is created. The next frame then goes to Init instead of
        /// ProcessBuffer.
        /// </summary>
        private bool _decoderInitialized;
        private JpgByteAssembler _jpgByteAssembler;
        private bool _isDisposing;
        /// <summary>
        /// Together with the next field, this is the last published fall-pipe and rotation state.
        /// The event is raised only when one of them differs. With the start values false and 0, a
        /// first frame carrying false and 0 raises nothing.
        /// </summary>
        private bool _lastIsFallRohr;
        private short _lastRotationInZehntelGrad;

        public UdpLiveVideoSource(int localDestinationPort, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            _localDestinationPort = localDestinationPort;
            Name = name;

            // The assembler lives for the whole object and is subscribed once here, so it survives
            // Run/Stop cycles.
            _jpgByteAssembler = new JpgByteAssembler(2, MAX_JPG_SIZE);
            _jpgByteAssembler.JpgAssembled += this._jpgByteAssembler_JpgAssembled;
        }

        /// <summary>
        /// Win32 block copy of count bytes from src to dest. The decoder callback uses it to move
        /// decoded pixels into a pooled buffer.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);


        public class ReceiveBuffer
        {
            public byte[] Buffer;
            public bool[] PaketEmpfangen;
            public int GesamtJpgBytes;
            public int PaketeEmpfangen;
            public int MaxPaketNr;

            public uint CurFrameNr;

            public bool AllePaketeEmpfangen;

            public bool ValidEnd;
            public bool Published;
        }


        /// <summary>
        /// Queue item between the assembler handler and DecodeJpgThread. Buffer points to a
        /// MAX_JPG_SIZE pool buffer, of which only the first BufferLength bytes hold the JPEG.
        /// </summary>
        public class BufferWithFrameNr
        {
            public IntPtr Buffer;
            public int BufferLength;
            public uint FrameNr;

            public BufferWithFrameNr(IntPtr buffer, int bufferLength, uint frameNr)
            {
                Buffer = buffer;
                BufferLength = bufferLength;
                FrameNr = frameNr;
            }
        }

        public class ByteArrayWithFrameNr
        {
            public byte[] B { get; }
            public uint FrameNr { get; }

            /// <summary>
            /// Rejects a null array so B can always be read without a null check.
            /// </summary>
            public ByteArrayWithFrameNr(byte[] b, uint frameNr)
            {
                if (b == null)
                {
                    throw new ArgumentNullException(nameof(b));
                }

                B = b;
                FrameNr = frameNr;
            }
        }

        public class BufferWithHeaderInfoAndFrameNr
        {
            public byte[] Buffer;
            public JpgHelper.HeaderInfo HeaderInfo;
            public uint FrameNr;

            /// <summary>
            /// Only the byte array is checked; HeaderInfo is stored as given.
            /// </summary>
            public BufferWithHeaderInfoAndFrameNr(byte[] buffer, JpgHelper.HeaderInfo headerInfo, uint frameNr)
            {
                if (buffer == null)
                {
                    throw new ArgumentNullException(nameof(buffer));
                }

                Buffer = buffer;
                HeaderInfo = headerInfo;
                FrameNr = frameNr;
            }
        }

        public class AlignedBufferWithHeaderInfoAndFrameNr
        {
            public IntPtr BufferPtr;
            public int BufferLength;
            public JpgHelper.HeaderInfo HeaderInfo;
            public uint FrameNr;

            public AlignedBufferWithHeaderInfoAndFrameNr(IntPtr bufferPtr, int bufferLength, JpgHelper.HeaderInfo headerInfo, uint frameNr)
            {
                BufferPtr = bufferPtr;
                BufferLength = bufferLength;
                HeaderInfo = headerInfo;
                FrameNr = frameNr;
            }
        }

        /// <summary>
        /// Returns each decoded buffer right after ImageReceived handlers return, so a handler must
        /// copy any pixels it keeps beyond the call.
        /// </summary>
        private void PublishThread()
        {
            while (_isRunning)
            {
                // Auf neue decodierte Frames warten
                ReceivedUdpImage[] decodeds = _decodedJpgs.WaitForNextItems();

                // Den neuesten behalten, alte wegwerfen
                if (_isRunning && Publish)
                {
                    if (decodeds != null && decodeds.Length > 0)
                    {
                        // Example: a batch of three images publishes index 2, and the loop below
                        // returns indexes 0 and 1.
                        ReceivedUdpImage latest = decodeds[decodeds.Length - 1];

                        if (latest != null)
                        {
                            // Event publizieren
                            ImageReceived?.Invoke(latest);

                            // Buffer aus dem Pool freigeben
                            _bufferPoolDecoded.ReturnBuffer(latest.BufferPtr, latest.BufferLength);
                        }
                    }
                }
                else if (decodeds is { Length: > 0 } && decodeds[decodeds.Length - 1] != null)
                {
                    // When publishing is off or the source is stopping, the newest buffer is still
                    // returned, because no other code frees it.
                    _bufferPoolDecoded.ReturnBuffer(decodeds[decodeds.Length - 1].BufferPtr, decodeds[decodeds.Length - 1].BufferLength);
                }

                // Alle anderen freigeben
                if (decodeds is { Length: > 1 })
                {
                    // Returns every older image in the batch, whichever branch ran above.
                    decodeds.Take(decodeds.Length - 1).ToList()
                        .ForEach(i => _bufferPoolDecoded.ReturnBuffer(i.BufferPtr, i.BufferLength));
                }
            }
        }

        /// <summary>
        /// Written on the receiver thread by the assembled-JPEG handler, in UTC, each time a
        /// non-empty JPEG arrives.
        /// </summary>
        private DateTime _lastReceived = DateTime.MinValue;

        public DateTime LastReceived
        {
            get => _lastReceived;
            private set => _lastReceived = value;
        }

        public string Name { get; }
        public bool IsSurfaceCamera => false; // UDP-Kameras sind nie Surface-Cams

        /// <summary>
        /// When false, DecodeJpgThread raises ImageReceived itself and returns the buffer at once.
        /// PublishThread then has nothing to do.
        /// </summary>
        private bool _publishOnSeparateThread = true;


        public bool IsRunning
        {
            get => _isRunning;
            private set => _isRunning = value;
        }

        private bool _isRunning;



        // Neue Felder zur Autofokus-Erkennung
        private bool _wasAutoFocusAktiv = false;
        private bool _logFrameDrops;

        /// <summary>
        /// Does nothing if already running. The flag is set before the threads start, so their
        /// while loops don't exit immediately.
        /// </summary>
        public void Run(bool useSurfaceCamera /* Parameter wird für UDP ignoriert */)
        {
            if (!_isRunning)
            {
                _isRunning = true;

                // The second argument is the size of the buffer each single datagram is read into.
                _udpReceiver = new UdpReceiver(_localDestinationPort, 1472);
                _udpReceiver.Received += _udpReceiver_Received;
                _udpReceiver.Start();

                // Both threads are background threads, so they don't keep the process alive if
                // Stop is never called.
                _decodeJpgThread = new Thread(DecodeJpgThread)
                {
                    Name = $"_DecodeJpgThread",
                    IsBackground = true
                };
                _decodeJpgThread.Start();

                _publishThread = new Thread(PublishThread)
                {
                    Name = $"_PublishDecodedJpgThread",
                    IsBackground = true
                };
                _publishThread.Start();
            }
        }

        /// <summary>
        /// The receiver reuses the same array for every datagram, so HandleChunk must consume the
        /// bytes before returning.
        /// </summary>
        private void _udpReceiver_Received(byte[] b, int length)
        {
            if (b != null && b.Length > 0 && length > 0)
            {
                _jpgByteAssembler?.HandleChunk(b, length);
            }
        }

        /// <summary>
        /// Runs on the receiver's thread. The assembler's buffer is copied out here, so the
        /// assembler can reuse it as soon as this returns.
        /// </summary>
        private void _jpgByteAssembler_JpgAssembled(byte[] buffer, int bufferLength, uint frameNo)
            {
            if (buffer != null && buffer.Length > 0 && bufferLength > 0)
            {
                Utilities.Performance.DecodePipelineBenchmark.Instance.Log(frameNo, "Jpg received");

                // Rent der UDP-Quelle ist immer 2 MB
                IntPtr bufferPtr = _bufferPoolAssembled.RentBuffer(MAX_JPG_SIZE);
                System.Runtime.InteropServices.Marshal.Copy(buffer, 0, bufferPtr, bufferLength);

                // DecodeJpgThread owns the pooled buffer from this point and returns it with
                // MAX_JPG_SIZE.
                _receivedJpgs.Enqueue(new UdpLiveVideoSource.BufferWithFrameNr(bufferPtr, bufferLength, frameNo));

                LastReceived = DateTime.UtcNow;
                }
            }

        /// <summary>
        /// The order matters. The flag is cleared first, so woken threads leave their loops. Queued
        /// buffers are then returned, the threads are woken and joined.
        /// </summary>
        public void Stop()
        {
            if (_isRunning)
            {
                // Cleared before the receiver is stopped, so a thread that wakes up sees it and
                // exits instead of waiting again.
                _isRunning = false;
                
                if (_udpReceiver != null)
                {
                    _udpReceiver.Received -= _udpReceiver_Received;
                    _udpReceiver.Stop();
                    _udpReceiver.Dispose();
                    _udpReceiver = null;
                }

                // Queues leeren, Buffer zurückgeben
                _receivedPackets?.GetNextItems();
                // Buffers still queued would otherwise never go back to their pools. Assembled
                // ones are returned at MAX_JPG_SIZE, matching how they were rented.
                _receivedJpgs?.GetNextItems()?.Where(i => i != null && i.Buffer != IntPtr.Zero).ToList().ForEach(i => _bufferPoolAssembled.ReturnBuffer(i.Buffer, MAX_JPG_SIZE));
                _decodedJpgs?.GetNextItems()?.ToList().ForEach(i => _bufferPoolDecoded.ReturnBuffer(i.BufferPtr, i.BufferLength));

                // Falls Thread gerade auf Queue wartet, Thread "entblocken"
                _receivedPackets?.Signal();
                _receivedJpgs?.Signal();
                _decodedJpgs?.Signal();

                // Auf Thread warten
                _decodeJpgThread?.Join();
                _decodeJpgThread = null;
                // The decode thread is joined before the publish thread. After that, nothing can
                // enqueue into _decodedJpgs.
                _publishThread?.Join();
                _publishThread = null;
            }
        }


        /// <summary>
        /// The decoder object is created and used only on this thread, so the OnProcessed callback
        /// and the locals it writes need no locking.
        /// </summary>
        private unsafe void DecodeJpgThread()
        {
            // Shared with the callback below. The callback sets them, and the loop reads them
            // after Init or ProcessBuffer returns.
            IntPtr bufferPtr = IntPtr.Zero;
            int bufferLength = 0;

            // Callback des Decoders: decodiertes Bild in einen Buffer aus dem Pool kopieren
            void HandleProcessedMessage(byte* decodedPtr, uint decodedLength, ushort width, ushort height)
            {
                // A fresh pool buffer is rented per decoded image and sized to the decoded length.
                // Whoever publishes the image returns it.
                bufferPtr = _bufferPoolDecoded.RentBuffer((int)decodedLength);
                bufferLength = (int)decodedLength;
                CopyMemory(bufferPtr, new IntPtr(decodedPtr), decodedLength);
            }

            while (_isRunning)
            {
                // Auf neuen Jpg warten
                BufferWithFrameNr[] bs = _receivedJpgs.WaitForNextItems();
                // Null if the wait returned nothing. The checks below then skip to the loop end.
                BufferWithFrameNr b = bs?.LastOrDefault();

                // Example: a batch of four JPEGs decodes only bs[3], and bs[0..2] are returned at
                // the end of the loop.
                if (_isRunning && Publish && bs != null && bs.Length > 0 && b != null)
                {
                    // Nur den neuesten Buffer verwenden
                    IntPtr ptr = b.Buffer;
                    int length = b.BufferLength;

                    if (ptr != IntPtr.Zero)
                    {
                        // If no header can be parsed, the frame is neither decoded nor used for
                        // events. Its buffer is still returned below.
                        JpgHelper.HeaderInfo? maybeHeaderInfo = JpgHelper.ParseRenvenoHeader(ptr, length);
                        if (maybeHeaderInfo != null)
                        {
                            JpgHelper.HeaderInfo headerInfo = maybeHeaderInfo.Value;

                            int width = headerInfo.Width;
                            int height = headerInfo.Height;

                            // The header events after this if/else also run for 160x160 frames,
                            // although such frames are never decoded or published.
                            if (width == 160 && height == 160)
                            {
                                // Debug-Bild von HD-Kamera, findet statt waehrend die Kamera fokussiert (ca. 1 Sekunde)
                                _wasAutoFocusAktiv = true;
                            }
                            else
                            {
                                // nur wenn ein VGA Bild ankommt
                                if (_wasAutoFocusAktiv)
                                {
                                    // beim 1. normalen Bild nach einem 160x160 Bild, hinterher normale Datenverarbeitung
                                    // also nur "einmalig" den Autofokus Debug-Wert propagieren
                                    _wasAutoFocusAktiv = false;

                                    EventAggregator.EventAggregator.Instance.Publish(new HDKameraAutoFokusChanged()
                                    {
                                        NewFokus = (int)headerInfo.FokusAbsolut
                                    });
                                }

                                // The focus with the largest stored size wins. For example,
                                // entries {100: 5000, 200: 8000} publish NewFokus 200. The
                                // dictionary is then cleared, so this fires once per filled set.
                                if (_dictionaryImageSizeFocus.Count > 0)
                                {
                                    var maxPair = _dictionaryImageSizeFocus.OrderByDescending(d => d.Value).FirstOrDefault();

                                    EventAggregator.EventAggregator.Instance.Publish(new HDKameraAutoFokusChanged()
                                    {
                                        NewFokus = maxPair.Key
                                    });

                                    _dictionaryImageSizeFocus.Clear();
                                }

                                // A decoder is built for one image size. A size change replaces
                                // it, and the next frame goes through Init with the new stream.
                                if (_lastPixelWidth != width || _lastPixelHeight != height)
                                {
                                    // Decoder neu anlegen bei neuer Bildgröße
                                    try
                                    {
                                        if (_decoder != null)
                                        {
                                            _decoder.OnProcessed -= HandleProcessedMessage;
                                        }
                                        // The handler is detached before disposal, so the old
                                        // decoder can no longer write into bufferPtr.
                                        _decoder?.Dispose();
                                        DecoderNET.DllLoader.EnsureLoaded();
                                        _decoder = new DecoderNET.Decoder();
                                        _decoderInitialized = false;
                                        _decoder.OnProcessed += HandleProcessedMessage;
                                        Thread.Sleep(1);
                                    }
                                    catch (Exception e)
                                    {
                                        // Any failure while creating the decoder is rethrown with
                                        // the original as inner exception. It leaves this thread's
                                        // loop.
                                        throw new InvalidOperationException("Fehler beim Initialisieren des JpgDecoders.", e);
                                    }

                                    _lastPixelWidth = width;
                                    _lastPixelHeight = height;
                                }

                                // Reset before decoding, so a call that produces no image is not
                                // mistaken for the previous frame's output.
                                bufferPtr = IntPtr.Zero;
                                using (Utilities.Performance.DecodePipelineBenchmark.Instance.Measure(b.FrameNr, "Jpg decode"))
                                {
                                    unsafe
                                    {
                                        // Rent vom Buffer erfolgt im Decoder-Callback
                                        byte* ptrUnsafe = (byte*)ptr.ToPointer();
                                        // The first frame after creation initializes the decoder
                                        // and is decoded in that call if the callback fires. Later
                                        // frames use ProcessBuffer.
                                        if (_decoderInitialized == false)
                                        {
                                            _decoder.Init(VideoType.JPEG, true, ptrUnsafe, (uint)length);
                                            _decoderInitialized = true;
                                        }
                                        else
                                        {
                                            _decoder.ProcessBuffer(ptrUnsafe, (uint)length);
                                        }
                                    }
                                }

                                // Only a frame for which the callback delivered an image is
                                // published. Otherwise nothing was rented and nothing is returned.
                                if (bufferPtr != IntPtr.Zero)
                                {
                                    if (_publishOnSeparateThread == true)
                                    {
                                        // PublishThread takes ownership of the decoded buffer from
                                        // here.
                                        _decodedJpgs.Enqueue(new ReceivedUdpImage()
                                        {
                                            BufferPtr = bufferPtr,
                                            BufferLength = bufferLength,
                                            HeaderInfo = headerInfo,
                                            FrameNr = b.FrameNr,
                                            ColorSpace = ColorSpace.NV12
                                        });
                                    }
                                    else
                                    {
                                        ImageReceived?.Invoke(new ReceivedUdpImage()
                                        {
                                            BufferPtr = bufferPtr,
                                            BufferLength = bufferLength,
                                            HeaderInfo = headerInfo,
                                            FrameNr = b.FrameNr,
                                            ColorSpace = ColorSpace.NV12
                                        });

                                        // Returned right after the handlers ran, so handlers must
                                        // not keep BufferPtr.
                                        _bufferPoolDecoded.ReturnBuffer(bufferPtr, bufferLength);
                                    }
                                }
                            }

                            // Published for every parsed frame that carries an exposure value,
                            // without any change check.
                            if (headerInfo.BelichtungsZeitInMikrosekunden != null)
                            {
                                EventAggregator.EventAggregator.Instance.Publish(new UdpVideoBildBelichtungszeitReceived()
                                {
                                    BelichtungszeitInMikrosekunden = headerInfo.BelichtungsZeitInMikrosekunden.Value
                                });
                            }

                            // Update wenn Fall-Rohr oder Rotation geändert hat

                            if (headerInfo.FallRohr != _lastIsFallRohr || headerInfo.RotationInZehntelGrad != _lastRotationInZehntelGrad)
                            {
                                // Dispatched on the HardwareAbstraction publish thread, not on
                                // this decode thread.
                                EventAggregator.EventAggregator.Instance.Publish<EventAggregator.Events.Hardware.HDKameraIsInFallRohrChanged>(new EventAggregator.Events.Hardware.HDKameraIsInFallRohrChanged()
                                {
                                    IsInFallRohr = null, // kommt aktuell nicht an
                                    DrehWinkel = headerInfo.RotationInZehntelGrad,
                                    IsInFallrohrFromJpegHeader = headerInfo.FallRohr
                                }, EventAggregator.PublishThread.HardwareAbstraction);
                                _lastIsFallRohr = headerInfo.FallRohr;
                                _lastRotationInZehntelGrad = headerInfo.RotationInZehntelGrad;
                            }



                            // Published only when all six required angles are present. The two
                            // optional values fall back to 0 when missing.
                            if (headerInfo.IstKippWinkelZehntelGrad != null && headerInfo.IstDrehWinkelZehntelGrad != null && headerInfo.SollKippWinkelZehntelGrad != null && headerInfo.SollDrehWinkelZehntelGrad != null && headerInfo.KameraShiftXZehntelGrad != null && headerInfo.KameraShiftYZehntelGrad != null)
                            {
                                // Header values are tenths of a degree. For example, a stored 123
                                // becomes 12.3f degrees.
                                EventAggregator.EventAggregator.Instance.Publish(new EventAggregator.Events.Hardware.HDKameraSollIstWinkelChanged()
                                {
                                    IstKippWinkelGrad = headerInfo.IstKippWinkelZehntelGrad.Value / 10f,
                                    IstDrehWinkelGrad = headerInfo.IstDrehWinkelZehntelGrad.Value / 10f,
                                    SollKippWinkelGrad = headerInfo.SollKippWinkelZehntelGrad.Value / 10f,
                                    SollDrehWinkelGrad = headerInfo.SollDrehWinkelZehntelGrad.Value / 10f,
                                    KameraShiftWinkelGradX = headerInfo.KameraShiftXZehntelGrad.Value / 10f,
                                    KameraShiftWinkelGradY = headerInfo.KameraShiftYZehntelGrad.Value / 10f,

                                    BnoKippWinkelGrad = headerInfo.BnoKippWinkelZehntelGrad.GetValueOrDefault() /10f,
                                    BnoDrehWinkelGrad = headerInfo.BnoDrehWinkelZehntelGrad.GetValueOrDefault() /10f,

                                    BildRotationGrad = headerInfo.RotationInZehntelGrad / 10f
                                }, EventAggregator.PublishThread.HardwareAbstraction);
                            }
                        }
                    }
                }

                // The used JPEG buffer goes back at MAX_JPG_SIZE, whether it was decoded, skipped
                // or had no header.
                if (b != null && b.Buffer != IntPtr.Zero)
                {
                    _bufferPoolAssembled.ReturnBuffer(b.Buffer, MAX_JPG_SIZE);
                }

                // Alle anderen Buffer verwerfen
                if (bs is { Length: > 1 })
                {
                    // The older, skipped JPEGs of the batch are returned here. Null items and null
                    // pointers are filtered out.
                    bs.Take(bs.Length - 1)
                        .Where(i => i != null)
                        .Where(i => i.Buffer != IntPtr.Zero)
                        .ToList()
                        .ForEach(i => _bufferPoolAssembled.ReturnBuffer(i.Buffer, MAX_JPG_SIZE));
                }
            }
        }

        /// <summary>
        /// Safe to call repeatedly: the flag makes every call after the first do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposing)
            {
                return;
            }

            _isDisposing = true;
            Stop();

            // Disposed only after Stop has joined the decode thread, which is the only code that
            // uses the decoder.
            _decoder?.Dispose();

            _receivedPackets?.Dispose();
            _receivedJpgs?.Dispose();

            // The pools are disposed last, after Stop has returned every queued buffer.
            _bufferPoolAssembled.Dispose();
            _bufferPoolDecoded.Dispose();
        }
    }
}
