/*
 * Wraps a DecoderCLR.DecoderCLR instance in a managed class. Init passes the video type to it as a
 * raw uint, along with the caller's buffer, and ProcessBuffer forwards further data. Decoded
 * output arrives through the inner event and is raised again as OnProcessed. The static
 * constructor sets up assembly loading before any instance exists.
 */
using System;

namespace DecoderNET
{
    public unsafe delegate void OnProcessedEventHandler(byte* buffer, uint bufferLength, ushort width, ushort height);

    public enum VideoType : uint
    {
        AV1 = 540104257u,
        AVC = 541283905u,
        CAPTURE = 1414545731u,
        HEVC = 1129727304u,
        JPEG = 1195724874u,
        MPEG2 = 843534413u,
        VC1 = 540099414u,
        VP8 = 540561494u,
        VP9 = 540627030u
    }

    public unsafe class Decoder : IDisposable
    {
        private readonly DecoderCLR.DecoderCLR _decoder;
        public event OnProcessedEventHandler OnProcessed;

        /// <summary>
        /// Runs before the first instance is built, so the resolve hook is in place when the
        /// constructor first needs DecoderCLR.DecoderCLR.
        /// </summary>
        static Decoder()
        {
            DllLoader.EnsureLoaded();
        }

        public Decoder()
        {
            _decoder = new DecoderCLR.DecoderCLR();
            _decoder.OnProcessedEvent += _decoder_OnProcessedEvent;
        }

        /// <summary>
        /// Passes the same arguments on unchanged and does nothing when no handler is attached.
        /// </summary>
        private void _decoder_OnProcessedEvent(byte* buffer, uint bufferLength, ushort width, ushort height)
        {
            OnProcessed?.Invoke(buffer, bufferLength, width, height);
        }

        /// <summary>
        /// Packs four chars into one uint with a in the lowest byte, so 'A','B','C','D' gives
        /// 0x44434241.
        /// </summary>
        private static uint MakeFourCC(char a, char b, char c, char d)
        {
            return a + (((uint)b) << 8) + (((uint)c) << 16) + (((uint)d) << 24);
        }

        public void Init(VideoType videoType, bool useSystemMemory, byte* buffer, uint bufferLength)
        {
            _decoder.Init((uint)videoType, useSystemMemory, buffer, bufferLength);
        }

        public void ProcessBuffer(byte* buffer, uint bufferLength)
        {
            _decoder.ProcessBuffer(buffer, bufferLength);
        }

        public void Dispose()
        {
            _decoder.OnProcessedEvent -= _decoder_OnProcessedEvent;
            _decoder.Dispose();
        }

        public int Increment(int i)
        {
            return _decoder.Increment(i);
        }
    }
}
