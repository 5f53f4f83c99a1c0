// Stand-in for the HidLibrary package (not served by any registry), written from the callers in
// Joystick.USB and PeripherieBus. Real HID devices are found through the served package
// HidSharp; devices attached with Attach (no hardware behind them) are listed the same way.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HidLibrary
{
    public static class HidDevices
    {
        private static readonly List<HidDevice> _attached = new List<HidDevice>();

        /// <summary>
        /// All HID devices with the vendor id and one of the product ids (any product id when none
        /// is given): the devices HidSharp finds on this machine, then the attached ones.
        /// </summary>
        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            var result = new List<HidDevice>();

            foreach (var device in EnumerateHidSharp(vendorId))
            {
                if (productIds == null || productIds.Length == 0 || productIds.Contains(device.ProductID))
                {
                    result.Add(new HidDevice(device));
                }
            }

            lock (_attached)
            {
                result.AddRange(_attached.Where(d => d.VendorId == vendorId &&
                    (productIds == null || productIds.Length == 0 || productIds.Contains(d.ProductId))));
            }

            return result;
        }

        /// <summary>
        /// Lists a device that has no hardware behind it (its reports come from FeedReport) and
        /// tells its watchers that it is there.
        /// </summary>
        public static void Attach(HidDevice device)
        {
            lock (_attached)
            {
                if (!_attached.Contains(device))
                {
                    _attached.Add(device);
                }
            }

            device.SetPresent(true);
        }

        /// <summary>Takes an attached device off the list, as if it had been unplugged.</summary>
        public static void Detach(HidDevice device)
        {
            lock (_attached)
            {
                _attached.Remove(device);
            }

            device.SetPresent(false);
        }

        internal static IEnumerable<HidSharp.HidDevice> EnumerateHidSharp(int vendorId)
        {
            try
            {
                return HidSharp.DeviceList.Local.GetHidDevices(vendorId, null, null, null).ToList();
            }
            catch (Exception)
            {
                // No HID access on this machine (no hidraw/udev): no real devices.
                return Enumerable.Empty<HidSharp.HidDevice>();
            }
        }
    }
}
