/*
 * Tracks one HID device found by vendor 0x483 and product 0xffaa through HidLibrary, and watches
 * WMI for USB attach and detach so it can reopen the device or release it. Open opens the first
 * match, starts a report read chain and then installs both watchers, replacing any earlier ones.
 * An arrival that matches while no device is held calls Open again. A matching removal clears
 * DeviceFound, closes the device and raises DeviceRemoved. DeviceFound raises PropertyChanged, and
 * WMI callbacks arrive on a thread other than the caller's, so subscribers may be notified off the
 * UI thread. Close releases the device and both watchers.
 */
using HidLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ComponentModel;
using USBHIDDRIVER;
using System.Collections;

namespace PeripherieBus
{
  public class HIDDeviceCanToUsbPushBuddy : INotifyPropertyChanged
  {

    private bool _deviceFound = false;
    public bool DeviceFound
    {
      get { return _deviceFound; }
      // Raises PropertyChanged only when the value actually changes. Setting it to true twice in
      // Open therefore notifies only once.
      private set
      {
        if (_deviceFound != value)
        {
          _deviceFound = value;
          OnPropertyChanged("DeviceFound");
        }
      }
    }
    private HidDevice _hidDevice;
    protected HidDevice HidDevice
    {
      get { return _hidDevice; }
      set { _hidDevice = value; }
    }

    protected int ProductId { get { return 0xffaa; } }
    protected int VendorId { get { return 0x483; } }    
    
    private decimal _stationierung;
    private decimal _lastStationierung;    

    private USBInterface usb;

    private void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Open()
    {
      IEnumerable<HidDevice> list = HidDevices.Enumerate(VendorId, new int[] { ProductId });

      if (list != null)
      {
        foreach (var foundDevice in list)
        {
          // DeviceFound becomes true as soon as any match is enumerated, even if OpenDevice then
          // fails to open it.
          DeviceFound = true;

          // Only the first pass opens anything. A held device makes later matches and repeated
          // Open calls skip this block, so no second handle is opened.
          if (HidDevice == null)
          {
            HidDevice = list.FirstOrDefault();
            HidDevice.OpenDevice();

            if (HidDevice.IsOpen)
            {
              HidDevice.IsConnectedSimple = true;
              DeviceFound = true;
              HidDevice.MonitorDeviceEvents = true;
            }
            // Reading starts even when IsOpen is false; OnReport then keeps the chain going on its
            // own.
            HidDevice.ReadReport(OnReport);
          }
        }
      }


      // Both watchers are installed on every Open call, found or not, so a later plug-in can
      // trigger Open. Each Add method stops and disposes its previous watcher before creating a
      // new one.
      AddInsertUSBHandler();
      AddRemoveUSBHandler();
    }

    /// <summary>
    /// Report contents are discarded. The callback only requests the next report while DeviceFound
    /// is true, so the chain ends at the first report after a removal clears the flag.
    /// </summary>
    private void OnReport(HidReport report)
    {
      if (!DeviceFound)
      {
        return;
      }

      if (DeviceFound)
      {
        if (HidDevice != null) HidDevice.ReadReport(OnReport);
      }
    }

    private ManagementEventWatcher _managementEventWatcher;

    private void AddInsertUSBHandler()
    {
      ManagementScope scope = new ManagementScope("root\\CIMV2");
      scope.Options.EnablePrivileges = true;

      try
      {
        WqlEventQuery query = new WqlEventQuery();
        query.EventClassName = "__InstanceCreationEvent";
        // WithinInterval makes WMI poll for new Win32_USBControllerDevice instances every 5
        // seconds, so an attach can be noticed up to that late. The removal watcher below polls
        // every 3 seconds.
        query.WithinInterval = new TimeSpan(0, 0, 5);
        query.Condition = @"TargetInstance ISA 'Win32_USBControllerDevice' ";
        StopWatcher(_managementEventWatcher);
        _managementEventWatcher = new ManagementEventWatcher(scope, query);
        _managementEventWatcher.EventArrived += new EventArrivedEventHandler(UsbEventArrived);
        _managementEventWatcher.Start();
      }
      catch (Exception e)
      {
        // Setup failure is only logged. Open still returns normally, and attach detection is then
        // absent.
        Console.WriteLine(e.Message);
      }
    }


    private ManagementEventWatcher _removeEventWatcher;

    /// <summary>
    /// Null-tolerant teardown used both by the Add methods before they replace a watcher and by
    /// Close.
    /// </summary>
    private static void StopWatcher(ManagementEventWatcher watcher)
    {
      if (watcher == null) return;
      watcher.Stop();
      watcher.Dispose();
    }

    private void AddRemoveUSBHandler()
    {
      ManagementEventWatcher watcher = null;
      StopWatcher(_removeEventWatcher);
      _removeEventWatcher = null;

      ManagementScope scope = new ManagementScope("root\\CIMV2");
      scope.Options.EnablePrivileges = true;

      try
      {
        WqlEventQuery query = new WqlEventQuery();
        query.EventClassName = "__InstanceDeletionEvent";
        query.WithinInterval = new TimeSpan(0, 0, 3);
        query.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
        watcher = new ManagementEventWatcher(scope, query);
        watcher.EventArrived += new EventArrivedEventHandler(UsbEventRemoved);
        _removeEventWatcher = watcher;
        watcher.Start();
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        // Because the watcher was stored before Start, a watcher that failed to start stays in
        // _removeEventWatcher and is disposed by the next AddRemoveUSBHandler or by Close.
        if (watcher != null)
        {
          watcher.Stop();
        }
      }
    }

    public void UsbEventArrived(object sender, EventArrivedEventArgs e)
    {
      if (!DeviceFound)
      {
        foreach (PropertyData _property in e.NewEvent.Properties)
        {
          ManagementBaseObject mbo = _property.Value as ManagementBaseObject;
          if (mbo != null)
          {
            // Matching is a substring test on the Dependent device path. Any path containing
            // VID_0483&PID_FFAA counts as this device.
            if (mbo.Properties["Dependent"].Value.ToString().Contains("VID_0483&PID_FFAA"))
            {
              // The creation watcher is stopped here and is then disposed and replaced by
              // AddInsertUSBHandler inside Open. The second DeviceFound check returns early if
              // another arrival has already reopened the device.
              _managementEventWatcher.Stop();
              if (DeviceFound) return;
              Open();
              return;
            }
          }
        }
      }
    }

    private void UsbEventRemoved(object sender, EventArrivedEventArgs e)
    {
      foreach (PropertyData _property in e.NewEvent.Properties)
      {
        ManagementBaseObject mbo = _property.Value as ManagementBaseObject;
        if (mbo != null)
        {
          if (mbo.Properties["Dependent"].Value.ToString().Contains("VID_0483&PID_FFAA"))
          {
            // A removal matters only while a device is held. DeviceFound is cleared first, raising
            // PropertyChanged and stopping OnReport from re-arming. The device is then closed and
            // released before DeviceRemoved fires.
            if (!DeviceFound) return;
            DeviceFound = false;
            if (HidDevice != null) HidDevice.CloseDevice();
            HidDevice = null;
            if (DeviceRemoved != null) DeviceRemoved();
            return;
          }
        }
      }
    }

    private void usb_DataReceived(object sender, EventArgs e)
    {
      ArrayList liste = sender as ArrayList;
      if (liste != null)
      {
        ((ArrayList)usb.usbBuffer).Clear();
        return;
      }
    }

    public void Close()
    {
      // After Close no watcher remains, so plugging the device in again does nothing until Open is
      // called.
      if (HidDevice != null)
      {        
        HidDevice.CloseDevice();
        HidDevice = null;
      }
      StopWatcher(_managementEventWatcher);
      _managementEventWatcher = null;
      StopWatcher(_removeEventWatcher);
      _removeEventWatcher = null;
    }

    public event Action DeviceAttached;

    public event Action DeviceRemoved;
    
    public void WriteUSBReport(byte[] bytesToSend)
    {
      // Sends the bytes exactly as given, with no length or report-ID handling, and silently does
      // nothing when no device is held.
      if (HidDevice != null)
      {
        HidDevice.Write(bytesToSend);
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
