/*
 * Adapts a HID device with three axes and two buttons to the shared joystick pipeline in
 * JoystickBase. The constructor creates axes with Ids 0 to 2 and buttons with Ids 0 and 1, then
 * installs the plain camera mapping through the base SetMapping. For each HID report, the base
 * worker calls GetAxisButtonValues. That override decodes axis reports and button reports into
 * five fields holding the last-known state, and it returns all axis and button values every time.
 * The mapping methods build alternative command sets, and SetJoystickMappingPeripherie chooses one
 * based on what the current Peripherie holds.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;
using HidLibrary;
using InputCommands;

namespace Joystick.USB
{
    public class Joystick3DConnexionSpaceNavigator : JoystickBase, IJoystickMapped, IJoystick
    {
        #region Fields

        // Axes

        private readonly IAxis _axisX;
        private readonly IAxis _axisY;
        private readonly IAxis _axisZ;

        // Buttons

        private readonly IButton _buttonLeft;
        private readonly IButton _buttonRight;

        /// <summary>
        /// These hold the last decoded values between calls. Each report carries only axes or only
        /// buttons, so the group it lacks is re-emitted from these fields.
        /// </summary>
        private short _ax;
        private short _ay;
        private short _az;

        private bool _button1;
        private bool _button2;

        #endregion

        #region Properties

        /// <summary>
        /// Yields the axes in Id order. The base class pairs the i-th decoded value with the i-th
        /// axis from this sequence, so this order must match the byte offsets read in
        /// GetAxisButtonValues.
        /// </summary>
        public override IEnumerable<IAxis> Axes
        {
            get
            {
                yield return _axisX;
                yield return _axisY;
                yield return _axisZ;
            }
        }

        public override IEnumerable<IButton> Buttons
        {
            get
            {
                yield return _buttonLeft;
                yield return _buttonRight;
            }
        }

        /// <summary>
        /// Returns a fresh empty list on each call, so the base class gesture checks and gesture
        /// mappings never find anything for this device.
        /// </summary>
        public override IEnumerable<IGesture> Gestures
        {
            get { return new List<IGesture>(); }
        }

        /// <summary>
        /// JoystickBase.Open passes this product id and the vendor id below to
        /// HidDevices.Enumerate, so only devices with both values are opened.
        /// </summary>
        protected override int ProductId
        {
            get { return 50726; }
        }

        protected override int VendorId
        {
            get { return 1133; }
        }
        #endregion

        #region Constructor

        public Joystick3DConnexionSpaceNavigator(IMakro makro)
            : base(makro)
        {
            // Axes

            _axisX = new Axis(0);
            _axisY = new Axis(1);
            _axisZ = new Axis(2);

            // Buttons

            _buttonLeft = new Button(0);
            _buttonRight = new Button(1);

            // Axes and buttons must already exist here, because SetMapping looks them up through
            // the Axes and Buttons overrides. Peripherie is still unset at this point, so only the
            // plain camera mapping can apply.
            SetMapping(GetDefaultMappingPeripherie(true));
        }

        #endregion

        #region Methods

        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<bool> buttonValues)
        {
            // 3DConnexion ist immer komplett ausgelastet, somit ist es nicht nötig 
            // die Daten im Vergleich zum letztenmal zu verwenden.
            // Außerdem wird nicht nur bei Änderung gesendet.

            axisValues = new List<int>(3);
            buttonValues = new List<bool>(0);

            // Report 1 holds three signed 16-bit values at byte offsets 0, 2 and 4, in the
            // machine's byte order (little-endian on Windows). For example, bytes 0x2C 0x01 at
            // offset 2 give 300, which the negation below stores as -300. In an unchecked context,
            // negating -32768 wraps back to -32768.
            if (report.ReportNr == 1)
            {
                _ax = System.BitConverter.ToInt16(report.Data, 0);
                _ay = System.BitConverter.ToInt16(report.Data, 2);
                _az = System.BitConverter.ToInt16(report.Data, 4);
                _ay *= -1;
            }
            else if (report.ReportNr == 3)
            {
                if ((report.Data[0] & 1) != 0)
                {
                    _button1 = true; ;
                }
                else
                {
                    _button1 = false;
                }

                if ((report.Data[0] & 2) != 0)
                {
                    _button2 = true;
                }
                else
                {
                    _button2 = false;
                }

            }

            // A report with any other number changes no state but still yields the stored values,
            // so every report produces three axis values and two button values.
            axisValues.Add(_ax);
            axisValues.Add(_ay);
            axisValues.Add(_az);

            buttonValues.Add(_button1);
            buttonValues.Add(_button2);
        }

        /// <summary>
        /// Axes 0 and 1 move the camera and axis 2 focuses it, while buttons 0 and 1 send the
        /// Ausrichten and Schwenken commands. The Ids refer to those set in the constructor, and
        /// SetMapping skips any Id it cannot match.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
        {
            return new JoystickMapping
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
                    new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId)
                }
            };
        }

        /// <summary>
        /// Uses the same axes as the default mapping. Button 1 sends a move command on press and a
        /// stop command on release, because the base class sends the Up command when the button
        /// returns to false.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
        {
            return new JoystickMapping
            {
                AxisMappings =
                {
                    new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId),
                    new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId)
                },
                ButtonMappings =
                {
                    new ButtonMapping(0, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),
                    new ButtonMapping(1,new InputCommandPeripherieRoverMoveLeft().CommandId, new InputCommandPeripherieRoverMoveXStop().CommandId)
                }
            };
        }

        /// <summary>
        /// Chosen when the Peripherie has a FahrwagenRenveno. It builds the same axis and button
        /// assignments as GetDefaultMappingPeripherie.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
        {
            return new JoystickMapping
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
                    new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId)
                }
            };
        }

        /// <summary>
        /// Sends the axes to the ZalvoDor commands instead of the camera, while the buttons keep
        /// the camera commands. Nothing in this class installs this mapping, so a caller has to
        /// pass it to SetMapping.
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            return new JoystickMapping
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
                    new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId)
                }
            };
        }

        /// <summary>
        /// The checks run in order, so a Peripherie with a FahrwagenRenveno gets that mapping even
        /// when its camera is a CamFlex. A null Peripherie falls through to the default. SetMapping
        /// overwrites the commands of every axis and button named in the chosen mapping.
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

        #endregion
    }
}
