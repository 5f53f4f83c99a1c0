/*
 * Creates a BlackmagicWDMRenderer object, exposes it as the base filter named "Blackmagic WDM
 * Renderer" and stores its first input pin.
 */
using DirectShowLib;

namespace DSFilter
{
    public class FilterBlackmagicWDMRenderer : FilterBase
    {
        public FilterBlackmagicWDMRenderer() :
            base(true)
        {
            aName = "Blackmagic WDM Renderer";

            BlackmagicWDMRenderer x = new BlackmagicWDMRenderer();
            aBaseFilter = (IBaseFilter)x;
            aPinIn =  DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0);           
        }
    }
}
