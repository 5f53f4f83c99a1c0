using System;
using System.Collections.Generic;

namespace Joystick.Contract
{
    public interface IGesture
    {
        Guid GestureId { get; }

        IInputCommand Command { get; set; }

        // überprüft die Konfiguration, ob die Geste ausgelöst werden soll
        bool IsGestureTriggered(IList<int> axes, IList<bool> buttons);
    }
}
