// The USB text-overlay boxes (first and second version) that USBListener tries 10 s after
// opening. Their classes are missing from the repo, and nothing in it names their USB ids or
// report layout, so these are plain stand-ins for absent devices: Open finds no box, DeviceFound
// stays false, and USBListener goes on without text overlay, as it does when no box is plugged in.
using System;

namespace PeripherieBus
{
    public class HIDDeviceTexteinblendung
    {
        public event Action<decimal> StationierungChanged;

        private bool _deviceFound = false;
        public bool DeviceFound
        {
            get { return _deviceFound; }
        }

        public void Open()
        {
            _deviceFound = false;
        }

        public void Close()
        {
            _deviceFound = false;
        }

        // Text and stationing would go to the box; none is there.
        public void UpdateText(decimal stationierung, bool ersterText, bool showStationierung, bool showDatum, bool showUhrzeit, bool textUnten, string diameterText)
        {
        }

        public void UpdateStationierung(decimal stationierung)
        {
        }
    }

    public class HIDDeviceTexteinblendungV2 : HIDDeviceTexteinblendung
    {
    }
}
