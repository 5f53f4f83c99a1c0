/*
 * Declares playability and size checks whose results arrive through the FilePlayable and
 * SizeDetected events.
 */
using System;

namespace VideoContract
{
    public interface IVideoPlayable
    {
        Exception GetIsVideoPlayableAsync(String fileName);

        void GetVideoWidthHeightAsync(String fileName);

        event Action<Boolean> FilePlayable;

        event Action<Int32, Int32> SizeDetected;
    }
}
