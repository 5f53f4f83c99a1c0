/*
 * Connects to a USB HID device through USBInterface and decodes one kind of CAN message from its
 * buffers into a decimal value. Open creates the interface, connects, registers usb_DataReceived
 * and starts reading. Each 13-byte entry is parsed into a CANMsg with the same byte layout as the
 * other CAN reader. Only messages whose ID is 0x706 produce a NewStationierung event; all others
 * are dropped. WriteCanMsg, Close and StopKeepRunning forward to the interface only after Open has
 * created it.
 */
using PeripherieBus.Contract;
using System;
using System.Collections;
using USBHIDDRIVER;

namespace PeripherieBus
{
  public class HIDDeviceMeterCounter
  {
    public event Action DeviceAttached;

    protected virtual void OnDeviceAttached()
    {

      Action handler = DeviceAttached;
      if (handler != null)
      {
        handler();
      }
    }

    public event Action DeviceRemoved;

    protected virtual void OnDeviceRemoved()
    {
      Action handler = DeviceRemoved;
      if (handler != null)
      {
        handler();
      }
    }

    private bool _deviceFound = false;
    public bool DeviceFound
    {
      get { return _deviceFound; }
    }

    private USBInterface usb;

    public void Open()
    {
      try
      {
        usb = new USBInterface("vid_0483", "pid_fff1");
        Boolean found = usb.Connect();       
        // Stays true after one successful Connect, until an exception in Open resets it.
        if (!_deviceFound) _deviceFound = found;
        usb.enableUsbBufferEvent(usb_DataReceived);
        usb.startRead();
      }
      catch { _deviceFound = false; }
    }

    private void usb_DataReceived(object sender, EventArgs e)
    {
      ArrayList liste = sender as ArrayList;
      if (liste != null)
      {
        foreach (byte[] recMsg in liste)
        {
          if (recMsg.Length == 13)
          {
            CANMsg[] canMSg = new CANMsg[1];
            canMSg[0] = new CANMsg((UInt32)recMsg[1], (UInt16)((recMsg[3] << 8) + recMsg[2]), (UInt16)recMsg[4], recMsg[5], recMsg[6], recMsg[7],
            recMsg[8], recMsg[9], recMsg[10], recMsg[11], recMsg[12]);

            if (canMSg[0].ID == 0x706)
            {
              // The first four DATA bytes are read big-endian as a signed value by reversing them
              // for BitConverter, which assumes a little-endian host. For example, DATA 00 00 04
              // D2 gives 1234, which becomes 12.34, and FF FF FF 9C gives -100, which becomes
              // -1.00.
              Int32 stationierung = BitConverter.ToInt32(new Byte[] { canMSg[0].DATA[3], canMSg[0].DATA[2], canMSg[0].DATA[1], canMSg[0].DATA[0] }, 0);
              decimal stationierung_result = stationierung / 100.0M;              

              if (NewStationierung != null) NewStationierung(stationierung_result);
            }
          }
        }
        // Empties the sender's list so the same entries are not decoded again if it is delivered
        // later.
        liste.Clear();        
      }
    }

    private void _usbHidPort_OnDataSend(object sender, EventArgs e)
    {
    }

    public void Close()
    {
      if (usb != null)
      {
        try
        {
          usb.stopRead();
        }
        catch (Exception ex) { }
      }
    }

    public void WriteCanMsg(CANMsg canMsg)
    {
      if (usb != null)
      {
        // Does nothing before Open; sends the message's RawDataUSB bytes unchanged.
        usb.write(canMsg.RawDataUSB);
      }
    }

    public event Action<Decimal> NewStationierung;
    public void StopKeepRunning()
    {
      if (usb != null) usb.StopKeepRunning();
    }
  }
}
