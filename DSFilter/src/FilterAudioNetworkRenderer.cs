/*
 * Wraps an AudioNetworkRenderer object as a DirectShow filter. It keeps one reference as
 * IBaseFilter for graph use and another as IINetworkRenderer, through which SetNetworkSettings
 * passes its values.
 */
using DirectShowLib;

namespace DSFilter
{
    /// <summary>
    /// Audio Over Network Stream Renderer für DS-Output
    /// </summary>
    public class FilterAudioNetworkRenderer : FilterBase
    {
        private readonly IINetworkRenderer _networkRenderer;
        private readonly AudioNetworkRenderer _audioNetworkRenderer;

        #region Konstruktor

        public FilterAudioNetworkRenderer() :
            base(true)
        {
            _audioNetworkRenderer = new AudioNetworkRenderer();
            aBaseFilter = (IBaseFilter)_audioNetworkRenderer;
            _networkRenderer = (IINetworkRenderer)_audioNetworkRenderer;

            // Each pin lookup has its own try, so a missing input or output pin leaves that field
            // unset without stopping construction.
            try
            {
                aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0);
            }
            catch { }
            try
            {
                aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0);
            }
            catch { }
        }

        #endregion


        internal void SetNetworkSettings(int sourceIp1, int sourceIp2, int sourceIp3, int sourceIp4, int destIp1, int destIp2, int destIp3, int destip4, int sendePort)
        {
            // Both four-part addresses and the port are forwarded unchanged in one call, with no
            // range check here.
            _networkRenderer.set_LocalNetworkAdress(sourceIp1, sourceIp2, sourceIp3, sourceIp4, destIp1, destIp2, destIp3, destip4, sendePort);
        }
    }
}
