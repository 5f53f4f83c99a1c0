using System;
using System.Collections.Generic;

namespace Joystick.Contract
{
    public class GestureJoystickProfi3RightTwoButtonsPressed : IGesture
    {
        private readonly Guid _gestureId = Guid.Parse("BC494382-3CCD-49F8-9D48-1A2575CD8E6C");
        private IInputCommand _command;

        /// <summary>
        /// Geste: Rechte freie und rechte mittlere Taste gleichzeitig gedrückt.
        /// </summary>
        public Guid GestureId
        {
            get { return _gestureId; }
        }

        public IInputCommand Command
        {
            get { return _command; }
            set { _command = value; }
        }

        /// <summary>
        /// Überprüft die Achsen- und Tast-Konfiguration auf diese Geste.
        /// </summary>
        public bool IsGestureTriggered(IList<int> axes, IList<bool> buttons)
        {
            var gestureTriggered = false;

            if (buttons.Count > 2 && buttons[1] && buttons[2])
                gestureTriggered = true;

            return gestureTriggered;
        }

    }
}
