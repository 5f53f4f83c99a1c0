// Stand-in for the HidLibrary package (not served by any registry), written from the callers in
// Joystick.USB and PeripherieBus. A device is either a real HID device reached through the
// served package HidSharp, or one made with new HidDevice(vid, pid) and listed with
// HidDevices.Attach, whose input reports come from FeedReport.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace HidLibrary
{
    public delegate void ReadReportCallback(HidReport report);

    public class HidDevice : IDisposable
    {
        private readonly object _sync = new object();
        private HidSharp.HidDevice _hidSharpDevice;
        private HidSharp.HidStream _stream;
        private BlockingCollection<byte[]> _fedReports;
        private CancellationTokenSource _readCancel;
        private bool _present = true;
        private bool _monitorDeviceEvents;

        public event Action Inserted;
        public event Action Removed;

        /// <summary>Raised with every output report written to a device that has no hardware behind it.</summary>
        public event Action<byte[]> ReportWritten;

        /// <summary>A device with no hardware behind it; list it with HidDevices.Attach.</summary>
        public HidDevice(int vendorId, int productId)
        {
            VendorId = vendorId;
            ProductId = productId;
            DevicePath = string.Format("attached:{0:x4}:{1:x4}:{2}", vendorId, productId, Guid.NewGuid());
            _fedReports = new BlockingCollection<byte[]>();
        }

        internal HidDevice(HidSharp.HidDevice device)
        {
            _hidSharpDevice = device;
            VendorId = device.VendorID;
            ProductId = device.ProductID;
            DevicePath = device.DevicePath;
        }

        public int VendorId { get; }
        public int ProductId { get; }
        public string DevicePath { get; }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// When set, an open device counts as connected as long as its reads succeed (a failed read
        /// means it is gone); changes of the device list are then not looked at while it is open.
        /// </summary>
        public bool IsConnectedSimple { get; set; }

        /// <summary>Raise Inserted and Removed when the device comes and goes.</summary>
        public bool MonitorDeviceEvents
        {
            get { return _monitorDeviceEvents; }
            set
            {
                if (_monitorDeviceEvents == value)
                {
                    return;
                }

                _monitorDeviceEvents = value;

                if (_hidSharpDevice != null)
                {
                    try
                    {
                        if (value)
                            HidSharp.DeviceList.Local.Changed += DeviceListChanged;
                        else
                            HidSharp.DeviceList.Local.Changed -= DeviceListChanged;
                    }
                    catch (Exception)
                    {
                        // no device list on this machine: no events
                    }
                }
            }
        }

        public void OpenDevice()
        {
            lock (_sync)
            {
                if (IsOpen)
                {
                    return;
                }

                if (_hidSharpDevice != null)
                {
                    HidSharp.HidStream stream;
                    if (_hidSharpDevice.TryOpen(out stream))
                    {
                        stream.ReadTimeout = Timeout.Infinite;
                        _stream = stream;
                        IsOpen = true;
                    }
                }
                else
                {
                    IsOpen = _present;
                }

                if (IsOpen)
                {
                    _readCancel = new CancellationTokenSource();
                }
            }
        }

        public void CloseDevice()
        {
            lock (_sync)
            {
                IsOpen = false;
                _readCancel?.Cancel();
                _stream?.Dispose();
                _stream = null;
            }
        }

        /// <summary>
        /// Reads the next input report in the background and hands it to the callback (report id
        /// in ReportId, the bytes after it in Data). Nothing is called back once the device is
        /// closed or gone.
        /// </summary>
        public void ReadReport(ReadReportCallback callback)
        {
            CancellationToken token;
            HidSharp.HidStream stream;

            lock (_sync)
            {
                if (!IsOpen)
                {
                    return;
                }

                token = _readCancel.Token;
                stream = _stream;
            }

            Task.Factory.StartNew(() =>
            {
                byte[] raw = null;

                try
                {
                    if (stream != null)
                    {
                        var buffer = new byte[Math.Max(1, _hidSharpDevice.GetMaxInputReportLength())];
                        int count = stream.Read(buffer, 0, buffer.Length);
                        raw = buffer.Take(count).ToArray();
                    }
                    else
                    {
                        raw = _fedReports.Take(token);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception)
                {
                    if (!token.IsCancellationRequested)
                    {
                        CloseDevice();
                        SetPresent(false);
                    }
                    return;
                }

                if (token.IsCancellationRequested || raw == null || raw.Length == 0)
                {
                    return;
                }

                callback?.Invoke(new HidReport(raw[0], raw.Skip(1).ToArray()));
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>Writes an output report (byte 0 is the report id).</summary>
        public bool Write(byte[] data)
        {
            if (data == null)
            {
                return false;
            }

            HidSharp.HidStream stream;

            lock (_sync)
            {
                if (!IsOpen)
                {
                    return false;
                }

                stream = _stream;
            }

            if (stream == null)
            {
                ReportWritten?.Invoke((byte[])data.Clone());
                return true;
            }

            try
            {
                var length = _hidSharpDevice.GetMaxOutputReportLength();
                var buffer = new byte[Math.Max(length, data.Length)];
                Array.Copy(data, buffer, data.Length);
                stream.Write(buffer);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>An input report from a device with no hardware behind it (byte 0 is the report id).</summary>
        public void FeedReport(byte[] report)
        {
            if (_fedReports == null)
            {
                throw new InvalidOperationException("Reports of a real device come from the device.");
            }

            _fedReports.Add((byte[])report.Clone());
        }

        internal void SetPresent(bool present)
        {
            bool changed;

            lock (_sync)
            {
                changed = _present != present;
                _present = present;

                if (present && changed && _hidSharpDevice == null)
                {
                    IsOpen = true;
                    _readCancel = new CancellationTokenSource();
                }
                else if (!present)
                {
                    IsOpen = false;
                    _readCancel?.Cancel();
                }
            }

            if (changed && _monitorDeviceEvents)
            {
                if (present)
                    Inserted?.Invoke();
                else
                    Removed?.Invoke();
            }
        }

        private void DeviceListChanged(object sender, HidSharp.DeviceListChangedEventArgs e)
        {
            if (IsConnectedSimple && IsOpen)
            {
                return;
            }

            var found = HidDevices.EnumerateHidSharp(VendorId).FirstOrDefault(d => d.DevicePath == DevicePath);

            if (found != null && !_present)
            {
                _hidSharpDevice = found;
                OpenDevice();
                SetPresent(true);
            }
            else if (found == null && _present)
            {
                CloseDevice();
                SetPresent(false);
            }
        }

        public void Dispose()
        {
            MonitorDeviceEvents = false;
            CloseDevice();
        }
    }

    public class HidReport
    {
        public HidReport(byte reportId, byte[] data)
        {
            ReportId = reportId;
            Data = data ?? new byte[0];
        }

        public byte ReportId { get; }
        public byte[] Data { get; }
    }
}
