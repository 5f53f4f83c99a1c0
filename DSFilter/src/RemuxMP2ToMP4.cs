/*
 * Remuxes an MPEG-2 file into MP4 by building a DirectShow graph that chains file source, MPEG-2
 * demultiplexer, sample grabber, MP4 multiplexer and file writer. The constructor only checks the
 * paths and subscribes to the grabber callback. Build must then create the graph, add every filter
 * and connect them in stream order. Each sample that passes the grabber records its stream time
 * and the current UTC time in shared fields. Dispose pauses and stops the graph before releasing
 * the filters and the graph interfaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using Utilities;

namespace DSFilter
{
    public class RemuxMP2ToMP4 : IDisposable
    {
        private readonly string _inputFileName;
        private readonly string _outputFileName;
        private IGraphBuilder _graphBuilder;
        private IMediaControl _mediaControl;
        private IMediaEventEx _mediaEvent;
        private IMediaSeeking _mediaSeeking;
        private IFileSourceFilter _fileSource;
        private FilterMPEG2DeMultiplexer _demuxer;
        private ISampleGrabber _sampleGrabber;
        private FilterMP4Multiplexer _muxer;
        private IFileSinkFilter2 _fileWriter;
        /// <summary>
        /// Callback target handed to the grabber in Build; the grabber calls into it for every
        /// sample while the graph streams.
        /// </summary>
        private readonly SampleReceiver _sampleReceiver = new SampleReceiver();
        private List<double> _lastSampleTimes = new List<double>();
        private const int HR_TIMEOUT = unchecked((int)0x80004004);
        private DateTime? _lastSampleReceivedUtc;


        /// <summary>
        /// Both callbacks forward only the sample time. Returning 0 reports success to the grabber,
        /// so streaming continues.
        /// </summary>
        public class SampleReceiver : ISampleGrabberCB
        {
            public event Action<double> SampleReceived;

            public int SampleCB(double SampleTime, IMediaSample pSample)
            {
                SampleReceived?.Invoke(SampleTime);
                return 0;
            }

            public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
            {
                SampleReceived?.Invoke(SampleTime);
                return 0;
            }
        }


        public RemuxMP2ToMP4(string inputFileName, string outputFileName)
        {
            if (inputFileName == null)
                throw new ArgumentNullException(nameof(inputFileName));
            if (outputFileName == null)
                throw new ArgumentNullException(nameof(outputFileName));
            if (!File.Exists(inputFileName))
                throw new InvalidOperationException($"file {inputFileName} does not exist");

            _inputFileName = inputFileName;
            _outputFileName = outputFileName;

            // Runs for every grabbed sample: the list grows by one entry per sample, and the
            // timestamp shows when data last flowed.
            _sampleReceiver.SampleReceived += (d) =>
            {
                _lastSampleReceivedUtc = DateTime.UtcNow;
                _lastSampleTimes.Add(d);
            };
        }


        public void Build()
        {
            _graphBuilder = new FilterGraph() as IGraphBuilder;
            _mediaControl = _graphBuilder as IMediaControl;
            _mediaEvent = _graphBuilder as IMediaEventEx;
            _mediaSeeking = _graphBuilder as IMediaSeeking;

            // The source loads the input path before it joins the graph, so a failing load throws
            // here.
            _fileSource = new AsyncReader() as IFileSourceFilter;
            DsError.ThrowExceptionForHR(_fileSource.Load(_inputFileName, null));

            AddFilter(_graphBuilder, _fileSource as IBaseFilter, "FileSource");


            _demuxer = new FilterMPEG2DeMultiplexer(true);
            AddFilter(_graphBuilder, _demuxer.BaseFilter, "Demuxer");


            _sampleGrabber = new SampleGrabber() as ISampleGrabber;
            AddFilter(_graphBuilder, _sampleGrabber as IBaseFilter, "SampleGrabber");
            // Mode 1 makes the grabber call BufferCB rather than SampleCB.
            _sampleGrabber.SetCallback(_sampleReceiver, 1);


            _muxer = new FilterMP4Multiplexer();
            AddFilter(_graphBuilder, _muxer.BaseFilter, "Muxer");

            _fileWriter = new FileWriter() as IFileSinkFilter2;
            // OverWrite replaces an existing output file rather than appending to it.
            _fileWriter.SetMode(AMFileSinkFlags.OverWrite);
            DsError.ThrowExceptionForHR(_fileWriter.SetFileName(_outputFileName, null));
            AddFilter(_graphBuilder, _fileWriter as IBaseFilter, "FileWriter");


            // Verbinden
            Connect(_graphBuilder, _fileSource as IBaseFilter, _demuxer.BaseFilter);
            // Each link joins pin 0 of one filter to pin 0 of the next, so only the demuxer's
            // first output pin is routed on to the grabber.
            Connect(_graphBuilder, _demuxer.BaseFilter, _sampleGrabber as IBaseFilter);
            Connect(_graphBuilder, _sampleGrabber as IBaseFilter, _muxer.BaseFilter);
            Connect(_graphBuilder, _muxer.BaseFilter, _fileWriter as IBaseFilter);
        }


        private void AddFilter(IGraphBuilder graphBuilder, IBaseFilter baseFilter, string filterName)
        {
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(baseFilter, filterName));
        }


        /// <summary>
        /// By default the two pins are joined directly, without the graph inserting converter
        /// filters. Both pins are released in finally, even when the connection throws.
        /// </summary>
        private void Connect(IGraphBuilder graphBuilder, IBaseFilter from, IBaseFilter to, bool useIntelligentConnect=false)
        {
            if (graphBuilder == null)
                throw new ArgumentNullException(nameof(graphBuilder));
            if (from == null)
                throw new ArgumentNullException(nameof(from));
            if (to == null)
                throw new ArgumentNullException(nameof(to));

            IPin fromOut = null;
            IPin toIn = null;
            try
            {
                fromOut = DsFindPin.ByDirection(from, PinDirection.Output, 0);
                toIn = DsFindPin.ByDirection(to, PinDirection.Input, 0);

                if (fromOut == null)
                    throw new ArgumentException("The from-filter has no outputpin.");
                if (toIn == null)
                    throw new ArgumentException("The to-filter has no inputpin.");

                DirectShowLib.Utils.FilterGraphTools.ConnectFilters(_graphBuilder, fromOut, toIn, useIntelligentConnect);
            }
            finally
            {
                if (fromOut != null)
                    Marshal.ReleaseComObject(fromOut);
                if (toIn != null)
                    Marshal.ReleaseComObject(toIn);
            }
        }


        public void Dispose()
        {
            try
            {
                // Waits up to 250 ms for a pending state change before reading the state. A
                // running graph is paused first, so the stop below starts from a paused graph.
                _mediaControl.GetState(250, out FilterState state);
                if (state == FilterState.Running)
                    _mediaControl.Pause();

                // Thread.Sleep gibt es, damit die ffdshow DLL von anderen Threads
                // verlassen wird und wir nicht aus der DLL entfernt werden, wenn wir
                // den Graph stoppen. 
                Thread.Sleep(1);

                _mediaControl.GetState(250, out state);
                if (state != FilterState.Stopped)
                    _mediaControl.Stop();

                Thread.Sleep(1);
            }
            // Das verhindert Absturz beim Closen des Grabbers, wenn man neu starten will:
            catch (Exception)
            {
            }

            // If Build never ran, _mediaControl is null and the exception it raises above is
            // swallowed, so cleanup still reaches these null-checked releases.
            _demuxer?.Dispose();
            _muxer?.Dispose();

            // The filters are released before the graph interfaces, which are all casts of the one
            // graph object and are released last.
            if (_fileSource != null) Marshal.ReleaseComObject(_fileSource);
            if (_sampleGrabber != null) Marshal.ReleaseComObject(_sampleGrabber);
            if (_fileWriter != null) Marshal.ReleaseComObject(_fileWriter);

            if (_mediaEvent != null) Marshal.ReleaseComObject(_mediaEvent);
            if (_mediaControl != null) Marshal.ReleaseComObject(_mediaControl);
            if (_mediaSeeking != null) Marshal.ReleaseComObject(_mediaSeeking);
            if (_graphBuilder != null) Marshal.ReleaseComObject(_graphBuilder);
        }

        public class GraphHangingException : Exception
        {
            public GraphHangingException() :base()
            {
                
            }
        }
    }
}
