/*
 * Delegate signature for handlers that receive USB drive detector event arguments.
 */
namespace Utilities.IO.DriveDetector
{
  public delegate void USBDriveDetectorEventHandler(object sender, USBDriveDetectorEventArgs e);
}
