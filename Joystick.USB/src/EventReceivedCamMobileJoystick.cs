/*
 * Delegate type for handlers that receive one joystick USB report.
 */
using PeripherieBus.Contract; 

namespace Joystick.USB 
{ 
    public delegate void EventReceivedCamMobileJoystick(JoystickUsbReport joystickReport); 
} 
