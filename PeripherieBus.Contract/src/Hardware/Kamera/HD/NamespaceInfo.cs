// Namespace der HD-Kamerateile, den KameraRenvenoHD und KameraRenvenoHDHaltebetriebTimerMove
// einbinden. Die HD-Kameraklassen selbst liegen in PeripherieBus.Contract; aus diesem Namespace
// benutzen die beiden Dateien keinen Typ.
namespace PeripherieBus.Contract.Hardware.Kamera.HD
{
}
