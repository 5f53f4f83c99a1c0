using System;
using LiveVideoProvider.UDP;

namespace LiveVideoProvider
{
    public abstract class ReceivedImage
    {
        internal ColorSpace ColorSpace;
    }

    public class ReceivedDirectShowImage : ReceivedImage
    {
        /// <summary>
        /// Only for direct show with an buffer
        /// </summary>
        internal int Width;
        /// <summary>
        /// Only for direct show with an buffer
        /// </summary>
        internal int Height;
        /// <summary>
        /// Only for direct show with an buffer
        /// </summary>
        internal int Stride;
        /// <summary>
        /// Only for direct show with an buffer
        /// </summary>
        internal double FramesPerSecond;
        /// <summary>
        /// Only for direct show with an buffer
        /// </summary>
        internal IntPtr BufferPtr;
        /// <summary>
        /// Only for direct show with an buffer
        /// </summary>
        internal int BufferLength;
        /// <summary>
        /// Only for direct show with an buffer
        /// </summary>
        internal bool IsDebugVideoSource;
    }

    public class ReceivedUdpImage : ReceivedImage
    {
        /// <summary>
        /// Only for Udp
        /// </summary>
        internal IntPtr BufferPtr;
        /// <summary>
        /// Only for Udp
        /// </summary>
        internal int BufferLength;
        /// <summary>
        /// Only for Udp
        /// </summary>
        internal JpgHelper.HeaderInfo HeaderInfo;
        /// <summary>
        /// Only for Udp
        /// </summary>
        internal uint FrameNr;
    }
}
