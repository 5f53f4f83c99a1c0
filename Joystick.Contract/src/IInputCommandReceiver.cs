using System;

namespace Joystick.Contract
{
    public interface IInputCommandReceiver
    {
        /// <summary>
        /// Setzt X-Lenkung.
        /// </summary>
        /// <param name="x">0 = lenke ganz nach links, 1000 = lenke ganz nach rechts (0.1mm).</param>
        void SetMoveX(int x);

        /// <summary>
        /// Bewegt Y-Wagen und X-Fahrwagen.
        /// </summary>
        /// <param name="y">0 = lenke ganz nach links, 1000 = lenke ganz nach rechts (0.1mm).</param>
        void SetMoveY(int y);

        /// <summary>
        /// Vertikal-Navigation.
        /// </summary>
        /// <param name="value">0 = lenke ganz nach unten, 1000 = lenke ganz nach oben (0.1%).</param>
        void SetNavigateVertical(int value);

        /// <summary>
        /// Horizontal-Navigation OK.
        /// </summary>
        void SetNavigateOk();

        /// <summary>
        /// Zoomen (nur Laser-Software).
        /// </summary>
        void Resize(int value);

        Action<int> ActionSetMoveX { get; set; }

        Action<int> ActionSetMoveY { get; set; }

        Action<int> ActionSetNavigateVertical { get; set; }

        Action ActionSetNavigateOk { get; set; }

        Action<int> ActionResize { get; set; }

    }
}
