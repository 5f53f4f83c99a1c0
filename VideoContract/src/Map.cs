using System;
using System.Runtime.InteropServices; // für Funktionsaufruf des Memory Map External

namespace VideoContract
{
    public class Map
    {
        private uint _bufferStride; // Gesamtwert, wieviele Bytes in eine Zeile passen.
        private uint _bufferSize; // Auflösung * Bytes per Pixel
        private IntPtr _section;
        private IntPtr _bufferPtr; // Pointer auf den Anfang des Memory Mapped files;

        public virtual IntPtr BufferPtr
        {
            get { return _bufferPtr; }
            private set { _bufferPtr = value; }
        }

        public virtual uint BufferSize
        {
            get { return _bufferSize; }
            private set { _bufferSize = value; }
        }

        public virtual uint BufferStride
        {
            get { return _bufferStride; }
            private set { _bufferStride = value; }
        }

        public virtual IntPtr Section
        {
            get { return _section; }
            private set { _section = value; }
        }

        public Map()
        {
        }

        public virtual void CreateMapping(int rgbaBufferWidth, int rgbaBufferHeight, int bitsPerPixel)
        {
            BufferStride = (uint) ((rgbaBufferWidth * bitsPerPixel) / 8);
            BufferSize = ((uint) rgbaBufferHeight)*BufferStride;

            if (_bufferPtr != IntPtr.Zero)
                UnmapViewOfFile(_bufferPtr);
            if (_section != IntPtr.Zero)
                CloseHandle(_section);

            _section = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, 0x04 /* PAGE_READWRITE */, 0, BufferSize, null);
            BufferPtr = MapViewOfFile(_section, 0xF001F /* FILE_MAP_ALL_ACCESS */, 0, 0, BufferSize);
        }
        
        // Aufraeumen des Buffers
        public virtual unsafe void Clear()
        {

            int* ptr = (int*)(void*)BufferPtr; // IntPtr auf Pointer casten
            for (int i = 0; i < BufferSize/4; i++) // für einen Int-Pointer ist der Zähler nicht die Anzahl der Bytes sondern 4*Byte
            {
                *ptr = 0x0;
                ptr++;
            }
        }

        public virtual double? ImageDiffFactor { get; set; }
		
		public virtual bool? ShouldRecord { get; set; }
        
		#region IntPointer der Memory Mapping
        /// <summary>
        /// Um direkt auf den Speicher zugreifen zu können (für die Datenübergabe zwischen Aufnehmeprogramm und Record-dll)
        /// </summary>
        /// <param name="hFile"></param>
        /// <param name="lpFileMappingAttributes"></param>
        /// <param name="flProtect"></param>
        /// <param name="dwMaximumSizeHigh"></param>
        /// <param name="dwMaximumSizeLow"></param>
        /// <param name="lpName"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        protected static extern IntPtr CreateFileMapping(
            IntPtr hFile,
            IntPtr lpFileMappingAttributes,
            uint flProtect,
            uint dwMaximumSizeHigh,
            uint dwMaximumSizeLow,
            string lpName);
        
        /// <summary>
        /// Um direkt auf den Speicher zugreifen zu können (für die Datenübergabe zwischen Aufnehmeprogramm und Record-dll)
        /// </summary>
        /// <param name="hFileMappingObject"></param>
        /// <param name="dwDesiredAccess"></param>
        /// <param name="dwFileOffsetHigh"></param>
        /// <param name="dwFileOffsetLow"></param>
        /// <param name="dwNumberOfBytesToMap"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        protected static extern IntPtr MapViewOfFile(
            IntPtr hFileMappingObject,
            uint dwDesiredAccess,
            uint dwFileOffsetHigh,
            uint dwFileOffsetLow,
            uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
        #endregion
    }
}
