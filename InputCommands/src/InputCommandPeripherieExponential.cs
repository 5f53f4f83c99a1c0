/*
 * Maps a joystick value onto a signed exponential curve. Zero stays zero, and any other value
 * gives faktor times 3.688 times e raised to 0.033 times its magnitude, carrying the input's sign.
 */
using System;

namespace InputCommands
{
    public class InputCommandPeripherieExponential
    {
        // http://zunzun.com/fitteddataset/F1F58F8CBC2F4D93963E72BF35E8C79A/11:59:37%2010-04-2019/
        public double GetExponentialValue(double joystickVal, double faktor)
        {
            double newVal = 0;
            if (joystickVal == 0)
            {
                return 0;
            }
            else
            {
                // Example: faktor 1 and joystick -100 give 3.688 times about 27.11, so about
                // -99.98. Joystick 1 already gives about 3.81.
                newVal = faktor * 3.688 * Math.Exp(0.033 * Math.Abs(joystickVal)); ;
                if (joystickVal < 0)
                {
                    newVal *= -1;
                }
                return newVal;
            }
        }
    }
}
