/*
 * Declares a try-style length lookup that returns success and outputs the length.
 */
using System;

namespace VideoContract
{
    public interface IVideoLength
    {
        Boolean GetVideoLength(String fileName, out Double length);
    }
}
