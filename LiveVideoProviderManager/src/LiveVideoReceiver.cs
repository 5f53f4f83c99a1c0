/*
 * Pairs a remote endpoint with the time data was last received from it. Both values are set only
 * in the constructor and exposed read-only.
 */
using System;
using System.Net;

namespace LiveVideoProviderManager
{
    public class LiveVideoReceiver
    {
        public IPEndPoint IpEndPoint => _ipEndPoint;

        private IPEndPoint _ipEndPoint;

        public DateTime LastReceive => _lastReceive;

        private DateTime _lastReceive;

        public LiveVideoReceiver(IPEndPoint ipEndPoint, DateTime lastReceive)
        {
            _ipEndPoint = ipEndPoint;
            _lastReceive = lastReceive;
        }
    }
}
