/*
 * Holds a local address, a partner address and a port. Instances are passed to ILive.InitLive as
 * the receiver or sender connection. The values are stored without any checks and cannot be
 * changed afterwards.
 */
namespace VideoContract
{
    public class NetworkConnection
    {
        private string _localAdress;
        private string _partnerAdress;
        private int _port;

        public string LocalAdress { get { return _localAdress; } }
        public string PartnerAdress { get { return _partnerAdress; } }
        public int Port { get { return _port; } }

        public NetworkConnection(string localAdress, string partnerAdress, int port)
        {
            _localAdress = localAdress;
            _partnerAdress = partnerAdress;
            _port = port;
        }
    }
}
