/*
 * Arguments of a USB drive arrival or removal: the drive (for example "E:\") and whether the
 * handler asks to cancel the removal.
 */
using System;

namespace Utilities.IO.DriveDetector
{
  public class USBDriveDetectorEventArgs : EventArgs
  {
    public USBDriveDetectorEventArgs()
    {
      Cancel = false;
      Drive = "";
    }

    public string Drive { get; set; }
    public bool Cancel { get; set; }
  }
}
