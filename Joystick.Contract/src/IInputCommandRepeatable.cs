using System;

namespace Joystick.Contract
{
    /// <summary>
    /// Interface für einen Command, welcher von einem Button, Axis oder einer Geste ausgelöst und kontinuierlich wiederholt werden kann (z.B. Servicejoystick).
    /// </summary>
    public interface IInputCommandRepeatable
    {
        TimeSpan RepeatInterval { get; }

    }
}
