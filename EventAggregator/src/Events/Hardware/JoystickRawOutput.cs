/*
 * Event data holding raw joystick state as an int array of axis values and a bool array of button
 * values; either array can be null.
 */
namespace EventAggregator.Events.Hardware
{
    public class JoystickRawOutput
    {
        public int[] AxisValues { get; set; }
        public bool[] ButtonValues { get; set; }
    }
}
