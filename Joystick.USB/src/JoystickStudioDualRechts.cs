/*
 * Joystick class marked obsolete that identifies itself by a vendor and product ID and installs a
 * fixed mapping at construction. The mapping ties three axes to rover movement and camera zoom and
 * four buttons to light and tempomat commands. Every peripherie-specific getter returns that same
 * mapping, so SetJoystickMappingPeripherie picks a branch but always ends with identical
 * assignments.
 */
using System; 
using PeripherieBus.Contract; 
using InputCommands; 
using Joystick.Contract; 
using Joystick.Contract.Mapping; 

namespace Joystick.USB 
{ 
    /// <summary>
    /// Any code that still references this class gets a compiler warning.
    /// </summary>
    [Obsolete("Stand 21052015: wird nicht mehr benutzt")] 
    public class JoystickStudioDualRechts : JoystickStudioDualBase, IJoystickMapped 
    { 
        /// <summary>
        /// Vendor and product IDs this class reports to its base class.
        /// </summary>
        protected override int ProductId { get { return 65528; } } 
        protected override int VendorId { get { return 1155; } } 

        public JoystickStudioDualRechts(IMakro makro) 
            : base(makro) 
        { 
            // The mapping is installed with tempomat off before any peripherie is known.
            SetMapping(GetDefaultMappingPeripherie(false)); 
        } 

        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat) 
        { 
            // Axes 0 and 1 drive rover X and Y, and axis 2 drives zoom. Buttons 0 and 1 lower and
            // raise the camera light repeatedly, button 2 toggles bright lights and button 3
            // toggles the tempomat. Each button passes Guid.Empty as its third argument.
            return new JoystickMapping 
            { 
                AxisMappings = 
                { 
                    new AxisMapping(0, new InputCommandPeripherieRoverMoveX().CommandId), 
                    new AxisMapping(1, new InputCommandPeripherieRoverMoveY().CommandId), 
                    new AxisMapping(2, new InputCommandPeripherieCameraZoom().CommandId), 
                }, 
                ButtonMappings = 
                        { 
                            new ButtonMapping(0, new InputCommandPeripherieCameraLichtRunterRepeat().CommandId, Guid.Empty), 
                            new ButtonMapping(1, new InputCommandPeripherieCameraLichtHochRepeat().CommandId, Guid.Empty), 
                            new ButtonMapping(2, new InputCommandPeripherieBrightLightsToggle().CommandId, Guid.Empty), 
                            new ButtonMapping(3, new InputCommandPeripherieRoverTempomat().CommandId, Guid.Empty), 
                        } 
            }; 
        } 

        /// <summary>
        /// The CamFlex and Fahrwagen variants only forward, so this device maps the same way for
        /// every peripherie.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat) 
        { 
            return GetDefaultMappingPeripherie(autoTempomat); 
        } 

        public JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat) 
        { 
            return GetDefaultMappingPeripherie(autoTempomat); 
        } 

        public JoystickMapping GetDefaultMappingZalvoDor() 
        { 
            return GetDefaultMappingPeripherie(false); 
        } 




        /// <summary>
        /// The Fahrwagen check runs first, so when a Fahrwagen and a CamFlex camera are both
        /// present, Fahrwagen wins. A null Peripherie falls through to the default mapping.
        /// </summary>
        public void SetJoystickMappingPeripherie(bool autoTempomat) 
        { 
            if (Peripherie != null && Peripherie.FahrwagenRenveno != null) 
            { 
                SetMapping(GetDefaultMappingPeripherieFahrwagen(autoTempomat)); 
                return; 
            } 
            if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlex) 
            { 
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat)); 
                return; 
            } 
            SetMapping(GetDefaultMappingPeripherie(autoTempomat)); 
        }
    } 
} 
