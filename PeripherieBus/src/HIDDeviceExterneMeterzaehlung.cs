/*
 * Reads counter reports from one HID device found by vendor 0x483 and product 0xfffd, and reopens
 * it when it appears later. Open takes the first enumerated match, opens it, subscribes to
 * HidLibrary's Inserted and Removed events and starts a read chain. If nothing matches, it instead
 * starts a WMI watcher whose matching arrival disposes the watcher and calls Open again. OnReport
 * forwards report data to ReceivedMeterzaelung and requests the next report while _attached is
 * true. The Inserted and Removed handlers toggle _attached and raise DeviceAttached and
 * DeviceRemoved. Close unsubscribes and releases the watcher and the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using HidLibrary;
using System.Windows;

namespace PeripherieBus
{
  public class HIDDeviceExterneMeterzaehlung
  {

    public event Action DeviceAttached;

    public event Action DeviceRemoved;

    /// <summary>
    /// Gates the read chain and is set by a successful open or an Inserted event, and cleared by
    /// Removed or Close. _deviceFound only records that Open saw a match.
    /// </summary>
    private bool _attached;
    private bool _deviceFound = false;
    public bool DeviceFound
    {
      get { return _deviceFound; }
    }

    private HidLibrary.HidDevice _hidDevice;


    private const int PRODUCT_ID = 0xfffd;
    private const int VENDOR_ID = 0x483;

    public void Open()
    {
      try
      {
        IEnumerable<HidDevice> list = HidDevices.Enumerate(VENDOR_ID, new int[] { PRODUCT_ID });

        if (list != null)
        {
          // Only the first match is used. The return skips the watcher setup below, so a watcher
          // exists only while no device has been found.
          foreach (var foundDevice in list)
          {
            _deviceFound = true;
            _hidDevice = foundDevice;

            _hidDevice.OpenDevice();
            // If OpenDevice fails, _attached stays false and the first OnReport returns without
            // re-arming. Reading resumes only when an Inserted event restarts it.
            if (_hidDevice.IsOpen)
            {
              _hidDevice.IsConnectedSimple = true;
              _attached = true;
              _hidDevice.MonitorDeviceEvents = true;

            }

            _hidDevice.Inserted += DeviceAttachedHandler;
            _hidDevice.Removed += DeviceRemovedHandler;          

            _hidDevice.ReadReport(OnReport);

            return;
          }
        }

        ManagementScope scope = new ManagementScope("root\\CIMV2");
        scope.Options.EnablePrivileges = true;

        try
        {
          WqlEventQuery query = new WqlEventQuery();
          query.EventClassName = "__InstanceCreationEvent";
          query.WithinInterval = new TimeSpan(0, 0, 5);
          query.Condition = @"TargetInstance ISA 'Win32_USBControllerDevice' ";
          _managementEventWatcher = new ManagementEventWatcher(scope, query);
          _managementEventWatcher.EventArrived += new EventArrivedEventHandler(UsbEventArrived);
          _managementEventWatcher.Start();
        }
        catch (Exception e)
        {
          Console.WriteLine(e.Message);
        }
      }
      catch (Exception e)
      {
        // Any exception in enumeration or opening clears _deviceFound and is only logged, so Open
        // does not throw to its caller.
        _deviceFound = false;
        Console.WriteLine(e.Message);
      }
    }


    public void Close()
    {
      if (_managementEventWatcher != null)
      {
        _managementEventWatcher.EventArrived -= new EventArrivedEventHandler(UsbEventArrived);
        _managementEventWatcher.Stop();
        _managementEventWatcher.Dispose();
        _managementEventWatcher = null;
      }

      // Watcher teardown comes first, so Close still stops waiting even when no device was ever
      // opened.
      if (_hidDevice == null) return;

      _hidDevice.Inserted -= DeviceAttachedHandler;
      _hidDevice.Removed -= DeviceRemovedHandler;      
      // Clearing _attached before CloseDevice makes a pending OnReport return without asking the
      // released device for another report.
      _attached = false;
      _hidDevice.MonitorDeviceEvents = false;
      _hidDevice.CloseDevice();
      _hidDevice = null;

    }    

    private void OnReport(HidReport report)
    {
      if (!_attached)
      {
        return;
      }

      try
      {
        // Only reports with ID 3 and at least two data bytes are forwarded, as the raw Data array.
        // For example, an ID 3 report with one data byte is dropped, but reading continues.
        if (report.ReportId == 3 && report.Data.Length >= 2)
        {
          if (ReceivedMeterzaelung != null) ReceivedMeterzaelung(report.Data);
        }
      }
      catch
      {
        // Reached when the check or a subscriber throws. The exception is swallowed, and reading
        // goes on unless the device was detached in the meantime.
        if (!_attached)
        {
          return;
        }
      }

      // The local copy means a null written by Close between the check and the call cannot cause a
      // NullReferenceException here.
      var device = _hidDevice;
      if (_attached && device != null)
      {
        device.ReadReport(OnReport);
      }
    }

    private void DeviceAttachedHandler()
    {
      _attached = true;
      if (DeviceAttached != null) DeviceAttached();
      // Reading restarts here because the previous chain ended when removal set _attached to
      // false.
      _hidDevice.ReadReport(OnReport);
    }

    private void DeviceRemovedHandler()
    {
      _attached = false;
      if (DeviceRemoved != null) DeviceRemoved();
    }

    private ManagementEventWatcher _managementEventWatcher;

    public void UsbEventArrived(object sender, EventArrivedEventArgs e)
    {
      foreach (PropertyData _property in e.NewEvent.Properties)
      {
        ManagementBaseObject mbo = _property.Value as ManagementBaseObject;
        if (mbo != null)
        {
          // On a match the watcher is detached and disposed before Open runs. Open creates a new
          // watcher only if the device still cannot be enumerated.
          if (mbo.Properties["Dependent"].Value.ToString().Contains("VID_0483&PID_FFFD"))
          {
            _managementEventWatcher.EventArrived -= new EventArrivedEventHandler(UsbEventArrived);
            _managementEventWatcher.Stop();
            _managementEventWatcher.Dispose();
            _managementEventWatcher = null;
            Open();
            return;
          }
        }
      }
    }

    public event EventReceivedExterneMeterzaehlung ReceivedMeterzaelung;
  }
}
