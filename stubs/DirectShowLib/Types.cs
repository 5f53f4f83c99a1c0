// Stand-in for DirectShowLib (the .NET DirectShow interop library), which is not served here and whose
// host (Windows DirectShow) does not exist on Linux. Only the types and members 006 DSFilter calls,
// written from those callers. The filters behind these interfaces are the managed stand-ins in
// StandIn*.cs, which run a graph on this machine.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public enum PinDirection
    {
        Input,
        Output
    }

    public enum FilterState
    {
        Stopped,
        Paused,
        Running
    }

    public enum EventCode
    {
        None = 0,
        Complete = 0x01,
        UserAbort = 0x02,
        ErrorAbort = 0x03
    }

    [Flags]
    public enum AMFileSinkFlags
    {
        None = 0,
        OverWrite = 1
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        public static readonly Guid Stream = new Guid("E436EB83-524F-11CE-9F53-0020AF0BA770");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB32 = new Guid("E436EB7E-524F-11CE-9F53-0020AF0BA770");
        public static readonly Guid UYVY = new Guid("59565955-0000-0010-8000-00AA00389B71");
        public static readonly Guid H264 = new Guid("34363248-0000-0010-8000-00AA00389B71");
        public static readonly Guid Mpeg2Program = new Guid("E06D8022-DB46-11CF-B4D1-00805F6CBBEA");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
        public static readonly Guid None = new Guid("0F6417D6-C318-11D0-A43F-00A0C9223196");
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public short BitCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                throw new COMException("DirectShow call failed: 0x" + hr.ToString("X8"), hr);
            }
        }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
            {
                return;
            }

            // This frees the block whenever formatPtr is set, but there is no unkPtr to release,
            // unlike DirectShowLib, which also releases it.
            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
            }

            mediaType.formatSize = 0;
        }
    }

    public static class DsFindPin
    {
        /// <summary>The index-th pin of the given direction, null when there is none.</summary>
        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            var standIn = filter as StandIn.StandInFilter;
            if (standIn == null)
            {
                return null;
            }

            foreach (var pin in standIn.Pins)
            {
                if (pin.Direction == direction && index-- == 0)
                {
                    return pin;
                }
            }

            return null;
        }
    }
}
