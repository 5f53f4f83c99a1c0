/*
 * Carries a pointer to pixel data plus frame metadata, and runs a caller-supplied release action
 * when disposed. Dispose sets IsDisposing before invoking that action, so a second call returns
 * without running it again.
 */
using System;

namespace LiveVideoProvider
{
    public class RgbaBuffer : IDisposable
    {
        private readonly Action _onDispose;

        public RgbaBuffer(Action onDispose)
        {
            // A null action is rejected here so Dispose can invoke it without checking.
            _onDispose = onDispose ?? throw new ArgumentNullException(nameof(onDispose));
        }

        public IntPtr BufferPtr;
        public int BufferSize;

        public int Width;
        public int Height;
        public int FocusAbsolute;
        public bool IsDebugVideoSource;
        public bool IsDisposing = false;

        public double? ImgDiffFactor;

        public bool ShouldRecord;
        public uint FrameNo;

        public void Dispose()
        {
            if (IsDisposing)
                return;
            IsDisposing = true;
            _onDispose();
        }
    }
}
