/*
 * Pairs a PushBuddy entry with the scanned Wi-Fi access point it came from, which PushBuddyManager
 * uses to build the password request and connect.
 */
using IPushBodyManager;
using SimpleWifi;

namespace PushBodyManager
{
    public class PushBuddyWlan : PushBuddy
    {
        private AccessPoint _accessPoint = null;
        public AccessPoint AccessPoint
        {
            get
            {
                return _accessPoint;
            }
        }

        public PushBuddyWlan(string id, string name, AccessPoint accessPoint)
            : base(id, name)
        {
            _accessPoint = accessPoint;
        }
    }
}
