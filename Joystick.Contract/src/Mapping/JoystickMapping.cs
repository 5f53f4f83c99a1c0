/*
 * Groups the button, axis and gesture mappings that together form one joystick configuration.
 */
using System.Collections.Generic;

namespace Joystick.Contract.Mapping
{
    public class JoystickMapping
    {
        /// <summary>
        /// Starts with three empty lists rather than null, so callers can add entries at once; the
        /// setters can still replace them.
        /// </summary>
        public JoystickMapping()
        {
            ButtonMappings = new List<ButtonMapping>();
            AxisMappings = new List<AxisMapping>();
            GestureMappings = new List<GestureMapping>();
        }

        public List<ButtonMapping> ButtonMappings { get; set; }

        public List<AxisMapping> AxisMappings { get; set; }

        public List<GestureMapping> GestureMappings { get; set; }

    }
}
