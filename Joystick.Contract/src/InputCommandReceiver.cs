using System;

namespace Joystick.Contract
{
    public class InputCommandReceiver : IInputCommandReceiver
    {
        public Action<int> ActionSetMoveX { get; set; }

        public Action<int> ActionSetMoveY { get; set; }

        public Action<int> ActionSetNavigateVertical { get; set; }

        public Action ActionSetNavigateOk { get; set; }

        public Action<int> ActionResize { get; set; }

        /// <summary>
        /// Setzt X-Lenkung.
        /// </summary>
        /// <param name="x">0 = lenke ganz links, 1000 = lenke ganz rechts (0.1mm).</param>
        public void SetMoveX(int x)
        {
            if (ActionSetMoveX != null)
                ActionSetMoveX(x);
        }

        /// <summary>
        /// Bewegt Y-Wagen und X-Fahrwagen.
        /// </summary>
        /// <param name="y">0 = lenke ganz nach links, 1000 = lenke ganz nach rechts (0.1mm).</param>
        public void SetMoveY(int y)
        {
            if (ActionSetMoveY != null)
                ActionSetMoveY(y);
        }

        /// <summary>
        /// Vertikal-Navigation.
        /// </summary>
        /// <param name="value">0 = lenke ganz nach unten, 1000 = lenke ganz nach oben (0.1%).</param>
        public void SetNavigateVertical(int value)
        {
            if (ActionSetNavigateVertical != null)
                ActionSetNavigateVertical(value);
        }

        /// <summary>
        /// Horizontal-Navigation OK.
        /// </summary>
        public void SetNavigateOk()
        {
            if (ActionSetNavigateOk != null)
                ActionSetNavigateOk();
        }

        /// <summary>
        /// Zoomen (nur Laser-Software).
        /// </summary>
        public void Resize(int value)
        {
            if (ActionResize != null)
                ActionResize(value);
        }

    }
}
