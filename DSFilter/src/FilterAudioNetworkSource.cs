/*
 * Wraps an AudioNetworkSource object as a DirectShow source filter and looks up only its first
 * output pin. SetNetworkSettings passes the four address parts and the receive port straight to
 * its IINetworkSource interface.
 */
using DirectShowLib;

namespace DSFilter
{
    /// <summary>
    /// Audio Network Stream DS Input Filter
    /// </summary>
    public class FilterAudioNetworkSource : FilterBase
    {
        private readonly IINetworkSource _networkSource;
        private readonly AudioNetworkSource _audioNetworkSource;

        #region Konstruktor

        public FilterAudioNetworkSource() :
            base(true)
        {
            _audioNetworkSource = new AudioNetworkSource();
            aBaseFilter = (IBaseFilter)_audioNetworkSource;
            _networkSource = (IINetworkSource)_audioNetworkSource;

            // A failed lookup is swallowed, leaving aPinOut unset.
            try
            {
                aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0);
            }
            catch { }
        }

        #endregion


        internal void SetNetworkSettings(int sourceIp1, int sourceIp2, int sourceIp3, int sourceIp4, int empfangPort)
        {
            // The address parts and port reach the filter unchanged, with no range check.
            _networkSource.set_LocalNetworkAdress(sourceIp1, sourceIp2, sourceIp3, sourceIp4, empfangPort);
        }
    }
}
