/*
 * Holds a single UInt32 behind a plain property, stored unchanged with no range or format check.
 */
using System;

namespace PeripherieBus
{
    public class CanGateway
    {
        private UInt32 _ipadress;
        public UInt32 IPAdress
        {
            get
            {
                return _ipadress;
            }
            set
            {
                _ipadress = value;
            }
        }
    }
}
