/*
 * Wraps a DirectShow filter graph and builds a linear chain by keeping the output pin of the most
 * recently attached filter in lastPin. AddAndConnectToLast joins lastPin to a new filter's input
 * and then moves lastPin to that filter's output, so filters must be added in stream order.
 * RemoveFilter resets lastPin from whichever filter the graph enumerates first. Dispose releases
 * lastPin before the graph itself.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace DSFilter
{
    public class Graph : IDisposable
    {
        // ReSharper disable once MemberCanBeProtected.Global
        protected int hr;
        protected IFilterGraph2 filterGraph;
        /// <summary>
        /// Output pin that the next AddAndConnectToLast call connects from. This class owns the
        /// reference and releases it whenever it is replaced or on Dispose.
        /// </summary>
        protected IPin lastPin;

        public IFilterGraph2 FilterGraph => filterGraph;

        // ReSharper disable once MemberCanBePrivate.Global
        public IMediaControl MediaControl
        {
            // Queries the graph's COM object for IMediaControl on each access, so RunGraph,
            // PauseGraph and StopGraph below all act on the same graph.
            get { return (IMediaControl)filterGraph; }
        }

        public IBaseFilter FindFilterByName(string name)
        {
            var result = filterGraph.FindFilterByName(name, out var filter);
            // Any non-zero HRESULT, including a name that is not found, yields null instead of an
            // exception.
            return result == 0 ? filter : null;
        }


        // ReSharper disable once MemberCanBeProtected.Global
        public Graph()
        {
            filterGraph = new FilterGraph() as IFilterGraph2;
        }

        public virtual void Dispose()
        {
            // ReSharper disable once MergeIntoPattern
            if (lastPin != null)
            {
                Marshal.ReleaseComObject(lastPin);
                lastPin = null;
            }

            // ReSharper disable once MergeIntoPattern
            if (filterGraph != null)
            {
                Marshal.ReleaseComObject(filterGraph);
                filterGraph = null;
            }
        }


        public void AddAndConnectToLast(FilterBaseSimple filterBase)
        {
            DsError.ThrowExceptionForHR(filterGraph.AddFilter(filterBase.BaseFilter, filterBase.Name));
            // Connect may insert intermediate filters to make the pins fit. lastPin must already
            // hold an output pin at this point.
            DsError.ThrowExceptionForHR(filterGraph.Connect(lastPin, filterBase.PinIn));
            lastPin = filterBase.PinOut;
        }


        public void AddFilter(FilterBaseSimple filterBase)
        {
            DsError.ThrowExceptionForHR(filterGraph.AddFilter(filterBase.BaseFilter, filterBase.Name));
        }


        public void AddFilter(IBaseFilter filterBase, string name="Test")
        {
            DsError.ThrowExceptionForHR(filterGraph.AddFilter(filterBase, name));
        }


        public void RemoveFilter(FilterBaseSimple filterBase)
        {
            RemoveFilter(filterBase.BaseFilter);
        }


        public void RemoveFilter(IBaseFilter baseFilter)
        {
            DsError.ThrowExceptionForHR(filterGraph.RemoveFilter(baseFilter));

            // ReSharper disable once InlineOutVariableDeclaration
            IEnumFilters enumFilters;
            DsError.ThrowExceptionForHR(filterGraph.EnumFilters(out enumFilters));

            IBaseFilter foundFilter = null;
            // ReSharper disable once RedundantAssignment
            var fetchedFilters = new IBaseFilter[1];
            var ptrFetched = IntPtr.Zero;
            // Only the first filter the enumerator returns is taken, and Next returns 0 when it
            // fetched one. If the graph is empty, foundFilter stays null and lastPin is left
            // unchanged.
            if (enumFilters.Next(1, fetchedFilters, ptrFetched) == 0)
                foundFilter = fetchedFilters[0];
            Marshal.ReleaseComObject(enumFilters);

            if(foundFilter!=null)
            {
                if (lastPin != null)
                    Marshal.ReleaseComObject(lastPin);
                // The chain then continues from output pin 0 of that enumerated filter, which is
                // not necessarily the filter that came before the removed one.
                lastPin = DsFindPin.ByDirection(foundFilter, PinDirection.Output, 0);
                Marshal.ReleaseComObject(foundFilter);
            }
        }


        public virtual void RunGraph()
        {
            DsError.ThrowExceptionForHR(MediaControl.Run());
        }


        public void PauseGraph()
        {
            DsError.ThrowExceptionForHR(MediaControl.Pause());
        }


        public void StopGraph()
        {
            DsError.ThrowExceptionForHR(MediaControl.Stop());
        }
    }
}
