/*
 * Binds the dual-stick base to the same product and vendor IDs as JoystickStudioBedienpult and
 * provides its mappings. Both the plain and ZalvoDor mappings cover only axes 0-2 and bind button
 * 3 to Guid.Empty. The CamFlex and rover variants return the plain mapping, so
 * SetJoystickMappingPeripherie produces the same layout whatever peripheral is present.
 */
using System;
using HidLibrary;
using Joystick.Contract;
using InputCommands;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;

namespace Joystick.USB
{
    [Obsolete("Stand 21052015: wird nicht mehr benutzt")]
    public class JoystickStudioDualLinks : JoystickStudioDualBase, IJoystickMapped
    {
        protected override int ProductId
        {
            get { return 0xFFF7; }
        }

        protected override int VendorId
        {
            get
            {
                return 1155;
            }
        }

        /// <summary>
        /// Installs the plain camera mapping; the base constructor has already created the axes and
        /// buttons.
        /// </summary>
        public JoystickStudioDualLinks(IMakro makro)
            : base(makro)
        {
            SetMapping(GetDefaultMappingPeripherie(false));
        }

        /// <summary>
        /// autoTempomat does not change the result, because there is no axis 3 to carry a rover
        /// command. Axes 0-2 are bound to camera X, Y and focus.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
		{
            var result = new JoystickMapping
            {
                AxisMappings =
			{
				new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId),
				new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId),
				new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId)
			},
                ButtonMappings =
			{

				new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId),
				new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId),
				new ButtonMapping(2, new InputCommandPeripherieCameraMuffeAbfahren().CommandId),
                new ButtonMapping(3, Guid.Empty)

			}
            };

            return result;
		}

        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
        {
            return GetDefaultMappingPeripherie(autoTempomat);
        }

        public JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
        {
            return GetDefaultMappingPeripherie(autoTempomat);
        }

        /// <summary>
        /// Uses the same buttons as the plain mapping, with axes 0-2 bound to the ZalvoDor move and
        /// resize commands.
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            var result = new JoystickMapping
            {
                AxisMappings =
			{
				new AxisMapping(0, new InputCommandZalvoDorMoveX().CommandId),
				new AxisMapping(1, new InputCommandZalvoDorMoveY().CommandId),
				new AxisMapping(2, new InputCommandZalvoDorMoveResize().CommandId)
			},
                ButtonMappings =
			{

				new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId),
				new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId),
				new ButtonMapping(2, new InputCommandPeripherieCameraMuffeAbfahren().CommandId),
                new ButtonMapping(3, Guid.Empty)

			}
            };

            return result;
        }

        /// <summary>
        /// Runs the same peripheral checks as JoystickStudio2016. All three getters here build
        /// equal mappings, so the branch taken only matters if one of them is changed.
        /// </summary>
        public void SetJoystickMappingPeripherie(bool autoTempomat)
        {
            if (Peripherie != null && Peripherie.FahrwagenRenveno != null)
            {
                SetMapping(GetDefaultMappingPeripherieFahrwagen(autoTempomat));
            }
            else if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlex)
            {
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else
            {
                SetMapping(GetDefaultMappingPeripherie(autoTempomat));
            }
        }
    }
}
