/*
 * Extends the joystick contract with an event raised for each received command, getters for preset
 * mappings, and disposal.
 */
using System;
using Joystick.Contract.Mapping;

namespace Joystick.Contract
{
    public interface IJoystickMapped : IJoystick
    {
        /// <summary>
        /// Subscribers get the command object itself, not its Guid.
        /// </summary>
        event Action<Joystick.Contract.IInputCommand> InputCommandReceived;

        JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat);

        JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat);

        JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat);

        JoystickMapping GetDefaultMappingZalvoDor();

        JoystickMapping GetDefaultMappingCompactPlusCamFlex();

        JoystickMapping GetDefaultMappingCompactPlusLasermessung();

        JoystickMapping GetDefaultMappingCompactPlus();

        /// <summary>
        /// Returns nothing, unlike the mapping getters above.
        /// </summary>
        void SetJoystickMappingPeripherie(bool autoTempomat);

        void Dispose();

    }
}
