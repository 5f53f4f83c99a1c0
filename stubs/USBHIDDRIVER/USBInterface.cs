// Stand-in for the USBHIDDRIVER library (not on any registry), with only the members
// PeripherieBus calls. The device is reached through the HidLibrary stand-in, which hands on
// to the served package HidSharp for real devices and also lists devices attached in-process
// (HidLibrary.HidDevices.Attach) whose reports are fed without hardware.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using HidLibrary;

namespace USBHIDDRIVER
{
    public class USBInterface
    {
        private readonly int _vendorId;
        private readonly int _productId;
        private readonly ArrayList _usbBuffer = new ArrayList();
        private HidDevice _device;
        private EventHandler _usbBufferEvent;
        private volatile bool _keepRunning;

        /// <param name="vid">"vid_XXXX", the vendor id in hex</param>
        /// <param name="pid">"pid_XXXX", the product id in hex</param>
        public USBInterface(string vid, string pid)
        {
            _vendorId = ParseId(vid, "vid_");
            _productId = ParseId(pid, "pid_");
        }

        /// <summary>
        /// Input reports read so far (each a byte[] with the report id in byte 0); the buffer
        /// event hands this list over as sender, and the handler empties it.
        /// </summary>
        public ArrayList usbBuffer
        {
            get { return _usbBuffer; }
        }

        /// <summary>Opens the first device with the vendor and product id; false when none is there.</summary>
        public bool Connect()
        {
            _device = HidDevices.Enumerate(_vendorId, _productId).FirstOrDefault();

            if (_device == null)
            {
                return false;
            }

            _device.OpenDevice();
            return _device.IsOpen;
        }

        /// <summary>The handler is called with usbBuffer as sender after each report read.</summary>
        public void enableUsbBufferEvent(EventHandler eventHandler)
        {
            _usbBufferEvent += eventHandler;
        }

        /// <summary>Reads reports in the background until stopRead or StopKeepRunning.</summary>
        public void startRead()
        {
            _keepRunning = true;
            _device?.ReadReport(OnReport);
        }

        /// <summary>Ends reading and closes the device.</summary>
        public void stopRead()
        {
            _keepRunning = false;
            _device?.CloseDevice();
        }

        /// <summary>Lets the reading end after the report being read, without closing the device.</summary>
        public void StopKeepRunning()
        {
            _keepRunning = false;
        }

        /// <summary>Writes an output report (byte 0 is the report id).</summary>
        public bool write(byte[] data)
        {
            return _device != null && _device.Write(data);
        }

        private void OnReport(HidReport report)
        {
            if (!_keepRunning)
            {
                return;
            }

            var raw = new byte[report.Data.Length + 1];
            raw[0] = report.ReportId;
            Array.Copy(report.Data, 0, raw, 1, report.Data.Length);

            lock (_usbBuffer)
            {
                _usbBuffer.Add(raw);
                _usbBufferEvent?.Invoke(_usbBuffer, EventArgs.Empty);
            }

            if (_keepRunning)
            {
                _device?.ReadReport(OnReport);
            }
        }

        private static int ParseId(string text, string prefix)
        {
            text = (text ?? "").Trim();

            if (text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(prefix.Length);
            }

            return int.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
