/*
 * Finds several kinds of USB HID input device by vendor and product id, opens them, and hands
 * every accepted input report to subscribers of ReceivedCamMobileJoystick on a single worker
 * thread. Open probes each device kind once and then starts a WMI watcher whose USBInserted
 * callback probes most kinds again when new USB controller devices appear. Each opened device runs
 * a chain of ReadReport calls, one per report: the callback filters the report, wraps it in a
 * JoystickUsbReport, enqueues it, signals an AutoResetEvent, and usually starts the next read. The
 * worker started by the constructor waits on that event, drains the queue and raises the event.
 * Per-kind _attached and _deviceFound flags, changed by the open methods and the Inserted/Removed
 * handlers, decide whether a read chain continues and which kinds USBInserted probes again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using HidLibrary;
using System.Threading;
using System.Collections.Concurrent;
using System.Management;
using static PeripherieBus.Contract.JoystickUsbReport;
using PeripherieBus.Contract;

namespace Joystick.USB
{
    /// <summary>
    /// Keeps one HidDevice handle per device kind. The six vendor-specific kinds also each get an
    /// attached flag and a found flag. All fields are shared between the caller's thread, the
    /// HidLibrary read and insert/remove callbacks, the WMI event thread and the queue worker.
    /// </summary>
    public class HIDDeviceCamMobileJoystick
    {
        /// <summary>
        /// Product ids that are enumerated together with VENDOR_ID. Each id selects exactly one
        /// device kind and the Open method for that kind.
        /// </summary>
        private const Int32 PRODUCT_ID = 65535;
        private const Int32 PRODUCT_ID_COMPACT = 65532;
        private const Int32 PRODUCT_ID_STUDIO = 65531;
        private const Int32 PRODUCT_ID_STUDIO_V2 = 65530;
        private const Int32 PRODUCT_ID_STUDIO_V3_Links = 65527;
        private const Int32 PRODUCT_ID_STUDIO_V3_Rechts = 65528;

        private const Int32 VENDOR_ID = 1155;

        // message queue of received reports, plus an AutoResetEvent to avoid polling.
        private ConcurrentQueue<JoystickUsbReport> _joystickReports = new ConcurrentQueue<JoystickUsbReport>();
        /// <summary>
        /// Only Close clears this. The worker tests it once per wake-up, after draining the queue,
        /// so Close must also Set the event for the worker to see the change.
        /// </summary>
        private bool _keepQueueRunning = true;
        /// <summary>
        /// An auto-reset event releases one WaitOne and then resets itself, so several Set calls
        /// made while the worker is busy count as one wake-up. This is why the worker empties the
        /// whole queue each time it wakes.
        /// </summary>
        private AutoResetEvent _queueAutoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// True while a kind's read chain may go on. It is set when OpenDevice leaves the handle
        /// open or when Inserted fires, and cleared only by the Removed handlers. A report callback
        /// that finds it false returns without starting another read.
        /// </summary>
        private bool _attachedProfi = false;
        private bool _attachedCompact = false;
        private bool _attachedStudio = false;
        private bool _attachedStudioV2 = false;
        private bool _attachedStudioV3_Links = false;
        private bool _attachedStudioV3_Rechts = false;

        /// <summary>
        /// Set as soon as enumeration yields at least one device of the kind. Only the four
        /// Studio-kind removal handlers clear it. DeviceFound reads these flags, and USBInserted
        /// uses the Studio ones to choose what to probe again.
        /// </summary>
        private bool _deviceFoundProfi = false;
        private bool _deviceFoundCompact = false;
        private bool _deviceFoundStudio = false;
        private bool _deviceFoundStudioV2 = false;
        private bool _deviceFoundStudioV3_Links = false;
        private bool _deviceFoundStudioV3_Rechts = false;

        /// <summary>
        /// True if any of the six found flags is set. The two devices opened by vendor id literals
        /// have no found flag, so they never affect this value.
        /// </summary>
        public Boolean DeviceFound
        {
            get
            {
                if (_deviceFoundCompact || _deviceFoundProfi || _deviceFoundStudio || _deviceFoundStudioV2 || _deviceFoundStudioV3_Links || _deviceFoundStudioV3_Rechts)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// A handle is null until its kind is opened. The Studio-kind removal handlers set their
        /// handle back to null. The Profi and Compact handles stay assigned for the object's
        /// lifetime once opened.
        /// </summary>
        private HidDevice _hidDeviceProfi;
        private HidDevice _hidDeviceCompact;
        private HidDevice _hidDeviceStudio;
        private HidDevice _hidDeviceStudioV2;
        private HidDevice _hidDeviceStudioV3_Links;
        private HidDevice _hidDeviceStudioV3_Rechts;

        /// <summary>
        /// These two handles have no attached or found flag; whether the handle is null is their
        /// only state.
        /// </summary>
        private HidDevice _hidDevice3DConnexion;
        private HidDevice _hidDeviceXbox360;

        /// <summary>
        /// Created by AddUSBHandler. It stays null if the WMI setup throws before construction,
        /// which is why Close checks it for null.
        /// </summary>
        private ManagementEventWatcher _usbWatcher;

        /// <summary>
        /// Closes, unsubscribes and nulls the Studio, StudioV2 and the two extra handles.
        /// DeviceRemoved is raised once for each of the last three that was open, but not for
        /// Studio. The found and attached flags are left as they are, so USBInserted still treats
        /// the Studio kinds as found.
        /// </summary>
        internal void CloseStudioJoystick()
        {
            if (this._hidDeviceStudio != null)
            {
                this._hidDeviceStudio.CloseDevice();
                this._hidDeviceStudio.Inserted -= DeviceAttachedHandlerStudio;
                this._hidDeviceStudio.Removed -= DeviceRemovedHandlerStudio;
                this._hidDeviceStudio = null;
            }

            if (this._hidDeviceStudioV2 != null)
            {
                this._hidDeviceStudioV2.CloseDevice();
                this._hidDeviceStudioV2.Inserted -= DeviceAttachedHandlerStudioV2;
                this._hidDeviceStudioV2.Removed -= DeviceRemovedHandlerStudioV2;
                this._hidDeviceStudioV2 = null;

                if (DeviceRemoved != null) { DeviceRemoved(); };
            }

            if (this._hidDevice3DConnexion != null)
            {
                this._hidDevice3DConnexion.CloseDevice();
                this._hidDevice3DConnexion.Inserted -= DeviceAttachedHandler3DConnexion;
                this._hidDevice3DConnexion.Removed -= DeviceRemovedHandler3DConnexion;
                this._hidDevice3DConnexion = null;

                if (DeviceRemoved != null) { DeviceRemoved(); };
            }

            if (this._hidDeviceXbox360 != null)
            {
                this._hidDeviceXbox360.CloseDevice();
                this._hidDeviceXbox360.Inserted -= DeviceAttachedHandlerXbox360;
                this._hidDeviceXbox360.Removed -= DeviceRemovedHandlerXbox360;
                this._hidDeviceXbox360 = null;

                if (DeviceRemoved != null) { DeviceRemoved(); };
            }
        }

        /// <summary>
        /// Returns the Name of the first Win32_Processor instance that WMI reports. It returns null
        /// when the query returns nothing or when any step throws.
        /// </summary>
        private string GetCpuName()
        {
            try
            {
                ManagementObjectSearcher searcher1 = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor");
                foreach (ManagementObject queryObj in searcher1.Get())
                {
                    // Returns on the first instance, so on a machine with several processor
                    // entries only the first one's name is used.
                    return queryObj["Name"].ToString();
                }
            }
            catch (Exception) { return null; }
            return null;
        }

        /// <summary>
        /// Add de EventWatcher
        /// </summary>
        private void AddUSBHandler()
        {
            // Subscribes to WMI creation events for Win32_USBControllerDevice instances, which
            // link a USB controller to a device attached to it, and routes them to USBInserted.
            // The query built on this line is replaced inside the try block.
            WqlEventQuery query = new WqlEventQuery();

            ConnectionOptions options = new ConnectionOptions();
            options.EnablePrivileges = true;

            ManagementScope scope = new ManagementScope("root\\CIMV2");
            scope.Options = options;
            try
            {
                query = new WqlEventQuery();
                query.EventClassName = "__InstanceCreationEvent";
                // WITHIN 3 makes WMI poll for new instances at most every three seconds. A
                // plugged-in device can therefore be noticed up to about three seconds late.
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                _usbWatcher = new ManagementEventWatcher(scope, query);
                _usbWatcher.EventArrived += new EventArrivedEventHandler(USBInserted);
                _usbWatcher.Start();
            }
            catch (Exception)
            {
                // If setup or Start fails, the watcher is stopped and the exception is swallowed.
                // Open then returns normally with no hot-plug probing.
                if (_usbWatcher != null)
                {
                    _usbWatcher.Stop();
                }
            }
        }

        /// <summary>
        /// Runs on a WMI event thread. The watcher is stopped while the probes run and started
        /// again afterwards, so no further EventArrived callbacks are delivered during the probe.
        /// Each probe has its own empty catch, so one failure does not skip the later probes or the
        /// restart. Profi and Compact are never probed again here.
        /// </summary>
        public void USBInserted(object sender, EventArgs e)
        {
            _usbWatcher.Stop();
            // Studio and StudioV2 are probed only as a pair. If either one is already found, the
            // other is not probed again.
            if (!_deviceFoundStudio && !_deviceFoundStudioV2)
            {
                try { this.OpenJoystickStudio(); } catch { }
                try { this.OpenJoystickStudioV2(); } catch { }
            }
            if (!_deviceFoundStudioV3_Links)
            {
                try { this.OpenJoystickStudioV3_Links(); } catch { }
            }
            if (!_deviceFoundStudioV3_Rechts)
            {
                try { this.OpenJoystickStudioV3_Rechts(); } catch { }
            }
            // The two devices without flags are probed again only when their handle is null, which
            // their removal handler and CloseStudioJoystick arrange.
            if (_hidDevice3DConnexion == null)
            {
                try { this.OpenJoystick3DConnexion(); } catch { }
            }
            if (_hidDeviceXbox360 == null)
            {
                try { this.OpenJoystickXbox360(); } catch { }
            }
            _usbWatcher.Start();
        }

        /// <summary>
        /// Probes every device kind once, in a fixed order. Each probe is wrapped in its own empty
        /// catch so that a missing or failing device does not stop the rest. The USB watcher is
        /// added only after all probes have run.
        /// </summary>
        public void Open()
        {
            try { this.OpenJoystickProfi(); } catch { }
            try { this.OpenJoystickCompact(); } catch { }
            try { this.OpenJoystickStudio(); } catch { }
            try { this.OpenJoystickStudioV2(); } catch { }
            try { this.OpenJoystickStudioV3_Links(); } catch { }
            try { this.OpenJoystickStudioV3_Rechts(); } catch { }
            try { this.OpenJoystick3DConnexion(); } catch { }
            try { this.OpenJoystickXbox360(); } catch { }
            AddUSBHandler();
        }

        /// <summary>
        /// The loop body runs at most once because of the break, so it acts as "if enumeration
        /// yielded any device". Unlike the other kinds, Profi opens a device only when no handle
        /// exists yet. A repeat call with a handle present just sets the found flag.
        /// </summary>
        private void OpenJoystickProfi()
        {
            IEnumerable<HidDevice> deviceList = HidDevices.Enumerate(VENDOR_ID, PRODUCT_ID);
            if (deviceList != null)
            {
                foreach (HidDevice hidDeviceSelected in deviceList)
                {
                    _deviceFoundProfi = true;
                    if (_hidDeviceProfi == null)
                    {
                        _hidDeviceProfi = deviceList.FirstOrDefault();
                        _hidDeviceProfi.OpenDevice();
                        // Handlers are attached and the first read starts even if OpenDevice
                        // failed. In that case _attachedProfi stays false, so OnReportProfi drops
                        // the first report and starts no further read until
                        // DeviceAttachedHandlerProfi sets the flag and restarts the chain.
                        if (_hidDeviceProfi.IsOpen)
                        {
                            _attachedProfi = true;
                        }
                        _hidDeviceProfi.Inserted += DeviceAttachedHandlerProfi;
                        _hidDeviceProfi.Removed += DeviceRemovedHandlerProfi;

                        // Starts the report chain. Each callback starts the next read itself while
                        // the kind is still attached.
                        _hidDeviceProfi.ReadReport(OnReportProfi);  // start reading reports
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Works the same way as the Profi probe but without a null-handle guard. Calling it again
        /// with a device present replaces the handle and subscribes handlers on the new object.
        /// </summary>
        private void OpenJoystickCompact()
        {
            IEnumerable<HidDevice> deviceList = HidDevices.Enumerate(VENDOR_ID, PRODUCT_ID_COMPACT);
            if (deviceList != null)
            {
                foreach (HidDevice hidDeviceSelected in deviceList)
                {
                    _deviceFoundCompact = true;
                    _hidDeviceCompact = deviceList.FirstOrDefault();
                    _hidDeviceCompact.OpenDevice();
                    if (_hidDeviceCompact.IsOpen)
                    {
                        _attachedCompact = true;
                    }
                    _hidDeviceCompact.Inserted += DeviceAttachedHandlerCompact;
                    _hidDeviceCompact.Removed += DeviceRemovedHandlerCompact;

                    _hidDeviceCompact.ReadReport(OnReportCompact);  // start reading reports
                    break;
                }
            }
        }

        private void OpenJoystickStudio()
        {
            IEnumerable<HidDevice> deviceList = HidDevices.Enumerate(VENDOR_ID, PRODUCT_ID_STUDIO);
            if (deviceList != null)
            {
                foreach (HidDevice hidDeviceSelected in deviceList)
                {
                    _deviceFoundStudio = true;
                    // Studio raises StudioJoystickChanged(1) before opening the device. StudioV2
                    // and V3_Links raise 2 and 3 only after their first read starts. V3_Rechts
                    // raises nothing, and the removal handlers raise 0.
                    if (this.StudioJoystickChanged != null) { this.StudioJoystickChanged(1); };
                    _hidDeviceStudio = deviceList.FirstOrDefault();
                    _hidDeviceStudio.OpenDevice();
                    if (_hidDeviceStudio.IsOpen)
                    {
                        _attachedStudio = true;
                    }
                    _hidDeviceStudio.Inserted += DeviceAttachedHandlerStudio;
                    _hidDeviceStudio.Removed += DeviceRemovedHandlerStudio;

                    _hidDeviceStudio.ReadReport(OnReportStudio);  // start reading reports
                    break;
                }
            }
        }

        private void OpenJoystickStudioV2()
        {
            IEnumerable<HidDevice> deviceList = HidDevices.Enumerate(VENDOR_ID, PRODUCT_ID_STUDIO_V2);
            if (deviceList != null)
            {
                foreach (HidDevice hidDeviceSelected in deviceList)
                {
                    _deviceFoundStudioV2 = true;
                    _hidDeviceStudioV2 = deviceList.FirstOrDefault();
                    _hidDeviceStudioV2.OpenDevice();
                    if (_hidDeviceStudioV2.IsOpen)
                    {
                        _attachedStudioV2 = true;
                    }
                    _hidDeviceStudioV2.Inserted += DeviceAttachedHandlerStudioV2;
                    _hidDeviceStudioV2.Removed += DeviceRemovedHandlerStudioV2;

                    _hidDeviceStudioV2.ReadReport(OnReportStudioV2);  // start reading reports
                    if (this.StudioJoystickChanged != null) { this.StudioJoystickChanged(2); };
                    break;
                }
            }
        }

        private void OpenJoystickStudioV3_Links()
        {
            IEnumerable<HidDevice> deviceList = HidDevices.Enumerate(VENDOR_ID, PRODUCT_ID_STUDIO_V3_Links);
            if (deviceList != null)
            {
                foreach (HidDevice hidDeviceSelected in deviceList)
                {
                    _deviceFoundStudioV3_Links = true;
                    _hidDeviceStudioV3_Links = deviceList.FirstOrDefault();
                    _hidDeviceStudioV3_Links.OpenDevice();
                    if (_hidDeviceStudioV3_Links.IsOpen)
                    {
                        _attachedStudioV3_Links = true;
                    }
                    _hidDeviceStudioV3_Links.Inserted += DeviceAttachedHandlerStudioV3_Links;
                    _hidDeviceStudioV3_Links.Removed += DeviceRemovedHandlerStudioV3_Links;

                    _hidDeviceStudioV3_Links.ReadReport(OnReportStudioV3_Links);  // start reading reports
                    if (this.StudioJoystickChanged != null) { this.StudioJoystickChanged(3); };
                    break;
                }
            }
        }

        private void OpenJoystickStudioV3_Rechts()
        {
            IEnumerable<HidDevice> deviceList = HidDevices.Enumerate(VENDOR_ID, PRODUCT_ID_STUDIO_V3_Rechts);
            if (deviceList != null)
            {
                foreach (HidDevice hidDeviceSelected in deviceList)
                {
                    _deviceFoundStudioV3_Rechts = true;
                    _hidDeviceStudioV3_Rechts = deviceList.FirstOrDefault();
                    _hidDeviceStudioV3_Rechts.OpenDevice();
                    if (_hidDeviceStudioV3_Rechts.IsOpen)
                    {
                        _attachedStudioV3_Rechts = true;
                    }
                    _hidDeviceStudioV3_Rechts.Inserted += DeviceAttachedHandlerStudioV3_Rechts;
                    _hidDeviceStudioV3_Rechts.Removed += DeviceRemovedHandlerStudioV3_Rechts;

                    _hidDeviceStudioV3_Rechts.ReadReport(OnReportStudioV3_Rechts);  // start reading reports
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the first device with the given vendor and product id literals. No found or
        /// attached flag is kept; only the handle records that the device is open.
        /// </summary>
        private void OpenJoystick3DConnexion()
        {
            IEnumerable<HidDevice> deviceList = HidDevices.Enumerate(0x046D, 0xC626);
            if (deviceList != null)
            {
                foreach (HidDevice hidDeviceSelected in deviceList)
                {
                    _hidDevice3DConnexion = deviceList.FirstOrDefault();
                    _hidDevice3DConnexion.OpenDevice();
                    _hidDevice3DConnexion.Inserted += DeviceAttachedHandler3DConnexion;
                    _hidDevice3DConnexion.Removed += DeviceRemovedHandler3DConnexion;

                    _hidDevice3DConnexion.ReadReport(OnReport3DConnexion);  // start reading reports
                    break;
                }
            }
        }

        private void OpenJoystickXbox360()
        {
            IEnumerable<HidDevice> deviceList = HidDevices.Enumerate(0x045E, 0x028E);
            // If the first product id yields no device, the second product id is enumerated
            // instead, and whichever list results goes through the same open path.
            if (deviceList.Count() == 0)
            {
                deviceList = HidDevices.Enumerate(0x045E, 0x02A1);
            }
            if (deviceList != null)
            {
                foreach (HidDevice hidDeviceSelected in deviceList)
                {
                    _hidDeviceXbox360 = deviceList.FirstOrDefault();
                    _hidDeviceXbox360.OpenDevice();
                    _hidDeviceXbox360.Inserted += DeviceAttachedHandlerXbox360;
                    _hidDeviceXbox360.Removed += DeviceRemovedHandlerXbox360;

                    _hidDeviceXbox360.ReadReport(OnReportXbox360);  // start reading reports
                    break;
                }
            }
        }

        /// <summary>
        /// Order matters here: the worker is stopped first, then every device handle is closed and
        /// unsubscribed, and the WMI watcher is stopped last. Handles are not set to null and flags
        /// are not reset.
        /// </summary>
        public void Close()
        {
            // turn off the HID report queue
            _keepQueueRunning = false;
            _queueAutoResetEvent.Set(); // release the bouncer so we can wake up any blocked workers

            // After the Set above, the worker drains any reports already queued, sees the cleared
            // flag and exits, so those reports are still delivered. Reports that arrive from
            // still-open devices after this point are enqueued but never raised. Close must not be
            // called from a ReceivedCamMobileJoystick handler, because that handler runs on the
            // worker thread this Join waits for.
            _queueWorker.Join();    // wait for the worker to finish its last message

            if (this._hidDeviceProfi != null)
            {
                this._hidDeviceProfi.CloseDevice();
                this._hidDeviceProfi.Inserted -= DeviceAttachedHandlerProfi;
                this._hidDeviceProfi.Removed -= DeviceRemovedHandlerProfi;
            }

            if (this._hidDeviceCompact != null)
            {
                this._hidDeviceCompact.CloseDevice();
                this._hidDeviceCompact.Inserted -= DeviceAttachedHandlerCompact;
                this._hidDeviceCompact.Removed -= DeviceRemovedHandlerCompact;
            }

            if (this._hidDeviceStudio != null)
            {
                this._hidDeviceStudio.CloseDevice();
                this._hidDeviceStudio.Inserted -= DeviceAttachedHandlerStudio;
                this._hidDeviceStudio.Removed -= DeviceRemovedHandlerStudio;
            }

            if (this._hidDeviceStudioV2 != null)
            {
                this._hidDeviceStudioV2.CloseDevice();
                this._hidDeviceStudioV2.Inserted -= DeviceAttachedHandlerStudioV2;
                this._hidDeviceStudioV2.Removed -= DeviceRemovedHandlerStudioV2;
            }

            if (this._hidDeviceStudioV3_Links != null)
            {
                this._hidDeviceStudioV3_Links.CloseDevice();
                this._hidDeviceStudioV3_Links.Inserted -= DeviceAttachedHandlerStudioV3_Links;
                this._hidDeviceStudioV3_Links.Removed -= DeviceRemovedHandlerStudioV3_Links;
            }

            if (this._hidDeviceStudioV3_Rechts != null)
            {
                this._hidDeviceStudioV3_Rechts.CloseDevice();
                this._hidDeviceStudioV3_Rechts.Inserted -= DeviceAttachedHandlerStudioV3_Rechts;
                this._hidDeviceStudioV3_Rechts.Removed -= DeviceRemovedHandlerStudioV3_Rechts;
            }

            if (this._hidDevice3DConnexion != null)
            {
                this._hidDevice3DConnexion.CloseDevice();
                this._hidDevice3DConnexion.Inserted -= DeviceAttachedHandler3DConnexion;
                this._hidDevice3DConnexion.Removed -= DeviceRemovedHandler3DConnexion;
            }

            if (this._hidDeviceXbox360 != null)
            {
                this._hidDeviceXbox360.CloseDevice();
                this._hidDeviceXbox360.Inserted -= DeviceAttachedHandlerXbox360;
                this._hidDeviceXbox360.Removed -= DeviceRemovedHandlerXbox360;
            }

            if (_usbWatcher != null)
            {
                _usbWatcher.Stop();
            }

        }


        private Stopwatch wsProfi = new Stopwatch();
        private Stopwatch ws = new Stopwatch();

        /// <summary>
        /// Runs as the HidLibrary read callback. A report is queued only if the kind is attached,
        /// its ReportId is 0x02 and it carries at least four data bytes. For example, a report with
        /// id 0x01 is dropped but the next read still starts, whereas any report that arrives while
        /// detached ends the chain. The queued JoystickUsbReport wraps the same Data array.
        /// </summary>
        private void OnReportProfi(HidReport report)
        {
            if (!_attachedProfi)
            {
                return;
            }

            try
            {
                if (report.ReportId == 0x02)
                {
                    if (report.Data.Length >= 4)
                    {
                        _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.Profi, report.Data, 1));
                        _queueAutoResetEvent.Set();
                    }
                }
            }
            catch
            {
                // An exception while checking or wrapping the report is swallowed. If the kind is
                // still attached, execution falls through to the re-read, so one bad report does
                // not end the chain.
                if (!_attachedProfi)
                {
                    return;
                }
            }
            // The Profi and Compact callbacks re-read without a null check because their handles
            // are never set back to null. The Studio-kind callbacks also check the handle, because
            // their removal handlers null it.
            if (_attachedProfi)
            {
                _hidDeviceProfi.ReadReport(OnReportProfi);
            }
        }
        private void OnReportCompact(HidReport report)
        {
            if (!_attachedCompact)
            {
                return;
            }

            try
            {
                if (report.ReportId == 0x02)
                {
                    if (report.Data.Length >= 4)
                    {
                        _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.Compact, report.Data, 1));
                        _queueAutoResetEvent.Set();
                    }
                }
            }
            catch
            {
                if (!_attachedCompact)
                {
                    return;
                }
            }
            if (_attachedCompact)
            {
                _hidDeviceCompact.ReadReport(OnReportCompact);
            }
        }

        /// <summary>
        /// Follows the same gate as OnReportProfi (attached flag, ReportId 0x02, at least four
        /// bytes) but tags reports as Studio. The chain stops once DeviceRemovedHandlerStudio
        /// clears the flag or nulls the handle.
        /// </summary>
        private void OnReportStudio(HidReport report)
        {
            if (!_attachedStudio)
            {
                return;
            }

            try
            {
                if (report.ReportId == 0x02)
                {
                    if (report.Data.Length >= 4)
                    {
                        _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.Studio, report.Data, 1));
                        _queueAutoResetEvent.Set();
                    }
                }
            }
            catch
            {
                if (!_attachedStudio)
                {
                    return;
                }
            }
            if (_attachedStudio && _hidDeviceStudio != null)
            {
                _hidDeviceStudio.ReadReport(OnReportStudio);
            }
        }

        /// <summary>
        /// Follows the same gate as the other Studio callbacks but tags reports StudioV3_Links.
        /// </summary>
        private void OnReportStudioV3_Links(HidReport report)
        {
            if (!_attachedStudioV3_Links)
            {
                return;
            }

            try
            {
                if (report.ReportId == 0x02)
                {
                    if (report.Data.Length >= 4)
                    {
                        _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.StudioV3_Links, report.Data, 1));
                        _queueAutoResetEvent.Set();
                    }
                }
            }
            catch
            {
                if (!_attachedStudioV3_Links)
                {
                    return;
                }
            }
            if (_attachedStudioV3_Links && _hidDeviceStudioV3_Links != null)
            {
                _hidDeviceStudioV3_Links.ReadReport(OnReportStudioV3_Links);
            }
        }
        /// <summary>
        /// Follows the same gate as the other Studio callbacks but tags reports StudioV3_Rechts.
        /// </summary>
        private void OnReportStudioV3_Rechts(HidReport report)
        {
            if (!_attachedStudioV3_Rechts)
            {
                return;
            }

            try
            {
                if (report.ReportId == 0x02)
                {
                    if (report.Data.Length >= 4)
                    {
                        _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.StudioV3_Rechts, report.Data, 1));
                        _queueAutoResetEvent.Set();
                    }
                }
            }
            catch
            {
                if (!_attachedStudioV3_Rechts)
                {
                    return;
                }
            }
            if (_attachedStudioV3_Rechts && _hidDeviceStudioV3_Rechts != null)
            {
                _hidDeviceStudioV3_Rechts.ReadReport(OnReportStudioV3_Rechts);
            }
        }

        /// <summary>
        /// Follows the same gate as the other Studio callbacks but tags reports StudioV2.
        /// </summary>
        private void OnReportStudioV2(HidReport report)
        {
            if (!_attachedStudioV2)
            {
                return;
            }

            try
            {
                if (report.ReportId == 0x02)
                {
                    if (report.Data.Length >= 4)
                    {
                        _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.StudioV2, report.Data, 1));
                        _queueAutoResetEvent.Set();
                    }
                }
            }
            catch
            {
                if (!_attachedStudioV2)
                {
                    return;
                }
            }
            if (_attachedStudioV2 && _hidDeviceStudioV2 != null)
            {
                _hidDeviceStudioV2.ReadReport(OnReportStudioV2);
            }
        }

        /// <summary>
        /// Not gated by any attached flag. Report ids 0x01, 0x02 and 0x03 are each queued under a
        /// different JoystickTyp with the full Data array, and other ids are ignored. For ids 0x01
        /// and 0x02, Data shorter than six bytes makes BitConverter.ToInt16 throw at offset 4, so
        /// that report is not queued.
        /// </summary>
        private void OnReport3DConnexion(HidReport report)
        {
            try
            {
                if (report.ReportId == 0x01)
                {
                    Int16 T = BitConverter.ToInt16(report.Data, 0);
                    Int16 X = BitConverter.ToInt16(report.Data, 2);
                    Int16 Y = BitConverter.ToInt16(report.Data, 4);
                    _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.Connexion3D_TransLeft, report.Data, 1));
                    _queueAutoResetEvent.Set();
                }
                if (report.ReportId == 0x02)
                {
                    Int16 X = BitConverter.ToInt16(report.Data, 0);
                    Int16 Z = BitConverter.ToInt16(report.Data, 2);
                    Int16 V = BitConverter.ToInt16(report.Data, 4);
                    _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.Connexion3D_TransRight, report.Data, 1));
                    _queueAutoResetEvent.Set();
                }
                if (report.ReportId == 0x03)
                {
                    Int16 X = report.Data[0];
                    Int16 Z = report.Data[0];
                    _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.Connexion3D_Buttons, report.Data, 1));
                    _queueAutoResetEvent.Set();
                }
            }
            catch
            {
                if (!_attachedStudio)
                {
                    return;
                }
            }
            // The handle check ends the chain once DeviceRemovedHandler3DConnexion or
            // CloseStudioJoystick has nulled the handle.
            if (_hidDevice3DConnexion != null)
            {
                _hidDevice3DConnexion.ReadReport(OnReport3DConnexion);
            }
        }

        /// <summary>
        /// Sums the data bytes so that an all-zero report can be dropped. For example, bytes
        /// {0,0,0} give a sum of 0 and are dropped, while {0,1,0} give 1 and are kept.
        /// </summary>
        private void OnReportXbox360(HidReport report)
        {
            try
            {
                int i = 0;
                for (int j = 0; j < report.Data.Length; j++)
                {
                    i += report.Data[j];
                }
                if (i == 0)
                {
                    return;
                }

                // Only ReportId 0x00 is queued. Reading offset 8 needs at least ten data bytes,
                // and a shorter report throws there and is not queued.
                if (report.ReportId == 0x00)
                {
                    UInt16 X = BitConverter.ToUInt16(report.Data, 0);
                    UInt16 Y = BitConverter.ToUInt16(report.Data, 2);
                    UInt16 Z = BitConverter.ToUInt16(report.Data, 4);
                    UInt16 vJoySlider = BitConverter.ToUInt16(report.Data, 6);
                    UInt16 vJoyDial = BitConverter.ToUInt16(report.Data, 8);
                    _joystickReports.Enqueue(new JoystickUsbReport(JoystickTyp.Xbox360, report.Data, 1));
                    _queueAutoResetEvent.Set();
                }
            }
            catch
            {
                if (!_attachedStudio)
                {
                    return;
                }
            }
            if (_hidDeviceXbox360 != null)
            {
                _hidDeviceXbox360.ReadReport(OnReportXbox360);
            }
        }


        /// <summary>
        /// DeviceAttached and DeviceRemoved are raised from the HidLibrary insert/remove callbacks
        /// and from CloseStudioJoystick. StudioJoystickChanged carries 0 on any Studio-kind removal
        /// and 1 to 3 on an open. ReceivedCamMobileJoystick is raised only on the worker thread.
        /// </summary>
        public event Action DeviceAttached;
        public event Action DeviceRemoved;
        public event Action<Int32> StudioJoystickChanged;
        public event EventReceivedCamMobileJoystick ReceivedCamMobileJoystick;

        /// <summary>
        /// The worker starts at construction, before Open. A new Thread is a foreground thread by
        /// default, so Close has to be called even if Open never was, or the process cannot exit.
        /// </summary>
        public HIDDeviceCamMobileJoystick()
        {
            // start the worker for processing received HID reports.
            _queueWorker = new Thread(DoQueueWork);
            _queueWorker.Name = "HidQueueWorker";
            _queueWorker.Start();
        }

        private Thread _queueWorker;

        /// <summary>
        /// Blocks until signalled, then delivers every queued report in FIFO order. If a report is
        /// enqueued after the Count check, its Set leaves the event signalled, so the next WaitOne
        /// returns at once and the report is not lost. The running flag is checked only after each
        /// drain.
        /// </summary>
        private void DoQueueWork(object obj)
        {
            while (_keepQueueRunning)
            {
                _queueAutoResetEvent.WaitOne();

                while (_joystickReports.Count > 0)
                {
                    if (_joystickReports.TryDequeue(out JoystickUsbReport joystickUsbReport))
                    {
                        // Subscribers run synchronously on this thread, so a slow handler delays
                        // every later report. An exception from a handler is not caught here.
                        if (ReceivedCamMobileJoystick != null) { ReceivedCamMobileJoystick(joystickUsbReport); };
                    }
                }
            }
        }

        /// <summary>
        /// Marks Profi attached again, notifies subscribers and restarts the read chain that
        /// OnReportProfi ended while the device was detached.
        /// </summary>
        private void DeviceAttachedHandlerProfi()
        {
            _attachedProfi = true;
            if (DeviceAttached != null) { DeviceAttached(); };
            _hidDeviceProfi.ReadReport(OnReportProfi);
        }

        private void DeviceAttachedHandlerCompact()
        {
            _attachedCompact = true;
            if (DeviceAttached != null) { DeviceAttached(); };
            _hidDeviceCompact.ReadReport(OnReportCompact);
        }

        /// <summary>
        /// Studio kinds check the handle before re-reading, because their removal handler nulls it
        /// and a later Inserted is only delivered to a handle that is still subscribed.
        /// </summary>
        private void DeviceAttachedHandlerStudio()
        {
            _attachedStudio = true;
            if (DeviceAttached != null) { DeviceAttached(); };
            if (_hidDeviceStudio != null)
            {
                _hidDeviceStudio.ReadReport(OnReportStudio);
            }
        }

        private void DeviceAttachedHandlerStudioV2()
        {
            _attachedStudioV2 = true;
            if (DeviceAttached != null) { DeviceAttached(); };
            if (_hidDeviceStudioV2 != null)
            {
                _hidDeviceStudioV2.ReadReport(OnReportStudioV2);
            }
        }

        private void DeviceAttachedHandlerStudioV3_Links()
        {
            _attachedStudioV3_Links = true;
            if (DeviceAttached != null) { DeviceAttached(); };
            if (_hidDeviceStudioV3_Links != null)
            {
                _hidDeviceStudioV3_Links.ReadReport(OnReportStudioV3_Links);
            }
        }

        private void DeviceAttachedHandlerStudioV3_Rechts()
        {
            _attachedStudioV3_Rechts = true;
            if (DeviceAttached != null) { DeviceAttached(); };
            if (_hidDeviceStudioV3_Rechts != null)
            {
                _hidDeviceStudioV3_Rechts.ReadReport(OnReportStudioV3_Rechts);
            }
        }

        /// <summary>
        /// These two kinds have no attached flag, so an insert only notifies subscribers and
        /// restarts the read if a handle exists.
        /// </summary>
        private void DeviceAttachedHandler3DConnexion()
        {
            if (DeviceAttached != null) { DeviceAttached(); };
            if (_hidDevice3DConnexion != null)
            {
                _hidDevice3DConnexion.ReadReport(OnReport3DConnexion);
            }
        }

        private void DeviceAttachedHandlerXbox360()
        {
            if (DeviceAttached != null) { DeviceAttached(); };
            if (_hidDeviceXbox360 != null)
            {
                _hidDeviceXbox360.ReadReport(OnReportXbox360);
            }
        }


        /// <summary>
        /// Removing a Profi device only clears the attached flag. The handle stays open and
        /// subscribed, so a later Inserted on the same handle brings the chain back through
        /// DeviceAttachedHandlerProfi.
        /// </summary>
        private void DeviceRemovedHandlerProfi()
        {
            _attachedProfi = false;
            if (DeviceRemoved != null) { DeviceRemoved(); };
        }

        /// <summary>
        /// Removing a Compact device behaves like Profi: only the attached flag changes, and the
        /// handle remains for a later Inserted.
        /// </summary>
        private void DeviceRemovedHandlerCompact()
        {
            _attachedCompact = false;
            if (DeviceRemoved != null) { DeviceRemoved(); };
        }

        /// <summary>
        /// Clears both Studio flags, reports 0 through StudioJoystickChanged, then closes,
        /// unsubscribes and nulls the handle. Because _deviceFoundStudio is now false, the next
        /// USBInserted probes Studio and StudioV2 again. DeviceRemoved is raised after the cleanup.
        /// </summary>
        private void DeviceRemovedHandlerStudio()
        {
            _attachedStudio = false;
            _deviceFoundStudio = false;
            if (this.StudioJoystickChanged != null) { this.StudioJoystickChanged(0); };

            if (this._hidDeviceStudio != null)
            {
                this._hidDeviceStudio.CloseDevice();
                this._hidDeviceStudio.Inserted -= DeviceAttachedHandlerStudio;
                this._hidDeviceStudio.Removed -= DeviceRemovedHandlerStudio;
                this._hidDeviceStudio = null;
            }

            if (DeviceRemoved != null) { DeviceRemoved(); };
        }

        /// <summary>
        /// Does the same teardown as DeviceRemovedHandlerStudio, applied to the StudioV2 flags and
        /// handle.
        /// </summary>
        private void DeviceRemovedHandlerStudioV2()
        {
            _attachedStudioV2 = false;
            _deviceFoundStudioV2 = false;
            if (this.StudioJoystickChanged != null) { this.StudioJoystickChanged(0); };

            if (this._hidDeviceStudioV2 != null)
            {
                this._hidDeviceStudioV2.CloseDevice();
                this._hidDeviceStudioV2.Inserted -= DeviceAttachedHandlerStudioV2;
                this._hidDeviceStudioV2.Removed -= DeviceRemovedHandlerStudioV2;
                this._hidDeviceStudioV2 = null;
            }

            if (DeviceRemoved != null) { DeviceRemoved(); };
        }

        /// <summary>
        /// Does the same teardown for V3_Links. Its cleared found flag lets USBInserted probe it on
        /// its own, separately from the Studio pair.
        /// </summary>
        private void DeviceRemovedHandlerStudioV3_Links()
        {
            _attachedStudioV3_Links = false;
            _deviceFoundStudioV3_Links = false;
            if (this.StudioJoystickChanged != null) { this.StudioJoystickChanged(0); };

            if (this._hidDeviceStudioV3_Links != null)
            {
                this._hidDeviceStudioV3_Links.CloseDevice();
                this._hidDeviceStudioV3_Links.Inserted -= DeviceAttachedHandlerStudioV3_Links;
                this._hidDeviceStudioV3_Links.Removed -= DeviceRemovedHandlerStudioV3_Links;
                this._hidDeviceStudioV3_Links = null;
            }

            if (DeviceRemoved != null) { DeviceRemoved(); };
        }
        /// <summary>
        /// Does the same teardown for V3_Rechts, which USBInserted also probes on its own.
        /// </summary>
        private void DeviceRemovedHandlerStudioV3_Rechts()
        {
            _attachedStudioV3_Rechts = false;
            _deviceFoundStudioV3_Rechts = false;
            if (this.StudioJoystickChanged != null) { this.StudioJoystickChanged(0); };

            if (this._hidDeviceStudioV3_Rechts != null)
            {
                this._hidDeviceStudioV3_Rechts.CloseDevice();
                this._hidDeviceStudioV3_Rechts.Inserted -= DeviceAttachedHandlerStudioV3_Rechts;
                this._hidDeviceStudioV3_Rechts.Removed -= DeviceRemovedHandlerStudioV3_Rechts;
                this._hidDeviceStudioV3_Rechts = null;
            }

            if (DeviceRemoved != null) { DeviceRemoved(); };
        }

        /// <summary>
        /// Nulling the handle is what allows USBInserted to probe this device again, and it also
        /// stops its read chain at the next callback.
        /// </summary>
        private void DeviceRemovedHandler3DConnexion()
        {
            if (this._hidDevice3DConnexion != null)
            {
                this._hidDevice3DConnexion.CloseDevice();
                this._hidDevice3DConnexion.Inserted -= DeviceAttachedHandler3DConnexion;
                this._hidDevice3DConnexion.Removed -= DeviceRemovedHandler3DConnexion;
                this._hidDevice3DConnexion = null;
            }

            if (DeviceRemoved != null) { DeviceRemoved(); };
        }

        /// <summary>
        /// Uses the same null-handle scheme as the previous handler. A null handle lets USBInserted
        /// enumerate both product ids again.
        /// </summary>
        private void DeviceRemovedHandlerXbox360()
        {
            if (this._hidDeviceXbox360 != null)
            {
                this._hidDeviceXbox360.CloseDevice();
                this._hidDeviceXbox360.Inserted -= DeviceAttachedHandlerXbox360;
                this._hidDeviceXbox360.Removed -= DeviceRemovedHandlerXbox360;
                this._hidDeviceXbox360 = null;
            }

            if (DeviceRemoved != null) { DeviceRemoved(); };
        }
    }
}
