/*
 * Adds the filter at devicePath to the given graph under the name "ACM Wrapper" and stores it
 * along with its first output and first input pins.
 */
using DirectShowLib;
using DirectShowLib.Utils;

namespace DSFilter
{
    public class FilterACMWrapper : FilterBase
    {
        public FilterACMWrapper(IGraphBuilder aGraphbuilder, string devicePath) :
            base(true)
        {
             aBaseFilter = FilterGraphTools.AddFilterByDevicePath(aGraphbuilder, devicePath, "ACM Wrapper");
             aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0);
             aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0);
        }
    }
}
