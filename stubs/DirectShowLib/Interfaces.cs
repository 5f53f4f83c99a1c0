// Stand-in for DirectShowLib (see Types.cs): the interfaces 006 calls, with only the members it calls.
using System;

namespace DirectShowLib
{
    /// <summary>
    /// Unlike DirectShowLib, these are plain managed interfaces without ComImport or GUID
    /// attributes, so only managed classes implement them; IMediaSeeking and IMediaSample declare
    /// no members here.
    /// </summary>
    public interface IPin
    {
        int EndOfStream();
    }

    public interface IBaseFilter
    {
        int Stop();

        int Run(long tStart);
    }

    public interface IEnumFilters
    {
        int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched);
    }

    public interface IFilterGraph
    {
        int AddFilter(IBaseFilter pFilter, string pName);

        int RemoveFilter(IBaseFilter pFilter);

        int EnumFilters(out IEnumFilters ppEnum);

        int FindFilterByName(string pName, out IBaseFilter ppFilter);
    }

    public interface IGraphBuilder : IFilterGraph
    {
        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface IFilterGraph2 : IGraphBuilder
    {
    }

    public interface IMediaControl
    {
        int Run();

        int Pause();

        int Stop();

        int GetState(int msTimeout, out FilterState pfs);
    }

    public interface IMediaEvent
    {
        int WaitForCompletion(int msTimeout, out EventCode pEvCode);
    }

    public interface IMediaEventEx : IMediaEvent
    {
    }

    public interface IMediaSeeking
    {
    }

    public interface IMediaSample
    {
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);

        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pmt);

        int GetConnectedMediaType(AMMediaType pmt);

        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface IFileSinkFilter
    {
        int SetFileName(string pszFileName, AMMediaType pmt);
    }

    public interface IFileSinkFilter2 : IFileSinkFilter
    {
        int SetMode(AMFileSinkFlags dwFlags);
    }

    public interface IFileSourceFilter
    {
        int Load(string pszFileName, AMMediaType pmt);
    }
}
